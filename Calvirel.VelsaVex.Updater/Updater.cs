/*
 * Checks an update server for a newer version of the installed application, downloads a patch on a
 * background thread and runs it. Reading IsUpdateNeeded calls LoadVersionInfo, which fills the
 * current version, latest version and download URL fields, and then GetUpdateType, which stores
 * the compared result in m_updateType. DownloadUpdate uses the cached URL, so IsUpdateNeeded must
 * be read first. When the download finishes, OnDownloadCompleted shows a prompt, installs through
 * DoClientUpdate and InstallPatch, and raises UpdateCompleted with the outcome. Dispose aborts the
 * download thread if it is still alive. Defining DEBUG here keeps the Debug.Assert calls active in
 * every build configuration.
 */
#define DEBUG

using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Calvirel.VelsaVex.Util;
using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Updater.Properties;
using Trace = Calvirel.VelsaVex.Util.Trace;
using ThreadState = System.Threading.ThreadState;

namespace Calvirel.VelsaVex.Updater
{
    /// <summary>
    /// Soft Update main class
    /// </summary>
    public class Updater : IDisposable
    {
        /// <summary>
        /// the constant of the update type
        /// </summary>
        private const string UPDATE_TYPE = "softwareupdate";

        /// <summary>
        /// file download directory
        /// </summary>
        private const string APP_DATA_DIR = @"Calvirel\VelsaVex\update";

        /// <summary>
        /// the tray exe name, without file extension
        /// </summary>
        private const string TRAY_NAME = "Calvirel.VelsaVex.Tray";

        /// <summary>
        /// the timeout of the request, in mili-seconds
        /// </summary>
        private const int KILL_TRAY_TIMEOUT = 30 * 1000;

        /// <summary>
        /// update types:
        /// there are 4 types of version changes supported:
        /// Major change: the first number in the version string needs to change. 
        /// Example: 0.9.2 -> 1.0.0 would cause the user is offered a new full installer. The patcher does not download any files.
        /// Minor change: the second number in the version string needs to change but the first one not. 
        /// Example: 1.0.1 -> 1.1.0 would trigger the download of a patch and cause an update installation. 
        /// Small change: the third number in the version string needs to change while the second and first don't. 
        /// Example: 1.0.0 -> 1.0.1 would trigger the download of a patch and cause an update installation
        ///  None: when no update is available
        /// </summary>
        public enum UpdateType
        {
            /// <summary>
            /// Major change: the first number in the version string needs to change.
            ///  Example: 0.9.2 -> 1.0.0 would cause the user is offered a new full installer.
            ///   The patcher does not download any files.
            /// </summary>
            Major,
            /// <summary>
            /// Minor change: the second number in the version string needs to change 
            /// but the first one not. Example: 1.0.1 -> 1.1.0
            ///  would trigger the download of a patch and cause an update installation.
            /// </summary>
            Minor,
            /// <summary>
            /// Small change: the third number in the version string needs to change 
            /// while the second and first don't. Example: 1.0.0 -> 1.0.1 would trigger
            ///  the download of a patch and cause an update installation
            /// </summary>
            SmallChange,
            /// <summary>
            /// when no update is available
            /// </summary>
            None
        }

        /// <summary>
        /// the event to raise when the update completed 
        /// </summary>
        public event EventHandler<UpdateCompleteArgs> UpdateCompleted;
        /// <summary>
        /// Name of the downloaded file as reported by FileDownloader. DownloadUpdate sets it and
        /// InstallPatch reads it, so the patch can only be run after DownloadUpdate has run on the
        /// same instance.
        /// </summary>
        private string m_fileName = string.Empty;

        /// <summary>
        /// create an instance of Updater
        /// </summary>
        /// <param name="url">the update server url</param>
        public Updater(string url)
        {
            m_updateServerUri = url;
            // The download folder is the user's application data folder with APP_DATA_DIR
            // appended, so it is per user and not per machine.
            m_directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            m_directoryPath = Path.Combine(m_directoryPath, APP_DATA_DIR);
            // CreateDirectory does nothing when the folder already exists, so building several
            // Updater instances is harmless.
            Directory.CreateDirectory(m_directoryPath);
        }

        /// <summary>
        /// Load the version info from the update server.
        /// </summary>
        private void LoadVersionInfo()
        {
            // get the current version
            m_currentVersion = new DorneDorRegistry().Version;

            // create a VersionInfo instance to store the version info from server
            VersionInfo updateInfo = new VersionInfo(UPDATE_TYPE, m_currentVersion, m_updateServerUri);
            // These cached values feed GetUpdateType and DownloadUpdate; both use whatever the
            // last LoadVersionInfo call left here.
            m_latestVersion = updateInfo.LatestVersion;
            m_downloadURL = updateInfo.DownloadURL;
        }

