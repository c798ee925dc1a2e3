/*
 * Hosts a Flash movie that draws every screen, and drives the product's registration, best friend
 * and startup flows from the movie's calls. The movie sends XML requests through FlashCall.
 * ProcessMessage picks an action code out of each request and dispatches it to a handler. Handlers
 * read fields back from the movie, validate them, start asynchronous registration web service
 * calls, and move the movie with GoToFrame. m_currentFrameName holds the last frame sent, and it
 * decides how USB arrival or removal messages and the DEVICE_CONNECTED action react. Fields carry
 * the registration code, names, devices and last request from each submit to its callback, which
 * re-enters on the form's thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using Microsoft.Win32;

using Calvirel.VelsaVex.Client.Properties;
using Calvirel.VelsaVex.Interop;
using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Util;
using Calvirel.VelsaVex.Updater;

using Trace = Calvirel.VelsaVex.Util.Trace;

namespace Calvirel.VelsaVex.Client
{
    /// <summary>
    /// Borderless window shaped by a stored region, with a single Flash control covering its whole
    /// 1024 by 763 client area; window dragging is done by hand with mouse capture, driven by
    /// messages from the movie.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set only by GoToFrame, so it is the last frame this code asked for; movie calls such as
        /// SHOW_ERROR, OPEN_OPTIONS_SCREEN or HIDE_MAIN_SCREEN leave it unchanged.
        /// </summary>
        private string m_currentFrameName;
        /// <summary>
        /// Set by FlowStartup to the stored user whose hashed code equals the attached device's
        /// hash; stays null when no stored user matches.
        /// </summary>
        private IBGirlsUser m_user;
        /// <summary>
        /// First device returned by DorneDorDeviceFactory.Load; RegisterProductOwnerCallback
        /// refreshes it and sets it to null when no device is attached at that moment.
        /// </summary>
        private IBGirlsDevice m_device;
        /// <summary>
        /// Created on the first DoClientUpdate and kept for the form's lifetime, so the completion
        /// handler is subscribed only once; disposed in Dispose.
        /// </summary>
        private Updater.Updater m_softwareUpdate;
        /// <summary>
        /// The four five-character code parts joined into one 20-character string at submit; the
        /// callback stores it in the registry and writes its SHA1 hash to the device.
        /// </summary>
        private string m_regCode;
        /// <summary>
        /// Read from the movie at submit time and reused by the callbacks for the registry entry
        /// and the best friend greeting.
        /// </summary>
        private string m_screenName   ;
        /// <summary>
        /// The device that gets the best friend mark; chosen at submit, then chosen again in the
        /// callback, because the device can be unplugged while the call runs.
        /// </summary>
        private IBGirlsDevice m_friendDevice;
        /// <summary>
        /// Friend screen name read from the movie; passed as the second argument of the greeting
        /// after a successful call.
        /// </summary>
        private string m_friendName;
        /// <summary>
        /// Request object of the last registration or best friend call; LogFailedRequest writes it
        /// to the trace when the service reports a failed status, then clears it.
        /// </summary>
        private object m_lastReq;

        // variables for click move
        private bool m_move;
        /// <summary>
        /// Cursor position relative to the form's top-left corner when a drag starts; Size.Empty
        /// marks that no drag is running.
        /// </summary>
        private Size m_offset;
        /// <summary>
        /// Window handle returned by SetCapture when this form took the mouse capture;
        /// StopClickMove gives the capture back to it, or releases capture when it is zero.
        /// </summary>
        private IntPtr m_lasthWnd = IntPtr.Zero;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Flips on every mouse move, so a drag moves the window on every other MouseMove event
        /// only.
        /// </summary>
        private bool m_alt;
        /// <summary>
        /// Null until InitializeComponent runs; OnUpdateCompleted tests this to choose between a
        /// message box and the movie's error screen.
        /// </summary>
        private AxShockwaveFlashObjects.AxShockwaveFlash m_flashPlayer;

        public MainForm()
        {
            // The update check runs before InitializeComponent, with a synchronous download. Any
            // message box appears before the main window exists, its errors included. The flag is
            // reset first, so a failed or interrupted update is not retried on the next start.
            if (new DorneDorRegistry().DoUpdate)
            {
                new DorneDorRegistry().ResetDoUpdate();
                try
                {
                    this.DoClientUpdate(true);
                }
                catch (DorneDorException e)
                {
                    // A DorneDorException from the check or the download becomes a failed
                    // UpdateCompleteArgs and goes through OnUpdateCompleted, the same handler the
                    // updater's completion event reaches.
                    OnUpdateCompleted(this, new Updater.Updater.UpdateCompleteArgs(e));
                }
            }

            // Creates m_flashPlayer; everything below uses the control, so this call has to come
            // before LoadMovie.
            InitializeComponent();

            try
            {
                // Double buffering, with all painting done in WM_PAINT, draws the form through an
                // off-screen buffer and skips the separate background erase, which cuts flicker
                // behind the movie.
                this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                
                // The movie file is looked up next to the entry assembly's executable, not in the
                // working directory, so the program finds it however it is started.
                String targetPath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                     Constants.SWF_NAME_DORNEDOR);

                // Layer 0 is the root level of the Flash player, so this movie replaces whatever
                // the control held from its stored OcxState.
                m_flashPlayer.LoadMovie(0, targetPath);

                // Register for USB device removal/add notification
                Util.Windows.RegisterWindowsForUsbDeviceNotification(this);
            }
            catch (Win32Exception e)
            {
                // Only Win32Exception is caught; any other exception from the path lookup,
                // LoadMovie or the registration leaves the constructor and the form is not
                // created.
                Trace.Error(Resources.ERROR_TITLE_REGISTER_WM_DEVCHG, e);
                // Debug.Fail shows its dialog only in debug builds; release builds just keep the
                // trace entry and go on without USB notifications.
                System.Diagnostics.Debug.Fail("Failed to register for Windows message");
            }            

        }

        /// <summary>
        /// Builds the window's shape from a base64 setting. An empty Region is created only to
        /// obtain a RegionData object, whose bytes are replaced with the decoded setting, and a new
        /// Region is built from them. The temporary region is disposed; the returned one belongs to
        /// the caller.
        /// </summary>
        private static System.Drawing.Region GetTransparentRegion()
        {
            Region region;
            using (Region r = new Region())
            {
                // RegionData has no public constructor, so one is taken from a throwaway region
                // before its Data is overwritten.
                RegionData rd = r.GetRegionData();

                // A setting that is not valid base64 throws FormatException here, and OnLoad does
                // not catch it.
                byte[] data = Convert.FromBase64String(
                    Settings.Default.IrregularRegion);

                rd.Data = data;
                region = new Region(rd);
            }

            return region;
        }

        // Override implementation for WndProc
        protected override void WndProc(ref Message m)
        {
            // WM_DEVICECHANGE is handled here and not passed to the base; every other message goes
            // to base.WndProc. InvalidOperationException and NotImplementedException from anywhere
            // in the block, base processing included, are logged and swallowed, so they do not
            // leave the message loop.
            try
            {
                if (m.Msg == Interop.Device.WM_DEVICECHANGE)
                {
                    // MessageHelper reads the raw message's parameters; only USB device-interface
                    // broadcasts get past the check below, and other device types or events are
                    // dropped.
                    IWndMsg wm = new MessageHelper(m);
                    if (wm.IsDeviceChangeMessage && wm.IsUsbDeviceType)
                    {
                        // Both handlers check attachment through IsDorneDorAttached, which sleeps
                        // 600 ms on the UI thread before it counts devices.
                        if (wm.IsArrivalMessage) { AttachUsbHandler(wm.UsbDeviceInterface); }
                        else if (wm.IsRemovalMessage) { DetachUsbHandler(wm.UsbDeviceInterface); }
                    }
                }
                else { base.WndProc(ref m); }
            }
            catch (InvalidOperationException invalidOperation)
            {
                Trace.Error("Failed to check device status", invalidOperation);
            }
            catch (NotImplementedException notImplement)
            {
                Trace.Error("Failed to check device status", notImplement);
            }
        }


        #region OnLoad, FlowStartup for Start Page Related

        protected override void OnLoad( EventArgs e )
        {
            // Base OnLoad runs first so Load event handlers see the form before the region and
            // first screen are set.
            base.OnLoad (e);

            // The shape is applied before FlowStartup, so the window has its final outline before
            // the movie is sent to its first frame.
            this.Region = GetTransparentRegion();

            // Runs on every load and sends the movie to the welcome, main or best friend frame.
            FlowStartup();
        }

        private void FlowStartup()
        {
            // Decision table: no stored users gives WELCOME_SCREEN; users but no device gives the
            // main screen; an unregistered device gives WELCOME_SCREEN; a registered device whose
            // hash matches a stored user gives the main screen; a registered device matching no
            // stored user gives the best friend screen.
            DorneDorRegistry registry = new DorneDorRegistry();
            // An empty array from the registry, meaning nobody has registered on this machine,
            // sends the flow straight to the welcome screen.
            IBGirlsUser[] users = registry.Load();
            if (users.Length > 0)
            {
                // Device attached & user already registered
                if( IsDorneDorAttached() )
                {
                    //
                    // HE device is listed in USB HUB device.
                    // 
                    IBGirlsDevice[] devices = DorneDorDeviceFactory.Load();
                    // Only the first device returned is looked at, even when several are attached.
                    m_device = devices[0];
                    if( m_device.IsRegistered )
                    {
                        //
                        // at least one user is registered in this machine
                        // begin searching the user registry for matching ScreenName
                        // then load the game
                        // 
                        byte[] hashedCode = m_device.HashCode;
                        // Reset before the search so that the result depends only on this
                        // comparison; the first user whose hashed code equals the device hash byte
                        // for byte wins.
                        m_user = null;
                        foreach (IBGirlsUser user in users)
                        {
                            byte[] h = user.GetHashedCode();
                            if (Crypto.BytesEqual(hashedCode, h))
                            {
                                m_user = user;
                                Trace.Information(string.Format("Hash code matched, User: {0}", m_user.ScreenName));
                                break;
                            }
                        }
                        // When no stored user's hashed code equals the device hash, the best
                        // friend screen opens instead of the main screen.
                        if (m_user != null)
                        {
                            //
                            // Open System maintanence such as: Read BestFriend Config
                            // And afterwards, open the main screen.
                            // 
                            OpenMainScreen();
                        }
                        else
                            OpenBestFriendScreen();
                    }
                    else
                    {
                        GoToFrame(FrameName.WELCOME_SCREEN);
                    }
                }
                else
                {
                    // Users exist but no device is attached, so the main screen opens;
                    // OpenMainScreen checks attachment again and skips the greeting.
                    OpenMainScreen();
                }
            }
            else
            {
                GoToFrame(FrameName.WELCOME_SCREEN);
            }
        }
        #endregion OnLoad, FlowStartup for Start Page Related

        #region USB framework methods
        public void DetachUsbHandler(DEV_BROADCAST_DEVICEINTERFACE itf)
        {
            // Acts only when no device remains after the removal; with two devices attached and
            // one pulled out, nothing happens. The itf value is not consulted.
            if (!IsDorneDorAttached()) // If the device was detached from the device.
            {
                FlashVoidApi voidApi;
                // Frames not listed keep their state; only the two enable-next frames lose their
                // next button, and CHECK_CONNECTION returns to the friend attach screen.
                switch (m_currentFrameName)
                {
                    case FrameName.FRIEND_ENABLE_NEXT:
                    case FrameName.ENABLE_NEXT:
                        voidApi = new FlashVoidApi(FunctionName.DISABLE_NEXT_BUTTON);
                        voidApi.Invoke(m_flashPlayer);
                        break;
                    case FrameName.CHECK_CONNECTION:
                        GoToFrame(FrameName.ATTACH_FRIEND_DEVICE);
                        break;
                }
            }
        }

        /// <summary>
        /// Any USB device-interface arrival leads here, but the switch runs only if the factory
        /// finds a device afterwards.
        /// </summary>
        public void AttachUsbHandler(DEV_BROADCAST_DEVICEINTERFACE itf)
        {
            System.Diagnostics.Debug.WriteLine("***Attach Handler");
            if (this.IsDorneDorAttached()) // if the device is attached.
            {
                System.Diagnostics.Debug.WriteLine("****VelsaVex device");
                FlashVoidApi flashAPI;

                // On the two attach screens the arrival moves to the matching enable-next frame
                // and plays it; on the enable-next frames it turns the next button back on after
                // an earlier removal turned it off.
                switch (m_currentFrameName)
                {
                    case FrameName.ENABLE_NEXT:
                    case FrameName.FRIEND_ENABLE_NEXT:
                        flashAPI = new FlashVoidApi(FunctionName.ENABLE_NEXT_BUTTON);
                        flashAPI.Invoke(this.m_flashPlayer);
                        break;
                    case FrameName.ATTACH_DEVICE_SCREEN:
                        GoToFrame(FrameName.ENABLE_NEXT, true);
                        break;
                    case FrameName.ATTACH_FRIEND_DEVICE:
                        GoToFrame(FrameName.FRIEND_ENABLE_NEXT, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread, usually the UI thread, for 600 ms on each call; FlowStartup
        /// with a registered, matching device waits here once and again inside OpenMainScreen,
        /// about 1.2 s in total.
        /// </summary>
        private bool IsDorneDorAttached()
        {
            Thread.Sleep(600); // It takes a bit more time for the system to recognition the device registration 
            // True when at least one device is found, registered or not; registration is checked
            // by the callers.
            return (DorneDorDeviceFactory.Load().Length > 0);
        }

        private void m_flashPlayer_FlashCall(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEvent e)
        {
                        
            // Every movie call ends here. Catches are tried in order, so a DorneDorException gets
            // the warning code even if it also derives from ApplicationException. Anything else,
            // such as the NotImplementedException for an unknown action or an XmlException for a
            // malformed request, is shown as an unexpected error.
            try
            {
                ProcessMessage(e.request);
            }
            catch (DorneDorException appEx)
            {
                // catch the application exception thrown from processMessages, then displays the error.
                Trace.Error("Process Message exception", appEx);
                ShowError(ErrorCode.WIN_WARNING_GENERIC, appEx.Message);
            }
            catch (ApplicationException ne)
            {
                Trace.UnexpectedError(ne);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, ne.Message);
            }
            catch (Exception ee)
            {
                Trace.UnexpectedError(ee);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, ee.Message);
            }
        }

        private void ProcessMessage(string request)
        {
            System.Diagnostics.Debug.WriteLine(request);
            // The request is Flash external-call XML; LoadXml throws XmlException on malformed
            // text, which the caller turns into an error screen.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);

            // search for action value
            string action = doc.SelectSingleNode("/invoke/arguments/array/property[@id='2']/array/property[@id='0']").InnerText;
            System.Diagnostics.Debug.WriteLine(action);

            // The action codes are compared as exact strings; any code without a case falls to the
            // default and throws NotImplementedException.
            switch (action)
            {
                case MessageCode.APP_EXIT:
                    // this will fire closing, which should fire the device detatch events.  Let's let that handle things.
                    Application.Exit();
                    break;

                case MessageCode.APP_MINIMIZE:
                    // Only minimizes; no state is changed, so restoring the window shows the same
                    // frame.
                    WindowState = FormWindowState.Minimized;
                    break;

                case MessageCode.APP_BARBIE_HOME:
                    LaunchBrowser(Constants.BARBIE_HOME);
                    break;

                case MessageCode.APP_HELP:
                    // The empty help id opens the movie's own help screen, not the PDF reader used
                    // by OPTIONS_LAUNCH_ARCOBAT.
                    LaunchHelp(string.Empty);
                    break;

                case MessageCode.APP_UPDATE:
                    // Starts the update check with a non-blocking download, then closes the
                    // options screen.
                    this.DoUpdate();
                    break;
                case MessageCode.APP_BEGIN_CLICK_MOVE:
                    StartClickMove();
                    break;
                case MessageCode.APP_END_CLICK_MOVE:
                    StopClickMove();
                    break;
                                                
                case MessageCode.DEVICE_CONNECTED:
                    // The movie's next button on an enable-next frame sends this action; the frame
                    // name then decides between the owner and friend flows.
                    DeviceDetected();
                    break;

                case MessageCode.USERTYPE_OPEN:
                    // Only a debug assertion; in a release build this action does nothing.
                    Debug.Fail("USERTYPE_OPEN no supported");
                    break;
                case MessageCode.USERTYPE_NEW_USER:       
                    OpenNewUserScreen();
                    break;

                case MessageCode.USERTYPE_OLD_USER:
                    OpenExistingUserScreen();
                    break;
                    
                case MessageCode.USERTYPE_NEW_SUBMIT:
                    NewUserSubmit();
                    break;

                case MessageCode.USERTYPE_OLD_SUBMIT:
                    ExistingUserSubmit();
                    break;

                case MessageCode.MAIN_OPEN:
                    OpenMainScreen();
                    break;

                case MessageCode.MAIN_LAUNCH_IE:
                    GoOnline();
                    break;

                case MessageCode.MAIN_LAUNCH_WMP:
                    LaunchWMP();
                    break;

                case MessageCode.FRIEND_OPEN:
                    OpenBestFriendScreen();
                    break;

                case MessageCode.FRIEND_SUBMIT:
                    MakeBestFriend();
                    break;

                case MessageCode.OPTIONS_OPEN:
                    OpenOptionsScreen();
                    break;

                case MessageCode.OPTIONS_ABOUT:
                    this.OpenAboutScreen();
                    break;

                case MessageCode.OPTIONS_LAUNCH_ARCOBAT:
                    // Opens the external PDF reader through OpenHelp, then closes the options
                    // screen.
                    this.OpenHelp();
                    break;

                case MessageCode.OPTIONS_CLOSE:
                    CloseOptionScreen();
                    break;

                case MessageCode.WELCOME_OPEN:
                    // First step of registration; the attached device decides between the
                    // enable-next and attach-device frames.
                    StartRegistration();
                    break;
                    
                case MessageCode.WELCOME_NEXT:
                    OpenUserTypeScreen();                    
                    break;

                default:
                    throw new NotImplementedException();
            }
        }
        #endregion USB framework methods
        
        private void DeviceDetected()
        {
            // Frames other than the two enable-next frames ignore the action.
            switch (m_currentFrameName)
            {
                case FrameName.ENABLE_NEXT:
                    // Owner flow: the device is present, so the user picks new or existing user
                    // next.
                    OpenUserTypeScreen();
                    break;
                
                case FrameName.FRIEND_ENABLE_NEXT:
                    // Friend flow: the best friend call needs the web service, so without a
                    // connection an error is shown and the main screen opens.
                    if (Util.Windows.IsConnectedToInternet())
                        GoToFrame(FrameName.BEST_FRIEND_SCREEN, true);
                    else
                    {
                        ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_INTERNET_CONNECTION);
                        OpenMainScreen();
                    }
                    break;
            }
        }

        #region Common methods

        private void GoToFrame(string screenName, bool play)
        {
            // Recorded before the movie call, so the field already holds the new name even if
            // Invoke throws.
            m_currentFrameName = screenName;
            FlashVoidApi voidApi = new FlashVoidApi(FunctionName.GO_TO_SCREEN);
            voidApi.DefineStringArgument(screenName);
            voidApi.DefineBooleanArgument(play);
            voidApi.Invoke(m_flashPlayer);            
        }

        private void GoToFrame(string screenName)
        {
            // Same as the two-argument overload with play false.
            GoToFrame(screenName,false);
        }

        private void DoUpdate()
        {
            // Passes false, unlike the constructor's true; the options screen is closed as soon as
            // this call returns.
            this.DoClientUpdate(false);
            this.CloseOptionScreen();
        }

        private void DoClientUpdate(bool isSync)
        {
            // The updater and its handler subscription are made once; later checks reuse the same
            // instance and handler.
            if (m_softwareUpdate == null)
            {
                m_softwareUpdate = new Calvirel.VelsaVex.Updater.Updater(Constants.BARBIE_UPDATE);
                m_softwareUpdate.UpdateCompleted += new EventHandler<Calvirel.VelsaVex.Updater.Updater.UpdateCompleteArgs>(OnUpdateCompleted);
            }

            // When no update is needed nothing is shown at all.
            if (m_softwareUpdate.IsUpdateNeeded)
            {
                DialogResult dr =
                    MessageBox.Show(
                    Resources.UPDATE_AVAILABLE,
                "VelsaVex",
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);

                // A box with only an OK button returns OK however it is closed, so the download
                // starts whenever an update is needed.
                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    m_softwareUpdate.DownloadUpdate(isSync);
                }
            }
        }

        /// <summary>
        /// A successful update shows nothing. Only failures reach the Flash error screen, or a
        /// message box while the update at start runs before the movie exists.
        /// </summary>
        private void OnUpdateCompleted(object sender, Updater.Updater.UpdateCompleteArgs e)
        {
            // A successful update returns without showing anything.
            if (!e.IsUpdateSuccess)
            {
                // Null only while the constructor's update check runs, before InitializeComponent
                // has created the control.
                if (m_flashPlayer == null)
                {
                    MessageBox.Show(e.Error.Message, "VelsaVex");
                }
                else
                {
                    // Display error message from flash
                    ShowError(ErrorCode.WIN_ERROR_GENERIC, e.Error.Message);
                }
            }
       }

        private void LaunchBrowser(string url)
        {
            // The form minimizes first; Process.Start with a URL hands it to the shell, which
            // opens the default handler for that scheme.
            WindowState = FormWindowState.Minimized;
            Process.Start(url);
        }

        private void LaunchWMP()
        {
            try
            {
                // The player's path is the default value of a LocalMachine registry key; a missing
                // key throws inside GetApplicationPath and lands in the catch below.
                string appPath = GetApplicationPath(ApplicationType.WMPLAYER);

                // The using block disposes only the Process object; the started player keeps
                // running.
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = appPath;

                    process.Start();
                }
            }
            catch (Exception e)
            {
                // Any failure, whether a missing registry key, a null path or a start error, is
                // logged and shown as a generic error without leaving the method.
                Trace.Error("Launch WMPLAYER Failed.", e);
                System.Diagnostics.Debug.Fail("Failed to launch WMP", e.ToString());
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_LAUNCH_WMPLAYER);
            }
        }

        // Adobe PDF Reader.
        private void LaunchReader(string filepath)
        {
            // Same pattern as LaunchWMP, but with the argument passed on the command line;
            // OpenHelp passes an empty string, so the reader starts with no file.
            try
            {
                string appPath = GetApplicationPath(ApplicationType.ADOBEREADER);

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = appPath;
                    process.StartInfo.Arguments = filepath;

                    process.Start();
                }
            }
            catch (Exception e)
            {
                Trace.Error("Launch AdobeReader failed.", e);
                System.Diagnostics.Debug.Fail("Failed to launch Acrobat Reader", e.ToString());
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_LAUNCH_ARCOBAT);
            }
        }
               
        /// <summary>
        /// Retrieve the application path from registry
        /// </summary>
        private string GetApplicationPath(ApplicationType applicationType)
        {
            // Returns the default value of the key for the given type, or null when that value is
            // missing or not a string.
            string appPath = null;


            RegistryKey lmKey = Registry.LocalMachine;
            RegistryKey appKey;
            switch (applicationType)
            {
                case ApplicationType.BROWSER:
                    // OpenSubKey returns null when the key does not exist, and the GetValue call
                    // below then throws, which the callers' catch blocks report.
                    appKey = lmKey.OpenSubKey(Constants.IE_REG_PATH);
                    break;
                case ApplicationType.WMPLAYER:
                    appKey = lmKey.OpenSubKey(Constants.WMPLAYER_REG_PATH);
                    break;
                case ApplicationType.ADOBEREADER:
                    appKey = lmKey.OpenSubKey(Constants.ADOBEREADER_REG_PATH);
                    break;
                default:
                    // Types without a registry path throw instead of returning null.
                    throw new NotImplementedException();
            }


            appPath = appKey.GetValue("") as string;
            // Closed right after the read, so the handle is not kept; the LocalMachine root key
            // itself is left open.
            appKey.Close();

            return appPath;
        }

        /// <summary>
        /// To check if browser is IE7.X
        /// </summary>
        private Boolean IsBrowserIE7()
        {
            // True only when the Version value begins with "7", so "7.0" gives true and "6.0"
            // gives false; a missing key or value throws inside the try and gives false.
            bool isIE7 = false;
            try
            {
                RegistryKey lmKey = Registry.LocalMachine;
                RegistryKey appKey = lmKey.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
                string version = appKey.GetValue("Version") as string;
                if (version.StartsWith("7")) // only for IE 7.X 
                    isIE7 = true;
            }
            catch (Exception e)
            {
                Trace.Error("Unable to get the browser verion", e);
                System.Diagnostics.Debug.Fail("Unable to get the browser verion", e.Message);                
            }
            return isIE7;
        }

        #endregion Common methods

        #region Main Page Handler

        private void OpenMainScreen()
        {            
            // Bug: 4789 Best friend greeting was not showing up.  Added this try and the reset method to the IDevice interface
            try
            {
                // Greeting handling depends on the attached device; with no device, only the main
                // screen is shown.
                if (IsDorneDorAttached())
                {
                    IBGirlsDevice[] devices = DorneDorDeviceFactory.Load();
                    // Only the first device returned is checked for a new best friend mark.
                    IBGirlsDevice device = devices[0];  // to get specific device

                    // When the user came from category screen and device event has been "new device attached" event, we need to reload the dialogue
                    // regardless if there is a reset data.
                    if (device.IsNewBestFriendExist && m_currentFrameName != FrameName.GREETING)
                    {
                        // Shows the new best friend greeting; skipped while the greeting frame is
                        // current, so it is not pushed on top of itself.
                        FlashVoidApi voidApi = new FlashVoidApi(FunctionName.NEW_BEST_FRIEND);
                        voidApi.Invoke(m_flashPlayer);
                        // Cleared after the greeting call, so if Invoke throws, the mark stays set
                        // and the greeting is tried again on the next visit.
                        device.ResetBestFriend(); // we only want to show this once.
                    }
                }
            }
            catch (DeviceException e)
            {
                // A DeviceException from reading or clearing the mark shows a device error; the
                // finally block still moves to the main screen, after the error call.
                Trace.Error("Failed to reset best friend data on device", e);
                ShowError(ErrorCode.WIN_ERROR_DEVICE, e.ToString());
            }
            finally
            {
                // Runs on every path, including exceptions that are not caught above, so the main
                // frame is always requested.
                GoToFrame(FrameName.MAIN_SCREEN);
            }
        }

        private void GoOnline()
        {
            // The form minimizes and the browser opens before the frame check below.
            LaunchBrowser(Constants.BARBIE_MMOC);

            /// HACK for 4747, when we are on the greeting screen, we need to close that screen to get back to 
            /// the main screen.  This is a timming issue.
            if (this.m_currentFrameName == FrameName.GREETING)
            {
                OpenMainScreen();
            }
        }

        private void MainNext()
        {
            // Without an internet connection this stays on the current frame and shows no error.
            if (Util.Windows.IsConnectedToInternet())
                GoToFrame(FrameName.BEST_FRIEND_SCREEN);
        }

        private void LaunchHelp(string helpId)
        {
            // Opens the movie's help screen; helpId does not reach the movie.
            FlashVoidApi voidApi = new FlashVoidApi(FunctionName.OPEN_HELP_SCREEN);
            voidApi.Invoke(m_flashPlayer);

        }

        private void MainBack()
        {
            // Sends the movie to the START frame without playing it.
            GoToFrame(FrameName.START);
        }

        #endregion Main Page Handler

        #region Best friend handlers

        private void OpenBestFriendScreen()
        {
            FlashVoidApi voidApi;
            // Three outcomes: with a device and a connection, the best friend screen; with a
            // device but no connection, an error and the main screen; without a device, the friend
            // attach screen.
            if (IsDorneDorAttached())
            {
                if (Util.Windows.IsConnectedToInternet())
                {
                    // It is to avoid the flash call become BestFriend screens and other screens.
                    voidApi = new FlashVoidApi(FunctionName.HIDE_MAIN_SCREEN);
                    voidApi.Invoke(m_flashPlayer);
                    // Played, so the movie runs the frame's entry animation.
                    GoToFrame(FrameName.BEST_FRIEND_SCREEN, true);
                }
                else
                {
                    // The error comes before OpenMainScreen, which checks attachment again and
                    // adds another 600 ms wait.
                    ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_INTERNET_CONNECTION);
                    OpenMainScreen();
                }
            }
            else
            {
                // It is to avoid the flash call become BestFriend screens and other screens.
                voidApi = new FlashVoidApi(FunctionName.HIDE_MAIN_SCREEN);
                voidApi.Invoke(m_flashPlayer);
                // When device is not attached, go to installation screen
                GoToFrame(FrameName.ATTACH_FRIEND_DEVICE, true);
            }

        }

        private void MakeBestFriend()
        {
            // Get values from flash and do some sanity checks
            FlashTypedApi<string, StringMessage> strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_SCREENNAME);
            // All three values are read from the movie before any check, so m_screenName and
            // m_friendName change even when validation fails.
            m_screenName = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_PASSWORD);
            string pwd = strApi.Invoke(m_flashPlayer);
            
            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_FRIEND_NAME);
            m_friendName = strApi.Invoke(m_flashPlayer);


            System.Diagnostics.Debug.WriteLine("ScreenName: " + m_screenName);
            System.Diagnostics.Debug.WriteLine("Friend Name: " + m_friendName);


            // Verify the friend's DorneDor device is attached and registered:
            IBGirlsDevice[] devices = DorneDorDeviceFactory.Load();

            // Null when nothing is attached, which the checks below report as a friend who is not
            // registered.
            m_friendDevice = devices.Length > 0 ? devices[0] : null;
            
            // Checks run in order and only the first failure is shown: owner screen name,
            // password, friend name, then device. A friend name "ann", three characters long,
            // gives the screen name rule error.
            if (!ValidateScreenNamePwd(m_screenName ))
            {
                ShowError(ErrorCode.WIN_ERROR_INPUT, Resources.ERROR_SCREEN_NAME_RULE);
            }
            else if (!ValidateScreenNamePwd(pwd))
            {
                ShowError(ErrorCode.WIN_ERROR_INPUT, Resources.ERROR_PASSWORD_RULE);
            }
            else if (!ValidateScreenNamePwd(m_friendName))
            {
                ShowError(ErrorCode.WIN_ERROR_INPUT, Resources.ERROR_SCREEN_NAME_RULE);
            }
            else if (m_friendDevice == null || !m_friendDevice.IsRegistered)
            {
                ShowError(ErrorCode.WIN_ERROR_INPUT, Resources.ERROR_FRIEND_NOT_REGISTER); // They are NOT registered!
            }
            else
            {
                // Both assertions hold on this branch, because the else-if chain has already ruled
                // out a null or unregistered device.
                Debug.Assert(devices != null , "Friend's device not detected.");
                Debug.Assert(m_friendDevice.IsRegistered, "Friend's device is never registered. Please register your friend device first."); // They are NOT registered!

                MakeBestFriendsRequest mbfReq = new MakeBestFriendsRequest();

                mbfReq.ownerScreenName = m_screenName;
                mbfReq.ownerPassword = pwd;
                mbfReq.friendScreenName = m_friendName;
                // The device hash bytes are sent as base64 text, the same form used for the hashed
                // code in registration requests.
                mbfReq.friendHashedRegistrationCode = Convert.ToBase64String(m_friendDevice.HashCode);                

                // Kept so that a failed status in the callback can write this request to the
                // trace.
                m_lastReq = mbfReq;
                RegistrationServiceService registrationServiceService = new RegistrationServiceService();
                // The service object travels as the async state, so the callback can call
                // EndmakeBestFriends on the same instance.
                registrationServiceService.BeginmakeBestFriends(mbfReq, new AsyncCallback (this.MakeBestFriendCallback),registrationServiceService );
            }
        }

        public void MakeBestFriendCallback(IAsyncResult ar)
        {
            // The service answers on a pool thread; the movie and the form's state are touched
            // on the form's own thread only.
            if (InvokeRequired)
            {
                // BeginInvoke posts the same IAsyncResult to the form's thread and returns at
                // once; the second entry passes the check and carries on below.
                BeginInvoke(new AsyncCallback(this.MakeBestFriendCallback), ar);
                return;
            }

            // Get the registrationServiceService object we pass in from the BeginmakeBestFriends
            RegistrationServiceService registrationServiceService = (RegistrationServiceService)ar.AsyncState;

            try
            {
                // friend screen may go back to main screen while web service returns
                // check to see if friend device is still attached
                if (IsDorneDorAttached())
                {
                    IBGirlsDevice[] devices = DorneDorDeviceFactory.Load();
                    m_friendDevice = devices[0];  // to get specific device
                }
                else
                {
                    m_friendDevice = null;
                }

                 // End rethrows a failure of the call itself, such as a WebException, which the
                 // catch blocks below map to messages.
                 MakeBestFriendsResponse resp = registrationServiceService.EndmakeBestFriends(ar);
                 // Status is upper-cased before the comparison, so "ok" and "Ok" also count as
                 // success.
                 if (resp.status.ToUpper() == "OK")
                 {
                     if (m_friendDevice != null)
                     {
                         // Only a successful call marks the device; with no device attached, a
                         // warning is shown but the greeting still plays.
                         m_friendDevice.SetBestFriend();
                     }
                     else
                     {
                         this.ShowError(ErrorCode.WIN_WARNING_GENERIC, Resources.WARN_MAKE_FRIEND_SUCCESS_NO_DEVICE);
                     }

                     FlashVoidApi voidApi = new FlashVoidApi(FunctionName.BEST_FRIEND_GREETING);
                     // Greeting arguments are owner screen name first, then friend name, both
                     // taken from the submit.
                     voidApi.DefineStringArgument(m_screenName);
                     voidApi.DefineStringArgument (m_friendName);
                     voidApi.Invoke(m_flashPlayer);

                     /// All went well
                     this.GoToFrame (FrameName.GREETING, true);
                }
                else
                {
                    // Access error message map for errored case
                    if (resp.messages.Length > 0)
                    {
                        // Each message code goes through Error.Translate and gets its own line in
                        // one error box.
                        StringBuilder sb = new StringBuilder();
                        foreach (string m in resp.messages )
                        {
                            sb.AppendLine(Error.Translate(m));
                        }
                        // Display error message from flash
                        ShowError(ErrorCode.WIN_ERROR_GENERIC, sb.ToString());
                    }
                    else
                    {
                        // should not be here!
                        Debug.Fail("Failed to makeBestFriend without errorCode");
                        Trace.Error("Failed to makeBestFriend without errorCode");
                        // Display error message from flash
                        ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_MAKE_BEST_FRIEND_CALL);
                    }
                    // Runs only for a failed status; transport failures caught below are not
                    // written with the request.
                    LogFailedRequest();
                }
            }
            catch (DeviceException e)
            {
                Trace.Error("Failed to store best friend data to device", e);
                ShowError(ErrorCode.WIN_ERROR_DEVICE, e.ToString());
            }
            catch (WebException ex)
            {
                // A cancelled request gets a warning code; any other web failure gets the web
                // service failure code.
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    Trace.Error("Make best friend web service call cancelled", ex);
                    ShowError(ErrorCode.WIN_WARNING_WSCANCEL, Resources.WARN_WS_CANCEL_BEST_FRIEND);
                }
                else
                {
                    Trace.Error("Make best friend web service call failed", ex);
                    ShowError(ErrorCode.WIN_ERROR_WSFAIL, Resources.ERROR_WS_FAIL_BEST_FRIEND);
                }
            }
            catch (Exception e)
            {
                Trace.Error("Unexpected exception during make best friend callback", e);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_MAKE_BEST_FRIEND_CALL);
            }
        }
        #endregion beset friend method

        #region Registration handlers

        private void StartRegistration()
        {
            // The attached device decides whether the flow can go straight to the enable-next
            // frame or has to wait on the attach screen for an arrival.
            if (IsDorneDorAttached())
            {
                GoToFrame(FrameName.ENABLE_NEXT, true);
            }
            else
            {
                //Go to install device frame
                GoToFrame(FrameName.ATTACH_DEVICE_SCREEN, true);
            }
        }

        /// <summary>
        /// Every error is reported through the movie after startup; each call writes a trace line
        /// first, then invokes SHOW_ERROR with the code and text in that order.
        /// </summary>
        internal void ShowError(string id, string msg)
        {
            Trace.Information("Flash error message id: {0}, description: {1}", id, msg);
            FlashVoidApi msgApi = new FlashVoidApi(FunctionName.SHOW_ERROR);
            msgApi.DefineStringArgument(id);
            msgApi.DefineStringArgument(msg);
            msgApi.Invoke(m_flashPlayer);
        }

        private void OpenUserTypeScreen()
        {
            GoToFrame(FrameName.USER_TYPE_SCREEN, true);
        }

        private void OpenNewUserScreen()
        {
            // Get register configuration from web services
            RegistrationServiceService svc = new RegistrationServiceService();
            // Cleared because this call has no request object, so a failed status here writes "not
            // defined" rather than an older request.
            m_lastReq = null;
            // Asynchronous, so the user type screen stays up until the configuration arrives in
            // RegistrationConfigCallback.
            svc.BeginregistrationConfig(
                new AsyncCallback(this.RegistrationConfigCallback), svc);
        }

        public void RegistrationConfigCallback(IAsyncResult ar)
        {
            // The service answers on a pool thread; the movie and the form's state are touched
            // on the form's own thread only.
            if (InvokeRequired)
            {
                // Posts the same IAsyncResult back to the form's thread; the second entry does the
                // work.
                BeginInvoke(new AsyncCallback(this.RegistrationConfigCallback), ar);
                return;
            }

            // Get the registrationServiceService object we pass in from the BeginregistrationConfig
            RegistrationServiceService registrationServiceService = (RegistrationServiceService)ar.AsyncState;

            try
            {
                // End rethrows a failure of the call itself, which the catch blocks below map to
                // messages.
                RegistrationConfigResponse resp = registrationServiceService.EndregistrationConfig(ar);
                if (resp.status.ToUpper() == "OK")
                {
                    // Add age group to menu
                    foreach (AgeGroup age in resp.ageGroups)
                    {
                        FlashVoidApi ageApi = new FlashVoidApi(FunctionName.ADD_AGE_GROUP);
                        // Ids are nullable; an entry with no id is logged and left out of the
                        // menu, while a null or empty name becomes an empty string.
                        if (age.id != null)
                        {
                            // The id goes to the movie as a number, which the movie returns later
                            // through GET_AGE.
                            int id = (int)age.id;
                            string name = string.IsNullOrEmpty(age.name) ? string.Empty : age.name;
                            System.Diagnostics.Debug.WriteLine(string.Format("{0}: {1}", id.ToString(), name));
                            ageApi.DefineNumberArgument(id);
                            ageApi.DefineStringArgument(name);
                            ageApi.Invoke(m_flashPlayer);
                        }
                        else
                        {
                            Trace.Error("Undefined age group id received from Calvirel web services");
                        }
                    }
                    // Add secret question to menu
                    foreach (SecretQuestion question in resp.secretQuestions)
                    {
                        FlashVoidApi qApi = new FlashVoidApi(FunctionName.ADD_QUESTION);
                        // Same handling as age groups: entries without an id are skipped, and null
                        // question text becomes empty.
                        if (question.id != null)
                        {
                            int id = (int)question.id;
                            string questionString = string.IsNullOrEmpty(question.question) ? string.Empty : question.question;
                            System.Diagnostics.Debug.WriteLine(string.Format("{0}: {1}", id.ToString(), questionString));
                            qApi.DefineNumberArgument(id);
                            qApi.DefineStringArgument(questionString);
                            qApi.Invoke(m_flashPlayer);
                        }
                        else
                        {
                            Trace.Error("Undefined question id received from Calvirel web services");
                        }
                   }
                    // Go the new user screen
                    GoToFrame(FrameName.NEW_USER_SCREEN, true);
                }
                else
                {
                    // Access error message map for errored case
                    if (resp.messages.Length > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string m in resp.messages)
                        {
                            sb.AppendLine(Error.Translate(m));
                        }
                        // Display error message from flash
                        ShowError(ErrorCode.WIN_ERROR_GENERIC, sb.ToString());
                    }
                    else
                    {
                        // should not be here!
                        Debug.Fail("Failed to get registration configuration without errorCode");
                        Trace.Error("Failed to get registration configuration without errorCode");
                        // Display error message from flash
                        ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_REGISTRATION_CONFIG);
                    }
                    // Only a failed status reaches the log; since m_lastReq was cleared in
                    // OpenNewUserScreen, this writes the "not defined" line.
                    LogFailedRequest();
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    Trace.Error("Registration config web service call cancelled", ex);
                    ShowError(ErrorCode.WIN_WARNING_WSCANCEL, Resources.WARN_WS_CANCEL_REG_CONFIG);
                }
                else
                {
                    Trace.Error("Registration config web service call failed", ex);
                    ShowError(ErrorCode.WIN_ERROR_WSFAIL, Resources.ERROR_WS_FAIL_REG_CONFIG);
                }
            }
            catch (Exception e)
            {
                Trace.Error("Unexpected exception during registrationConfig callback", e);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_REGISTRATION_CONFIG);
            }
        }

        private void OpenExistingUserScreen()
        {
            GoToFrame(FrameName.EXISTING_USER_SCREEN, true);
        }

        private void NewUserSubmit()
        {
            // Get values from flash and do some sanity checks
            FlashTypedApi<string, StringMessage> strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE1);
            // The code is entered in four fields, read one by one before any check.
            string regCode1 = strApi.Invoke(m_flashPlayer);


            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE2);
            string regCode2 = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE3);
            string regCode3 = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE4);
            string regCode4 = strApi.Invoke(m_flashPlayer);

            // Joined with no separator; parts "ABCDE", "FGHIJ", "KLMNO" and "PQRST" give the
            // 20-character "ABCDEFGHIJKLMNOPQRST".
            m_regCode = string.Format("{0}{1}{2}{3}", regCode1, regCode2, regCode3, regCode4);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_SCREENNAME);
            m_screenName = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_PASSWORD);
            string pwd = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_CONFIRMPWD);
            string pwdRepeat = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_ANSWER);
            string answer = strApi.Invoke(m_flashPlayer);


            Trace.Information("Registering new user {0}...", m_screenName);
            System.Diagnostics.Debug.WriteLine("RegCode: [" + m_regCode + "]");
            System.Diagnostics.Debug.WriteLine("screenName: [" + m_screenName + "]");

            FlashTypedApi<int, NumberMessage> intFlashApi = new FlashTypedApi<int, NumberMessage>(FunctionName.GET_QUESTION);
            // The question and age values are the numeric ids the configuration callback put into
            // the movie's menus.
            int question = intFlashApi.Invoke(m_flashPlayer);

            intFlashApi = new FlashTypedApi<int, NumberMessage>(FunctionName.GET_AGE);
            int age = intFlashApi.Invoke(m_flashPlayer);

            System.Diagnostics.Debug.WriteLine("question: " + question.ToString() + "]");
            System.Diagnostics.Debug.WriteLine("age: " + age.ToString() + "]");

            // Checks run in order and only the first failure is shown: part lengths, Crypto's
            // check on the joined code, password match, screen name rule, password rule, then
            // answer rule.
            if (!ValidateRegistrationCode(regCode1, regCode2, regCode3, regCode4))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_REGISTRATION_CODE);
            }
            else if (!Crypto.ValidateRegistrationCode(this.m_regCode))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_REGISTRATION_CODE_CHECKBYTE);
            }
            else if (String.Compare(pwd, pwdRepeat, false) != 0)
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_PASSWORD_INCONSISTENT);
            }
            else if (!ValidateScreenNamePwd(this.m_screenName))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_SCREEN_NAME_RULE);
            }
            else if (!ValidateScreenNamePwd(pwd))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_PASSWORD_RULE);
            }
            else if (!ValidatePwdReminderAnswer(answer))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_EMPTY_ANSWER);
            }
            else if (string.IsNullOrEmpty(this.m_regCode))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_EMPTY_REG_CODE);
            }
            else
            {
                // All good, do a web service call for registration

                RegisterProductOwnerRequest regProdReq = new RegisterProductOwnerRequest();
                regProdReq.registrationCode = m_regCode;
                regProdReq.screenName = m_screenName;
                regProdReq.password = pwd;
                regProdReq.secretQuestionId = question;
                regProdReq.answer = answer;
                regProdReq.ageGroupId = age;
                regProdReq.existingUser = false;
                // Hash code will be used to validate the attached device
                // We pass the base 64 encoded string because WS can't handle binary type.
                regProdReq.hashedRegistrationCode = Convert.ToBase64String(Crypto.SHA1Hash(m_regCode));

                // Kept so that a failed status can be written to the trace by LogFailedRequest.
                m_lastReq = regProdReq;
                RegistrationServiceService registrationServiceService = new RegistrationServiceService();
                // Asynchronous; the result is handled in RegisterProductOwnerCallback, shared with
                // the existing-user submit.
                registrationServiceService.BeginregisterProductOwner(regProdReq, new AsyncCallback(
                    this.RegisterProductOwnerCallback), registrationServiceService);
            }
        }

        private void ExistingUserSubmit()
        {
            // Get values from flash and do some sanity checks
            FlashTypedApi<string, StringMessage> strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE1);
            // Same code entry as NewUserSubmit, but no password confirmation, answer, question or
            // age is read.
            string regCode1 = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE2);
            string regCode2 = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE3);
            string regCode3 = strApi.Invoke(m_flashPlayer);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_REG_CODE4);
            string regCode4 = strApi.Invoke(m_flashPlayer);

            m_regCode = string.Format("{0}{1}{2}{3}", regCode1, regCode2, regCode3, regCode4);

            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_SCREENNAME);
            
            m_screenName = strApi.Invoke(m_flashPlayer);
            strApi = new FlashTypedApi<string,StringMessage>(FunctionName.GET_PASSWORD);
            string pwd = strApi.Invoke(m_flashPlayer);
            
	        Trace.Information("Registering existing user {0}...", m_screenName);
            System.Diagnostics.Debug.WriteLine("RegCode: [" + m_regCode + "]");
            System.Diagnostics.Debug.WriteLine("screenName: [" + m_screenName + "]");

            // Same check order as for a new user, without the password match and answer checks.
            if (!ValidateRegistrationCode(regCode1, regCode2, regCode3, regCode4))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_REGISTRATION_CODE);
            }
            else if (!Crypto.ValidateRegistrationCode(this.m_regCode))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_REGISTRATION_CODE_CHECKBYTE);
            }
            else if (!ValidateScreenNamePwd(this.m_screenName))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_SCREEN_NAME_RULE);
            }
            else if (!ValidateScreenNamePwd(pwd))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_PASSWORD_RULE);
            }
            else if (string.IsNullOrEmpty(this.m_regCode))
            {
                ShowError(ErrorCode.WIN_ERROR_GENERIC, Resources.ERROR_EMPTY_REG_CODE);
            }
            else
            {
                RegisterProductOwnerRequest regProdReq = new RegisterProductOwnerRequest();
                regProdReq.registrationCode = m_regCode;
                regProdReq.screenName = m_screenName;
                regProdReq.password = pwd;
                // Marks the request as an existing account; the fields only a new user fills stay
                // at their defaults.
                regProdReq.existingUser = true;
                // Hash code will be used to validate the attached device
                // We pass the base 64 encoded string because WS can't handle binary type.
                regProdReq.hashedRegistrationCode = Convert.ToBase64String(Crypto.SHA1Hash(m_regCode));
                // Kept for LogFailedRequest in case the service reports a failed status.
                m_lastReq = regProdReq;

                RegistrationServiceService registrationServiceService = new RegistrationServiceService();     
                registrationServiceService.BeginregisterProductOwner(
                    regProdReq,
                    new AsyncCallback(this.RegisterProductOwnerCallback),
                    registrationServiceService);
            }
        }

        public void RegisterProductOwnerCallback(IAsyncResult ar)
        {
            // The service answers on a pool thread; the movie and the form's state are touched
            // on the form's own thread only.
            if (InvokeRequired)
            {
                // Posts the same IAsyncResult to the form's thread; the second entry does the work
                // below.
                BeginInvoke(new AsyncCallback(this.RegisterProductOwnerCallback), ar);
                return;
            }

            // Get the registrationServiceService object we pass in from the BeginregisterProductOwner
            RegistrationServiceService registrationServiceService =
                (RegistrationServiceService)ar.AsyncState;

            try
            {
                // user may continue to the main screen without doing anything else
                // check to see if device is still attached
                if (IsDorneDorAttached())
                {
                    IBGirlsDevice[] devices = DorneDorDeviceFactory.Load();
                    m_device = devices[0];  // to get specific device
                }
                else
                {
                    m_device = null;
                }

                // End rethrows a failure of the call, which the catch blocks below map to
                // messages.
                RegisterProductOwnerResponse resp = registrationServiceService.EndregisterProductOwner(ar);
                if (resp.status.ToUpper() == "OK")
                {
                    // Registration of this new user to this machine should succeed
                    DorneDorRegistry registry = new DorneDorRegistry();
                    // The registry entry is written before the device, so if the device write then
                    // throws, the user is already stored on this machine but the main screen is
                    // not shown.
                    registry.AddUser(m_regCode, m_screenName);

                    // Write reg code to HE device if device is available
                    if (m_device != null)
                    {
                        // Writes the same SHA1 hash that the request carried in base64, so
                        // FlowStartup can later match this device to the stored user.
                        m_device.WriteHashCode(Crypto.SHA1Hash(m_regCode));
                    }
                    else
                    {
                        // Registration still counts as successful without a device; a warning is
                        // shown and the flow goes on to the main screen.
                        this.ShowError(ErrorCode.WIN_WARNING_GENERIC, Resources.WARN_REGISTRATION_SUCCESS_NO_DEVICE);
                    }

                    // Not played, unlike the other frames in this flow; also reached after the
                    // no-device warning.
                    this.GoToFrame(FrameName.MAIN_SCREEN);
                }
                else
                {
                    if (resp.messages.Length > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string m in resp.messages)
                        {
                            sb.AppendLine(Error.Translate(m));
                        }
                        // Display error message from flash
                        ShowError(ErrorCode.WIN_ERROR_GENERIC, sb.ToString());
                    }
                    else
                    {
                        // should not be here!
                        Debug.Fail("Failed to register product owner without errorCode");
                        Trace.Error("Failed to register product owner without errorCode");
                        // Display error message from flash
                        ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_REGISTER_PRODUCT);
                    }
                    // Only a failed status writes the request; m_lastReq is cleared afterwards.
                    LogFailedRequest();
                }
            }
            catch (RegistryException e)
            {
                // Catches are tried in order, so RegistryException and DeviceException get their
                // own trace text before the general DorneDorException; all three show the same
                // message.
                Trace.Error("Failed to register user to the machine", e);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_REGISTER_PRODUCT);
            }
            catch (DeviceException e)
            {
                Trace.Error("Failed to register user to device", e);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_REGISTER_PRODUCT);
            }
            catch (DorneDorException e)
            {
                Trace.Error("Failed to register user to the machine", e);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_REGISTER_PRODUCT);
            }
            catch (WebException ex)
            {
                // A cancelled request gets a warning code; any other web failure gets the web
                // service failure code.
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    Trace.Error("Register product owner web service call cancelled", ex);
                    ShowError(ErrorCode.WIN_WARNING_WSCANCEL, Resources.WARN_WS_CANCEL_REGISTRATION);
                }
                else
                {
                    Trace.Error("Register product owner web service call failed", ex);
                    ShowError(ErrorCode.WIN_ERROR_WSFAIL, Resources.ERROR_WS_FAIL_REGISTRATION);
                }
            }
            catch (Exception e)
            {
                Trace.Error("Unexpected exception during register product owner callback", e);
                ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_REGISTER_PRODUCT);
            }
        }

        private void LogFailedRequest()
        {
            // Null when no request is pending, for example after the configuration call or a
            // request that was already written.
            if (m_lastReq != null)
            {
                // The serializer is built for the object's runtime type, so the same code handles
                // both registration and best friend requests.
                XmlSerializer xmls = new XmlSerializer(m_lastReq.GetType());
                using (MemoryStream ms = new MemoryStream())
                {
                    // UTF-16 with four-space indentation; the bytes are decoded below with the
                    // same encoding.
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(ms, Encoding.Unicode);
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlTextWriter.Indentation = 4;
                    xmls.Serialize(xmlTextWriter, m_lastReq);
                    string xmlStr = Encoding.Unicode.GetString(ms.ToArray());
                    // The request holds the password, so the trace gets only the Crypto.Encrypt
                    // output, as base64, at verbose level.
                    Trace.Verbose("Last WS Request: {0}", Convert.ToBase64String(Crypto.Encrypt(xmlStr)));
                }
                // Cleared so that each request is written at most once.
                m_lastReq = null;
            }
            else
            {
                Trace.Error("Last WS Request: not defined");
            }
        }
        #endregion registration methods

        #region Options handlers

        private void OpenOptionsScreen()
        {
            FlashVoidApi voidApi = new FlashVoidApi(FunctionName.OPEN_OPTIONS_SCREEN);
            // Leaves m_currentFrameName unchanged, so USB handling still follows the frame
            // underneath.
            voidApi.Invoke(m_flashPlayer);
        }

        private void CloseOptionScreen()
        {
            FlashVoidApi voidApi = new FlashVoidApi(FunctionName.CLOSE_OPTIONS_SCREEN);
            voidApi.Invoke(m_flashPlayer);    
        }

        private void OpenHelp()
        {   
            // Starts the reader with an empty argument, so no file is opened, then closes the
            // options screen.
            LaunchReader("");
            this.CloseOptionScreen();
        }

        private void OpenAboutScreen()
        {
            // Modal with this form as owner, so the handler and the movie call that led here
            // return only after the dialog closes.
            AboutForm form = new AboutForm();
            form.ShowDialog(this);
        }

        #endregion options script call methods

        #region Validate registration information
        /// <summary>
        /// A screen name or password passes only with 6 to 13 characters and no space: "abcde"
        /// fails, "abcdef" and a 13-character name pass, and 14 characters fail. Tabs and other
        /// whitespace are not checked, and a null argument throws on Length.
        /// </summary>
        private static bool ValidateScreenNamePwd(string name)
        {
            bool valid = true;

            if ((name.Length <= 5) || (name.Length >= 14))
            {
                valid = false;
            }
            else if (name.Contains(" "))
            {
                valid = false;
            }

            return valid;
        }

        private static bool ValidatePwdReminderAnswer(string answer)
        {
            bool valid = true;

            // An answer passes only when it is not null or empty, has no space, and has at least
            // four characters: "cat" fails and "cats" passes.
            if (string.IsNullOrEmpty(answer))
            {
                valid = false;
            }
            else if (answer.Contains(" "))
            {
                valid = false;
            }
            else if (answer.Length < 4)
            {
                valid = false;
            }

            return valid;
        }

        private static bool ValidateRegistrationCode(string code1, string code2, string code3, string code4)
        {
            // Each of the four parts has to be exactly five characters; null or empty parts fail
            // before their length is read.
            bool valid = true;
            if (string.IsNullOrEmpty(code1) || code1.Length != 5)
            {
                valid = false;
            }
            else if (string.IsNullOrEmpty(code2) || code2.Length != 5)
            {
                valid = false;
            }
            else if (string.IsNullOrEmpty(code3) || code3.Length != 5)
            {
                valid = false;
            }
            else if (string.IsNullOrEmpty(code4) || code4.Length != 5)
            {
                valid = false;
            }

            return valid;
        }
        #endregion validate registration information

        #region Clicking moving

        private bool IsClickMoving
        {
            // Both parts are required; an offset of exactly (0, 0), with the cursor on the form's
            // top-left pixel at drag start, equals Size.Empty, so that drag does not move the
            // window.
            get { return m_move && m_offset != Size.Empty; }
        }

        private void StartClickMove()
        {
            // Started by the movie's begin-move message rather than a form mouse event, because
            // the movie control receives the clicks.
            Debug.WriteLine("Left down detected");
            m_move = true;
            // Offset from the form's corner to the cursor: a form at (100, 50) with the cursor at
            // (300, 80) stores (200, 30).
            m_offset = new Size(Cursor.Position.X - Left, Cursor.Position.Y - Top);
            Debug.WriteLine("Location: " + Location.ToString());
            Debug.WriteLine("Offset  : " + m_offset.ToString());
            Debug.WriteLine("Cursor  : " + Cursor.Position.ToString());
            // Capture sends mouse moves to this form even over the movie or outside the window;
            // SetCapture's return value, the previous capture window, is kept for StopClickMove.
            m_lasthWnd = Interop.Windows.SetCapture(this.Handle);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            base.OnMouseCaptureChanged(e);

            // While a drag runs, losing the capture to another window takes it straight back, and
            // m_lasthWnd then holds whatever handle this second SetCapture returns.
            IntPtr currWindow = Interop.Windows.GetCapture();

            if (IsClickMoving && currWindow != this.Handle)
            {
                m_lasthWnd = Interop.Windows.SetCapture(this.Handle);
            }
        }

        private void StopClickMove()
        {
            Debug.WriteLine("Left up detected");
            // State is cleared before capture is handed back, so the capture change this causes
            // does not trigger the recapture in OnMouseCaptureChanged.
            m_move = false;
            m_offset = Size.Empty;

            // Returns capture to the window that held it before the drag; with none recorded,
            // capture is released.
            if (m_lasthWnd != IntPtr.Zero)
            {
                Interop.Windows.SetCapture(m_lasthWnd);
            }
            else
            {
                Interop.Windows.ReleaseCapture();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The new location keeps the start offset: with offset (200, 30) and the cursor at
            // (500, 300), the form moves to (300, 270).
            if (this.IsClickMoving && m_alt)
            {
                this.Location = Cursor.Position - m_offset;
            }

            // Flips on every move, dragging or not, so whether the first move of a drag moves the
            // window depends on earlier mouse moves.
            m_alt = !m_alt;
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on the explicit Dispose path; the updater is
            // disposed on both paths and then set to null, so a second call skips it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (m_softwareUpdate != null)
            {
                m_softwareUpdate.Dispose();
                m_softwareUpdate = null;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_flashPlayer = new AxShockwaveFlashObjects.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(this.m_flashPlayer)).BeginInit();
            this.SuspendLayout();
            // 
            // m_flashPlayer
            // 
            this.m_flashPlayer.Enabled = true;
            this.m_flashPlayer.Location = new System.Drawing.Point(0, 0);
            this.m_flashPlayer.Name = "m_flashPlayer";
            this.m_flashPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_flashPlayer.OcxState")));
            this.m_flashPlayer.Size = new System.Drawing.Size(1024, 763);
            this.m_flashPlayer.TabIndex = 0;
            this.m_flashPlayer.FlashCall += new AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEventHandler(this.m_flashPlayer_FlashCall);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 763);
            this.Controls.Add(this.m_flashPlayer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "VelsaVex";
            ((System.ComponentModel.ISupportInitialize)(this.m_flashPlayer)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
