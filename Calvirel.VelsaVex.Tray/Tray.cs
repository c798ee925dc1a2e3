using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Calvirel.VelsaVex.Interop;
using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Tray.Properties;
using Calvirel.VelsaVex.Util;
using System.Runtime.InteropServices.ComTypes;
using Trace = Calvirel.VelsaVex.Util.Trace;

namespace Calvirel.VelsaVex.Tray
{
    [Guid("3918B5C6-56FE-4b72-B6B9-E3CBCC537745")]
    public class Tray : Form, IQueryCancelAutoPlay
    {
        private IContainer components = null;

        private NotifyIcon DorneDor;

        private const string DORNEDOR_PROCESS_NAME = "Calvirel.VelsaVex.Client";

        private const int WM_SHOWWINDOW = 0x00000018;

        public Tray()
        {
            InitializeComponent();

            // Registering in the constructor means AutoPlay suppression is in place before any
            // device notification can arrive.
            RegisterToROT();
            try 
            {
                // If this fails, the failure is only logged. The tray keeps running but receives
                // no device arrivals.
                Util.Windows.RegisterWindowsForUsbDeviceNotification(this);
            }
            catch (Win32Exception e)
            {
                Trace.Error("Windows Event Registration Failed", e);
                Debug.Fail("Failed to register for Windows message: " + e.Message);
            }
        }

        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == Interop.Device.WM_DEVICECHANGE)
                {
                    IWndMsg wnd = new MessageHelper(m);
                    // Only the arrival of a USB device interface starts the app. Removals and
                    // other device types are ignored.
                    if ((wnd.IsDeviceChangeMessage) && 
                        (wnd.IsUsbDeviceType) &&
                        (wnd.IsArrivalMessage))
                    {
                        LaunchDorneDorApp(wnd.UsbDeviceInterface);
                    }
                }

                if(m.Msg == WM_SHOWWINDOW)
                {
                    //Hide tray on keyboard short cut startup
                    this.Hide();
                }
            }
            catch (InvalidOperationException e)
            {
                Trace.Error("Failed to check device status", e);
                Debug.Fail("Failed to check device status: " + e.Message);
            }
            catch (NotImplementedException e)
            {
                Trace.Error("Failed to check device status", e);
                Debug.Fail("Failed to check device status: " + e.Message);
            }   
            catch (DorneDorException e)
            {
                Trace.Error("Failed to launch VelsaVex application", e);
                Debug.Fail("Failed to launch VelsaVex application: " + e.Message);
            }

            // This is reached even after one of the handled exceptions, so default processing
            // still runs. Exceptions of any other type skip it and propagate.
            base.WndProc(ref m);
        }

        /// <summary>
        /// This runs on the UI thread inside WndProc, so the sleep below holds up all message
        /// processing for the tray window.
        /// </summary>
        private void LaunchDorneDorApp(DEV_BROADCAST_DEVICEINTERFACE itf)
        {
            // Give 600ms for the CD mounting process to catch up. 
            // Based from my test on Windows 7 make the delay 500 ms somehow makes explorer.exe to run automatically
            // we haven't determine the cause.
            Thread.Sleep(600);

            // An empty device array means no device is loaded, and nothing is launched.
            if (DorneDorDeviceFactory.Load().Length > 0)
            {
                string path = new DorneDorRegistry().InstallPath;
                try
                {
                    Trace.Verbose("Auto launching " + path);

                    if (File.Exists(path))
                    {
                        Trace.Information("File " + path + " exists.");

                        using (Process p = new Process())
                        {
                            p.StartInfo.FileName = path;
                            p.Start();

                            // ProcessName throws InvalidOperationException if the started process
                            // has already exited. WndProc catches that type and logs it as a device
                            // status failure.
                            Trace.Information("The VelsaVex application automatic launch: " + p.ProcessName);
                        }
                    }
                    else
                    {
                        Trace.Error("Fail to locate {0}", path);

                        // This exception reaches WndProc, which logs it and keeps the message loop
                        // running.
                        throw new DorneDorException(String.Format(Resources.ERROR_LOCATE_DORNEDOR, path));
                    }
                }
                catch (Win32Exception e)
                {
	                // Every start failure is wrapped as a DorneDorException carrying the resource
	                // message, so that WndProc needs only one handler for launch errors.
	                Trace.Error(String.Format("Failed to start {0}.", path), e);

                    throw new DorneDorException(Resources.ERROR_START_DORNEDOR, e);
                }
                catch (ObjectDisposedException e)
                {
                    Trace.Error(String.Format("Failed to start {0}.", path), e);

                    throw new DorneDorException(Resources.ERROR_START_DORNEDOR, e);
                }
                catch (ArgumentException e)
                {
                    Trace.Error(String.Format("Failed to start {0}.", path), e);

                    throw new DorneDorException(Resources.ERROR_START_DORNEDOR, e);
                }
                catch (FileNotFoundException e)
                {
                    Trace.Error(String.Format("Failed to start {0}.", path), e);

                    throw new DorneDorException(Resources.ERROR_START_DORNEDOR, e);
                }
            }
        }

        /// <summary>
        /// The shell looks up the object registered here under the QueryCancelAutoPlay moniker and
        /// calls AllowAutoPlay on it. Returning 1 (S_FALSE) cancels AutoPlay and 0 (S_OK) lets it
        /// run, so AutoPlay is suppressed only while a device is loaded.
        /// </summary>
        private void RegisterToROT()
        {
            IBindCtx ctx = null;
            int hr;

            // Get the binding context
            if (0 != (hr = Interop.Windows.CreateBindCtx(0, out ctx)))
            {
                Trace.Error("Failed to create the bind context with error: {0}", hr.ToString());
            }

            // Register with the running object table
            IRunningObjectTable rot;
            ctx.GetRunningObjectTable(out rot);

            // Create an instance of the QueryCancelAutoPlay moniker
            IMoniker moniker = null;
            if (0 != (hr = Interop.Windows.SHCreateQueryCancelAutoPlayMoniker(out moniker)))
            {
                Trace.Error("Failed to create a QueryCancelAutoPlay moniker with error: {0}", hr.ToString());
            }

            // Register active object
            rot.Register(ROT_CONSTANT.ROTFLAGS_REGISTRATIONKEEPSALIVE, this, moniker);
        }

        #region Implementation of IQueryCancelAutoPlay
        /// <summary>
        /// Allow the VelsaVex App to cancel the autoplay behavior when one of our 
        /// devices is inserted.
        /// </summary>
        public int AllowAutoPlay(StringBuilder pszPath, uint dwContentType, StringBuilder pszLabel, uint dwSerialNumber)
        {
            // Give 600ms for the CD mounting process to catch up. 
            // Based from my test on Windows 7 make the delay 500 ms somehow makes explorer.exe to run automatically
            // we haven't determine the cause.
            Thread.Sleep(600);

            // We need to do this check because VelsaVex application maybe launched for 15 plus seconds after 
            // device is attached. Without this check, duplicated launch of VelsaVex application is possible. 
            return DorneDorDeviceFactory.Load().Length > 0 ? 1 : 0;
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is null if InitializeComponent never ran, so it is disposed only when
            // it is set and managed disposal is requested.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.DorneDor = new System.Windows.Forms.NotifyIcon(components);
            this.SuspendLayout();
            // 
            // Tray
            // 
            this.DorneDor.Text = "VelsaVex";
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(115, 8);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "Tray";
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