        /// <summary>
        /// Determine if an update is needed, by comparing the current version number and the version fetched from
        ///  the update server
        /// </summary>
        public bool IsUpdateNeeded
        {
            get
            {
                // Every read of this property calls LoadVersionInfo and GetUpdateType again,
                // refreshing the cached versions and m_updateType as a side effect.
                LoadVersionInfo();
                UpdateType updateType = GetUpdateType();
                bool result = false;
                // Major and None both yield false: a major change is meant to be handled by a full
                // installer, not by this patch download.
                if (updateType  == UpdateType.Minor ||
                    updateType == UpdateType.SmallChange)
                {
                    result = true;
                }
                return result;
            }
        } // IsUpdateNeeded

        /// <summary>
        /// Download the update files from update server
        /// </summary>
        /// <exception cref="DorneDorException"></exception>
        public void DownloadUpdate(bool isSynch)
        {
            try
            {
                Trace.Information("Softare Update: Initialize Download Thread...");
                // Start the download thread
                FileDownloader downloader = new FileDownloader(m_downloadURL, m_directoryPath);
                // The file name is taken before the thread starts so the stale-file check and the
                // later InstallPatch use the same name.
                m_fileName = downloader.FileName;
                string downloadedFilePath = Path.Combine(m_directoryPath, m_fileName);
                // delete the file if it exists
                if (File.Exists(downloadedFilePath))
                {
                    // Removes any earlier copy so the new download does not start on top of an
                    // existing file with that name.
                    File.Delete(downloadedFilePath);
                }
                ThreadStart starter = new ThreadStart(downloader.StartDownload);
                // The handler is attached before the thread starts, so a download that finishes
                // very quickly cannot raise the event before anyone is listening.
                downloader.DownloadCompleted += new EventHandler<FileDownloader.DownloadEventArgs>(OnDownloadCompleted);
                m_downloadThread = new Thread(starter);
                // As a background thread it does not keep the process alive when the application
                // exits; Dispose handles an unfinished download explicitly.
                m_downloadThread.IsBackground = true;
                m_downloadThread.Start();
                if (isSynch)
                {
                    // With isSynch true the caller blocks until StartDownload returns on the
                    // download thread.
                    m_downloadThread.Join();
                }
            }
            catch(Exception ex)
            {
                // Only failures while preparing or starting the thread reach this catch; errors
                // inside the running download come back through OnDownloadCompleted instead.
                Trace.Error("download file failed", ex);
                DorneDorException error = new DorneDorException(Resources.ERROR_INSTALL_UPDATE, ex);
                if (this.UpdateCompleted != null)
                {
                    UpdateCompleted(this, new UpdateCompleteArgs(error));
                }
            }
        } // DownloadUpdate

        /// <summary>
        /// start the update
        /// </summary>
        public void DoClientUpdate(string downloadFolder)
        {
            // Depends on m_updateType set by GetUpdateType. The field defaults to Major (value 0),
            // so if GetUpdateType never ran, nothing is installed.
            if (m_updateType == UpdateType.Minor || m_updateType == UpdateType.SmallChange)
            {
                // install patch
                InstallPatch(downloadFolder);
            }
        }

        /// <summary>
        /// When the file has finish downloaded, start install the file
        /// </summary>
        /// 
        private void OnDownloadCompleted(object thread, FileDownloader.DownloadEventArgs e)
        {
            Trace.Information("Softare Update: File downloaded completed.");
            // Starts as the download's error, or null on success; a later install failure replaces
            // it.
            Exception ex = e.IsDownloadSuccess ? null : e.Error;
            try
            {
                if (e.IsDownloadSuccess)
                {
                    // The prompt only offers an OK button and is shown on whichever thread raised
                    // DownloadCompleted.
                    DialogResult dr = MessageBox.Show(Resources.UPDATE_NOW, "VelsaVex", MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);

                    if (dr == DialogResult.OK)
                    {
                        DoClientUpdate(m_directoryPath);
                    }
                }
            }
            catch (DorneDorException installError)
            {
                // InstallPatch wraps its start failures in DorneDorException, so they are reported
                // through UpdateCompleted and not thrown to the download thread.
                ex = installError;
            }
            finally
            {
                if (this.UpdateCompleted != null)
                {
                    // Success is derived only from ex being null. For example, a failed download
                    // gives (false, e.Error), and a successful download plus install gives (true,
                    // null).
                    UpdateCompleted(this, new UpdateCompleteArgs(ex == null, ex));
                }
            }
        } // OnDownloadCompleted

