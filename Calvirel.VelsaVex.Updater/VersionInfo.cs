/*
 * Asks an update server whether a newer version exists and exposes its answer. The constructor
 * does all the work: it POSTs to the server URL with Type and CurrentVersion in the query string,
 * reads the text reply, and parses it into LatestVersion and DownloadURL. Network and stream
 * failures are logged and rethrown as DorneDorException, so a constructed instance always holds a
 * reply that was read and parsed.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using System.Diagnostics;
using System.Net.NetworkInformation;

using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Util;
using Trace = Calvirel.VelsaVex.Util.Trace;

namespace Calvirel.VelsaVex.Updater
{
    class VersionInfo
    {
        private string m_downloadURL = null;
        /// <summary>
        /// Stays null when the server reports no update or an invalid type.
        /// </summary>
        public string DownloadURL
        {
            get
            {
                return m_downloadURL;
            }
        }

        private string m_latestVersion = null;
        /// <summary>
        /// Set to the current version passed in when the server reports no update or an invalid
        /// type, so comparing it with that version shows no update.
        /// </summary>
        public string LatestVersion
        {
            get
            {
                return m_latestVersion;
            }
        }

        public VersionInfo(string type, string version, string url)
        {
            // encdoe the version check parameters
            ASCIIEncoding encoding = new ASCIIEncoding();
            string versionCheckString = string.Format("{0}?Type={1}&CurrentVersion={2}",
                url, type, version);
            // ASCIIEncoding turns any non-ASCII character into '?', and the byte count sets
            // ContentLength below.
            byte[] versionCheck = encoding.GetBytes(versionCheckString);

            // setup version check request
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(versionCheckString);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = versionCheck.Length;

            HttpWebResponse res = null;
            Stream stream = null;
            try
            {
                // Sending the request connects to the server, so its failures are handled below.
                Stream requestStream = req.GetRequestStream();
                requestStream.Write(versionCheck, 0, versionCheck.Length);
                requestStream.Close();

                // send request 
                res = (HttpWebResponse)req.GetResponse();
                stream = res.GetResponseStream();
                using (StreamReader reader = new StreamReader(stream))
                {
                    // get response
                    // Each value is decoded after the reply is split, so an encoded & or = stays in it.
                    string versionInfo = reader.ReadToEnd();
                    // Both status replies are compared case-insensitively against the whole body,
                    // so any surrounding whitespace or newline sends the reply to the key=value
                    // parser instead.
                    Debug.WriteLine(string.Format("Update server return [{0}]", versionInfo));

                    // check version not avaialbe first
                    if (string.Compare(versionInfo, "error type", true) == 0)
                    {
                        Trace.Information("Invalid update type return from update server");
                        m_latestVersion = version;
                    }
                    else if (string.Compare(versionInfo, "not available", true) == 0)
                    {
                        Trace.Information("No update is available.");
                        m_latestVersion = version;
                    }
                    else
                    {
                        // parse version info returned by server
                        string[] subInfo = versionInfo.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                        // Empty segments are dropped, so 'a=1&&b=2' gives two entries; the assert
                        // fires only in debug builds.
                        Debug.Assert(subInfo.Length >= 2, string.Format("Invalid data return from server: {0}", versionInfo));

                        foreach (string info in subInfo)
                        {
                            // Empty parts are dropped here too, so 'Url=a=b' gives three parts and
                            // only 'a' is kept, while 'Url=' gives one part and throws.
                            string[] pair = info.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                            if (pair.Length < 2)
                            {
                                throw new DorneDorException(string.Format("Invalid data return from server: {0}", info));
                            }
                            switch (pair[0].Trim().ToLower())
                            {
                                case "updateversion": // lastest new version
                                    m_latestVersion = HttpUtility.UrlDecode(pair[1]);
                                    break;
                                case "url": // download url to the new version
                                    m_downloadURL = HttpUtility.UrlDecode(pair[1]);
                                    break;
                                default:
                                    Trace.Warning("Unknown information received from server: {0}", info);
                                    break;
                            }
                        }

                        // These asserts are removed from release builds, so a reply missing either
                        // key still completes with that property null.
                        Debug.Assert(!string.IsNullOrEmpty(m_latestVersion), "no updated version found");
                        Debug.Assert(!string.IsNullOrEmpty(m_downloadURL), "no url for download new version");
                        Trace.Information("Update available. Version: {0}, Url: {1}", m_latestVersion, m_downloadURL);
                    }
                }
 
            }
            #region Exception handling
            catch (NotSupportedException ex)
            {
                // Every handler logs and rethrows as DorneDorException with ERROR_WEB_REQUEST.
                // WebException, ProtocolViolationException and ObjectDisposedException must come
                // before InvalidOperationException because they derive from it.
                Trace.Error("Cache validator exception for HttpWebRequest", ex);
                throw new DorneDorException(Properties.Resources.ERROR_WEB_REQUEST, ex);
            }
            catch (WebException ex)
            {
                Trace.Error("HttpWebRequese was aborted", ex);
                throw new DorneDorException(Properties.Resources.ERROR_WEB_REQUEST, ex);
            }
            catch (ProtocolViolationException ex)
            {
                Trace.Error("No response stream from update server HttpResponse", ex);
                throw new DorneDorException(Properties.Resources.ERROR_WEB_REQUEST, ex);
            }
            catch (ObjectDisposedException ex)
            {
                Trace.Error("Failed to obtain HttpResponse stream", ex);
                throw new DorneDorException(Properties.Resources.ERROR_WEB_REQUEST, ex);
            }
            catch (InvalidOperationException ex)
            {
                Trace.Error("Failed to obtan response from HttpWebRequese", ex);
                throw new DorneDorException(Properties.Resources.ERROR_WEB_REQUEST, ex);
            }
            catch (OutOfMemoryException ex)
            {
                Trace.Error("Failed to read HttpResponse stream", ex);
                throw new DorneDorException(Properties.Resources.ERROR_WEB_REQUEST, ex);
            }
            catch (IOException ex)
            {
                Trace.Error("Failed to read HttpResponse stream", ex);
                throw new DorneDorException(Properties.Resources.ERROR_WEB_REQUEST, ex);
            }
            #endregion
            finally
            {
                // Runs whether or not parsing succeeded, covering a stream obtained before the
                // reader took ownership of it.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
            // Reached only when the try completes, since every handler rethrows.
            res.Close();
        }
    }
}
