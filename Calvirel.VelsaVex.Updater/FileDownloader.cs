/*
 * Downloads one file over HTTP into a local directory and reports the outcome through the
 * DownloadCompleted event. StartDownload checks the URL and directory, builds the destination path
 * from the last URL segment, and skips the network entirely when that file already exists.
 * Otherwise it buffers the whole response through ReadFully before writing it. Failures are
 * caught, logged and kept in Error rather than thrown. Every path that enters the try raises the
 * event and then ends the calling thread's message loop, so the caller learns the result from the
 * event or from Error and DestFile.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Util;
using Trace = Calvirel.VelsaVex.Util.Trace;

namespace Calvirel.VelsaVex.Updater
{
    public class FileDownloader
    {
        private string m_documentUrl;
        private string m_directoryPath;
        public string DestFile
        { get { return m_destFile; } }
        private string m_destFile;
        /// <summary>
        /// Public field, set false at the start of every attempt and true only once the destination
        /// file exists or was written; the completion event carries this value.
        /// </summary>
        public bool m_isDownloadSuccessful;

        private Exception m_error;
        public Exception Error
        { get { return m_error; } }

        /// <summary>
        /// Taken from the response's Content-Length, which is -1 when the server sends none; it
        /// keeps its earlier value (0 for a new instance) when the file already exists and nothing
        /// is fetched.
        /// </summary>
        private long m_filesize;
        public long FileSize
        { get { return m_filesize; } }
        
        #region Event handlers
        /// <summary>
        /// Carries the success flag and error of one StartDownload call to DownloadCompleted
        /// handlers; the one-argument constructor always reports failure.
        /// </summary>
        public class DownloadEventArgs : EventArgs
        {
            private bool m_success;
            public bool IsDownloadSuccess
            {
                get { return m_success; }
            }
            private Exception m_error;
            public Exception Error
            {
                get { return m_error; }
            }

            public DownloadEventArgs(bool success, Exception error)
            {
                m_success = success;
                m_error = error;
            }

            public DownloadEventArgs(Exception error)
                : this(false, error)
            {
            }
        }

        /// <summary>
        /// Backing delegate for DownloadCompleted; the add and remove accessors are Synchronized,
        /// so they lock this instance while combining or removing handlers.
        /// </summary>
        private EventHandler<DownloadEventArgs> DownloadCompletedHandlers;
        public event EventHandler<DownloadEventArgs> DownloadCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DownloadCompletedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DownloadCompletedHandlers -= value;
            }
        }
        #endregion

        public string FileName
        {
            get
            {
                if (m_documentUrl.Equals(string.Empty))
                {
                    throw new ArgumentException("Please supply a document url.");
                }

                // sub string the file name from document url string
                int slash = m_documentUrl.LastIndexOf("/") + 1;
                int namelength = m_documentUrl.Length - slash;
                return m_documentUrl.Substring(slash, namelength);
            }
        }
        public FileDownloader(string documentUrl, string directory) 
        {
            m_documentUrl = documentUrl;
            m_directoryPath = directory;
            m_destFile = string.Empty;

            m_isDownloadSuccessful = false;
        }

        /// <summary>
        /// Runs synchronously on the calling thread. The two argument checks throw before the try,
        /// so in that case no event is raised and Application.ExitThread is not called.
        /// </summary>
        public void StartDownload()
        {
            if (string.IsNullOrEmpty(m_documentUrl))
            {
                throw new ArgumentException("Please supply a document url.");
            }
            if (string.IsNullOrEmpty(m_directoryPath))
            {
                throw new ArgumentException("Please supply a directory.");
            }

            m_isDownloadSuccessful = false;

            Stream stream = null;
            FileStream output = null;
            try
            {
                Trace.Information("Softare Update: Begin to download {0} at {1}", m_documentUrl, DateTime.Now.ToString());

                // create the working folder if it doesn't already exist
                if (!Directory.Exists(m_directoryPath))
                {
                    Directory.CreateDirectory(m_directoryPath);
                }

                // download the new version only if it doesn't exist
                string destFile = m_directoryPath + "\\" + FileName.Replace("/", " ").Replace("%20", " ");
                // The destination is the directory, a literal backslash, then FileName with '%20'
                // turned into spaces, so the example above becomes 'Setup v2.msi'. An existing
                // file of that name counts as a finished download: no request is made and success
                // is reported.
                if (!File.Exists(destFile))
                {
                    // prepare http read request
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(m_documentUrl);
                    // GetResponse throws WebException for connection failures and for error status
                    // codes such as 404, and the WebException handler below records it.
                    HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                    
                    // check file size
                    m_filesize = res.ContentLength;
                    Debug.WriteLine("*** Content Length: " + res.ContentLength.ToString());

                    stream = res.GetResponseStream();
                    // The whole body is held in memory before the output file is opened, so a
                    // failed read never creates the destination file.
                    byte[] data = ReadFully(stream);

                    output = new FileStream(destFile, FileMode.OpenOrCreate, FileAccess.Write);
                    output.Write(data, 0, data.Length);
                }
                // Reached on both the fetched path and the already-present path; DestFile stays
                // empty until here.
                m_destFile = destFile;
                m_isDownloadSuccessful = true;
            }
            #region Exception handling
            catch (NotSupportedException ex)
            {
                // Each handler logs, clears the success flag and wraps the cause in a
                // DorneDorException for Error. Derived types come before their bases, such as
                // ArgumentOutOfRangeException before ArgumentException and WebException before
                // InvalidOperationException, because C# rejects a catch that an earlier one
                // already covers.
                Trace.Error(string.Format("The download URL is incorrect: {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ArgumentNullException ex)
            {
                Trace.Error("Download URL cannot be null", ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ObjectDisposedException ex)
            {
                Trace.Error(string.Format("Download stream is disposed before finished downloading: {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                Trace.Error(string.Format("No permission to connect to the download URL: {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (UriFormatException ex)
            {
                Trace.Error(string.Format("Download URL is incorrect: {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ProtocolViolationException ex)
            {
                Trace.Error(string.Format("Http protocol exception when download update: {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (WebException ex)
            {
                Trace.Error(string.Format("Failed to download update from {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (InvalidOperationException ex)
            {
                Trace.Error(string.Format("Failed to download update from {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Trace.Error(string.Format("Failed to store update file from {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ArgumentException ex)
            {
                Trace.Error(string.Format("Failed to store update file from {0}", m_documentUrl), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (IOException ex)
            {
                Trace.Error(string.Format("I/O error when storing update file, {0}", Path.Combine(m_directoryPath, FileName)), ex);
                m_isDownloadSuccessful = false;
                m_error = new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            #endregion
            catch (Exception ex)
            {
                // Catches anything the handlers above do not, including an exception from
                // ReadFully whose type matches none of them, and stores it unwrapped.
                Trace.Error(string.Format("I/O error when storing update file, {0}", Path.Combine(m_directoryPath, FileName)), ex);
                m_isDownloadSuccessful = false;
                m_error = ex;
            }
            finally
            {
                Trace.Information("Software Update: Finihsed downloaded at {0}", DateTime.Now.ToString());
                if (output != null)
                {
                    // Output is closed before the handlers run, so a handler can open DestFile
                    // without this writer still holding it.
                    output.Close();
                    output.Dispose();
                }
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }

                // Handlers run on the downloading thread after cleanup. Application.ExitThread
                // then ends that thread's Windows Forms message loop, on every path that entered
                // the try, whether it succeeded or failed.
                if (DownloadCompletedHandlers != null)
                {
                    DownloadCompletedHandlers(this, new DownloadEventArgs(m_isDownloadSuccessful, m_error));
                }

                // notify system messgae to exit current thread
                Application.ExitThread();
            }
        }

        /// <summary>
        /// Reads the whole stream into a byte array.
        /// </summary>
        public byte[] ReadFully(Stream stream)
        {
            // Bytes accumulate in a list, 512 at a time, and the finally block copies them to an
            // array. For a 1300-byte body the reads might return 512, 512 and 276, then 0;
            // ReadByte then returns -1 and the loop ends with 1300 bytes. An empty stream yields a
            // zero-length array.
            List<byte> read = new List<byte>();
            byte[] downloaddata = new byte[0];
            try
            {
                // Holds the last wall-clock second at which progress was logged, so at most one
                // Verbose line is written per second.
                int lastprint = -1;
                while (true)
                {
                    // Yields the rest of the time slice to other ready threads on each pass.
                    Thread.Sleep(0);

                    int second = DateTime.Now.Second;
                    // Second 0 is treated as 60 so the minute rollover still compares greater than
                    // 59: if the last log was at 59, a read at second 0 logs and lastprint becomes
                    // 0, letting second 1 log next.
                    if (second == 0)
                    {
                        second = 60;
                    }
                    
                    // read data into the buffer
                    byte[] readin = new byte[512];
                    // Read may return fewer than 512 bytes before the end, so only the first len
                    // bytes are copied.
                    int len = stream.Read(readin, 0, 512);

                    if (len > 0) // only store if data actually read
                    {
                       for (int i = 0; i < len; ++i)
                        {
                           read.Add(readin[i]);
                        }

                      if ((second > lastprint) && ((second % 1) == 0))
                        {

                            Trace.Verbose("Softare Update: {0}/{1} bytes downloaded at {2}", read.Count, m_filesize, DateTime.Now.ToString());
    

                            lastprint = (second == 60) ? 0 : second;
                        }

                    }
                    else // no data read from read call, make sure we're done downloading
                    {
                        // A zero return is confirmed with ReadByte, which returns -1 only at end
                        // of stream; a byte it does return is appended and reading continues.
                        if (len == 0) // try read one more byte to confirm
                        {
                            int last = stream.ReadByte();

                            if (last >= 0)
                            {
                                read.Add((byte)last);
                            }
                            else
                            {
                                Trace.Information("Softare Update: Download complete. Total byte: {0}, Time: {1}",
                                    read.Count, DateTime.Now.ToString());
                                break;
                            }
                        }
                        else // something is terribly wrong, terminate download
                        {
                            // Stream.Read never returns a negative count, so this branch only
                            // guards that contract.
                            Debug.Fail("Impossible to reach this case");
                            read.Clear();
                            Trace.Error("Negative read while calling Stream.Read");
                            throw new DorneDorException("Invalid read state of Http response stream");
                        }
                        
                    }
                }
            }
            #region Exception handling
            catch (NotSupportedException ex)
            {
                // Each handler empties the list so the finally block copies nothing, logs, and
                // rethrows the cause wrapped in DorneDorException to the caller.
                read.Clear();
                Trace.Error("Download stream does not support reading", ex);
                throw new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ObjectDisposedException ex)
            {
                read.Clear();
                Trace.Error("Download stream was closed while still download is incomplete", ex);
                throw new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ArgumentNullException ex)
            {
                read.Clear();
                Trace.Error("Null buffer to download softawre", ex);
                throw new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                read.Clear();
                Trace.Error("Buffer index out of range", ex);
                throw new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (ArgumentException ex)
            {
                read.Clear();
                Trace.Error("Not enough buffer", ex);
                throw new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            catch (IOException ex)
            {
                read.Clear();
                Trace.Error("I/O error while read download stream", ex);
                throw new DorneDorException(Properties.Resources.ERROR_DOWNLOAD_UPDATE, ex);
            }
            #endregion
            finally
            {
                // On success this copies everything read; after a handled exception the list is
                // already empty, so the array stays zero-length while the exception still
                // propagates.
                if (read.Count > 0)
                {
                    downloaddata = new byte[read.Count];
                    read.CopyTo(downloaddata);
                }
            }
            return downloaddata;
        }
    }
}