        /// <summary>
        /// Determine the update type
        /// </summary>
        /// <returns>The type of the update</returns>
        public UpdateType GetUpdateType()
        {
            UpdateType result = UpdateType.None;
            // The dot-free copy is used only in the error messages; for example "1.2.3" becomes
            // "123".
            string currentVersion = m_currentVersion.Replace(".","");
            // RemoveEmptyEntries makes "1..2.3" split into three parts and pass the check, while
            // "1.2" gives two parts and throws.
            string[] itemsInCurrVersion = m_currentVersion.Split(new string[] { "." },
                StringSplitOptions.RemoveEmptyEntries);
            if (itemsInCurrVersion.Length != 3)
            {
                Trace.Error("Invalid version string: {0}", currentVersion);
                throw new DorneDorException(string.Format("Invalid version string format: {0}", currentVersion));
            }

            string latestVersion = m_latestVersion.Replace(".", "");
            string[] itemsInVerOnSvr = m_latestVersion.Split(new string[] { "." },
                StringSplitOptions.RemoveEmptyEntries);
            if (itemsInVerOnSvr.Length != 3)
            {
                Trace.Error("Invalid version string: {0}", latestVersion);
                throw new DorneDorException(string.Format("Invalid version string format: {0}", latestVersion));
            }

            // if both version strings are valid, start compare
            if (itemsInVerOnSvr.Length == 3 &&
                itemsInCurrVersion.Length == 3)
            {
                int[] itemCurrVersion = new int[itemsInCurrVersion.Length];
                int[] itemVerOnSvr = new int[itemsInVerOnSvr.Length];

                for (int i = 0; i < itemCurrVersion.Length; i++)
                {
                    // Int32.Parse throws FormatException on a non-numeric part such as "1.a.3"; it
                    // is not caught here.
                    itemCurrVersion[i] = Int32.Parse(itemsInCurrVersion[i]);
                }

                for (int i = 0; i < itemVerOnSvr.Length; i++)
                {
                    itemVerOnSvr[i] = Int32.Parse(itemsInVerOnSvr[i]);
                }

                // Active because DEBUG is defined at the top; it fires when the server reports a
                // lower major number than the installed one.
                Debug.Assert((itemCurrVersion[0] <= itemVerOnSvr[0]), "error.the current version should be smaller than the latest version");

                // update is avaiable
                if (itemCurrVersion[0] < itemVerOnSvr[0])
                {
                    result = UpdateType.Major;
                    Trace.Information("Major Update available");
                }
                else if (itemCurrVersion[0] == itemVerOnSvr[0] &&
                    itemCurrVersion[1] < itemVerOnSvr[1]) // the first digits are the same
                {
                    result = UpdateType.Minor;
                    Trace.Information("Minor Update available");
                }
                else if (itemCurrVersion[0] == itemVerOnSvr[0] && itemCurrVersion[1] == itemVerOnSvr[1] &&
                    itemCurrVersion[2] < itemVerOnSvr[2]) // the first and second digits are the same
                {
                    result = UpdateType.SmallChange;
                    Trace.Information("Small change available");
                }
                else
                {
                    // Reached whenever no part is lower. For example, 1.2.0 against server 1.1.9
                    // gives None, because the second part is not lower and the third rule needs
                    // equal second parts.
                    result = UpdateType.None;
                    Trace.Information("No Update available");
                }
                // Stored so DoClientUpdate can later decide whether to run the patch.
                m_updateType = result;
            }
            return result;
        }

        /// <summary>
        /// install the downloaded update patch
        /// </summary>
        /// <param name="downloadFolder">the folder the update was downloaded to</param>
        private void InstallPatch(string downloadFolder)
        {
            Debug.Assert(!string.IsNullOrEmpty(m_fileName), "unable to get the downloaded file");
            // The patch is run from downloadFolder. OnDownloadCompleted passes m_directoryPath,
            // the same folder FileDownloader wrote to.
            string execPath = Path.Combine(downloadFolder, m_fileName);
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = execPath;
                    p.Start();
                    // Blocks until the patch process exits, so UpdateCompleted is only raised
                    // after installation has finished.
                    p.WaitForExit();
                }
            }
            catch (Win32Exception ex)
            {
                Trace.Error(string.Format("Failed to start {0}.", execPath), ex);
                // Each start failure is logged with the path and rethrown as DorneDorException,
                // the only type OnDownloadCompleted catches.
                throw new DorneDorException(Resources.ERROR_INSTALL_UPDATE, ex);
            }
            catch (ObjectDisposedException ex)
            {
                Trace.Error(string.Format("Failed to start {0}.", execPath), ex);
                throw new DorneDorException(Resources.ERROR_INSTALL_UPDATE, ex);
            }
            catch (InvalidOperationException ex)
            {
                Trace.Error(string.Format("Failed to start {0}.", execPath), ex);
                throw new DorneDorException(Resources.ERROR_INSTALL_UPDATE, ex);
            }
        } // InstallPatch

        #region IDisposable Members

        /// <summary>
        /// Clean up
        /// </summary>
        public void Dispose()
        {
            // Only acts on a thread created by DownloadUpdate; an Updater that never downloaded
            // has nothing to clean up.
            if (m_downloadThread != null)
            {
                try
                {
                    // The download thread is a background thread, so that flag is left out.
                    switch (m_downloadThread.ThreadState & ~ThreadState.Background)
                    {
                        // These states mean the thread may still be running or waiting, so it is
                        // aborted to end the download on exit.
                        case ThreadState.Running:
                        case ThreadState.StopRequested:
                        case ThreadState.SuspendRequested:
                        case ThreadState.Background:
                        case ThreadState.Unstarted:
                        case ThreadState.WaitSleepJoin:
                        case ThreadState.Suspended:
                        case ThreadState.AbortRequested:
                            Trace.Information("Killing the file download thread for application exit");
                            m_downloadThread.Abort();
                            break;
                        // A thread that already finished or was aborted needs no action.
                        case ThreadState.Stopped:
                        case ThreadState.Aborted:
                            // nothing to do
                            break;
                        default:
                            // Combined states, for example WaitSleepJoin together with
                            // SuspendRequested, match none of the single cases above and are only
                            // logged.
                            Trace.Information("Unknown ThreadState for download thread: {0}",
                                m_downloadThread.ThreadState);
                            break;
                    }
                }
                catch (ThreadAbortException tae)
                {
                    Trace.Information("Thread killed for application exit", tae);
                }
                catch (ThreadInterruptedException tie)
                {
                    Trace.Information("Thread killed for application exit", tie);
                }
                catch (ThreadStateException tse)
                {
                    // Abort can throw ThreadStateException, for instance for a suspended thread;
                    // it is logged and not rethrown from Dispose.
                    Trace.Information("Invalid Thread state", tse);
                }
                finally
                {
                    // Cleared in every case, so calling Dispose a second time does nothing.
                    m_downloadThread = null;
                }
            }
        } // Dispose

        #endregion

        /// <summary>
        /// the class that contains download complete event info
        /// </summary>
        public class UpdateCompleteArgs : EventArgs
        {
            /// <summary>
            /// Set only through the constructors, so the event data cannot change after it is
            /// raised. The single-argument constructor is used for setup failures and always
            /// reports no success.
            /// </summary>
            private bool m_isUpdateSuccess;
            private Exception m_error;

            /// <summary>
            /// The exception during the download
            /// </summary>
            public Exception Error
            {
                get { return m_error; }
            }

            /// <summary>
            /// Whether the update is success
            /// </summary>
            public bool IsUpdateSuccess
            {
                get { return m_isUpdateSuccess; }
            }

            #region miscellaneous
            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="isSuccess">whether the file is download successfully</param>
            /// <param name="error">when isSuccessful is false, contains the expection</param>
            public UpdateCompleteArgs(bool isSuccess, Exception error)
            {
                m_isUpdateSuccess = isSuccess;
                m_error = error;
            }

            /// <summary>
            /// Create a UpdateComplete
            /// </summary>
            /// <param name="error">The error</param>
            public UpdateCompleteArgs(Exception error) : this(false, error) { }

            #endregion
        } // UpdateCompleteArgs

        #region private members

        /// <summary>
        /// Read from DorneDorRegistry; GetUpdateType expects exactly three dot-separated numbers
        /// such as "1.0.1".
        /// </summary>
        private string m_currentVersion;
        private string m_latestVersion;
        private string m_downloadURL;
        private string m_directoryPath;
        /// <summary>
        /// Holds its default value, Major, until GetUpdateType first runs.
        /// </summary>
        private UpdateType m_updateType;
        /// <summary>
        /// Set by DownloadUpdate, and cleared by Dispose after any abort.
        /// </summary>
        private Thread m_downloadThread;
        private string m_updateServerUri;

        #endregion

    } // end of class Updater
} //namespace
