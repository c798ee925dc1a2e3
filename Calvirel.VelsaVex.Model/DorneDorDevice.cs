/*
 * DorneDorDevice wraps one detected device and keeps its registration state as two hidden files at
 * the root of the device's logical drive. WriteHashCode stores raw bytes in the registration file,
 * IsRegistered tests only whether that file exists, and HashCode reads the bytes back.
 * SetBestFriend and ResetBestFriend create and delete an empty flag file whose presence
 * IsNewBestFriendExist reports. Nothing is cached: every member goes back to the file system, so
 * changes made outside this object show up on the next call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calvirel.VelsaVex.Interop;

namespace Calvirel.VelsaVex.Model
{
    public class DorneDorDevice : IBGirlsDevice
    {
        /// <summary>
        /// Its presence alone makes IsRegistered true, even when the file holds zero bytes.
        /// </summary>
        private const string REG_CODE_FILE_NAME = "regcode.dat";

        /// <summary>
        /// Only the presence of this file matters; it is always created empty.
        /// </summary>
        private const string FRIEND_FILE_NAME = "bestfriend.dat";

        /// <summary>
        /// Its LogicalDrive is the root for both file paths; with the array constructor it is the
        /// first volume.
        /// </summary>
        private IDevice m_device;
        /// <summary>
        /// Volumes in the slots DorneDorDeviceFactory.Load assigned them, by the trailing digit of
        /// each parent device ID.
        /// </summary>
        private IDevice[] m_volumes;

        /// <summary>
        /// Read from application settings on each access; DorneDorDeviceFactory.Load passes it to
        /// DeviceClass.GetDevices to choose which volumes to wrap.
        /// </summary>
        public static string HARDWARE_ID
        {
            get { return Properties.Settings.Default.HARDWARE_ID; }
        }

        /// <summary>
        /// Single-device form: m_volumes stays null and every file operation uses this device's
        /// drive.
        /// </summary>
        public DorneDorDevice(IDevice device)
        {
            m_device = device;
        }

        public DorneDorDevice(IDevice[] volumes)
        {
            m_volumes = volumes;
            // Debug.Assert is compiled out of release builds, so there an empty array fails at
            // volumes[0] with IndexOutOfRangeException instead.
            System.Diagnostics.Debug.Assert(volumes.Length >= 1, "No volumes provided by the device");
            // Only this first volume's drive is used for the registration and flag files.
            m_device = volumes[0];
        }

        #region IBGirlsDevice Members

        /// <summary>
        /// Returns the bytes WriteHashCode stored, or an empty array, never null, when the file is
        /// absent or an outer handler catches an open failure.
        /// </summary>
        public byte[] HashCode
        {
            get
            {
                byte[] result = new byte[] { };
                // An unregistered device yields the empty array without opening anything; if the
                // file vanishes between this check and the open, the FileNotFoundException handler
                // below catches it.
                if (IsRegistered)
                {
                    try
                    {
                        // FileMode.Open throws FileNotFoundException rather than creating a
                        // missing file.
                        using (System.IO.FileStream fileStream =
                            new System.IO.FileStream(RegCodeFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            // The length is not read up front; bytes are gathered one at a time
                            // until the reader reports the end.
                            List<byte> bytes = new List<byte>();
                            System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStream);
                            // EndOfStreamException is the normal exit: ReadByte throws it once the
                            // last byte is consumed, so a 3-byte file gives three passes that add
                            // a byte and a fourth that breaks.
                            while (true)
                            {
                                try
                                {
                                    byte b = reader.ReadByte();
                                    bytes.Add(b);
                                }
                                catch (System.IO.EndOfStreamException eose)
                                {
                                    Util.Trace.Information("Finished reading hashed code from device", eose);
                                    break;
                                }
                                catch (ObjectDisposedException ode)
                                {
                                    // This and the IOException case below stop the loop but still
                                    // return whatever bytes were read before the error.
                                    Util.Trace.Error("File closed before finish reading hashed code from device", ode);
                                    break;
                                }
                                catch (System.IO.IOException ioe)
                                {
                                    Util.Trace.Error("I/O error when reading hashed code from device", ioe);
                                    break;
                                }
                            }
                            // Sized from the gathered count so the CopyTo below fills it exactly.
                            result = new byte[bytes.Count];
                            // The hex string feeds only the debug trace; each byte becomes two
                            // uppercase digits, so {0x0A, 0xFF} prints as 0AFF.
                            StringBuilder sb = new StringBuilder();
                            foreach (byte b in bytes)
                            {
                                sb.AppendFormat("{0:X2}", b);
                            }
                            System.Diagnostics.Debug.WriteLine(string.Format("Hash Code: {0}", sb.ToString()));
                            bytes.CopyTo(result);
                        }
                    }
                    catch
                        (System.ArgumentNullException ane)
                    {
                        // Debug.Fail shows only in debug builds; in every build these handlers log
                        // and fall through, leaving result as the empty array.
                        System.Diagnostics.Debug.Fail("Reg code file name is null", ane.ToString());
                        Util.Trace.Error("Reg code file name is null", ane);
                    }
                    catch
                        (System.ArgumentOutOfRangeException aore)
                    {
                        System.Diagnostics.Debug.Fail(aore.ToString());
                        Util.Trace.Error("FileMode not exist", aore);
                    }
                    catch
                        (System.ArgumentException ae)
                    {
                        System.Diagnostics.Debug.Fail("Reg code file name is empty", ae.ToString());
                        Util.Trace.Error("Reg code file name is empty", ae);
                    }
                    catch
                        (System.IO.FileNotFoundException fnfe)
                    {
                        System.Diagnostics.Debug.Fail(
                            string.Format("File {0} does not exist", RegCodeFileName), fnfe.ToString());
                        Util.Trace.Error(
                            string.Format("File {0} does not exist", RegCodeFileName), fnfe);
                    }
                    catch
                        (System.Security.SecurityException se)
                    {
                        System.Diagnostics.Debug.Fail("Access denied to read hash code from device", se.ToString());
                        Util.Trace.Error("Access denied to read hash code from device", se);
                    }
                    catch
                        (System.UnauthorizedAccessException uae)
                    {
                        System.Diagnostics.Debug.Fail("Access denied to read hash code from device", uae.ToString());
                        Util.Trace.Error("Access denied to read hash code from device", uae);
                    }
                    catch
                        (System.IO.DirectoryNotFoundException dnfe)
                    {
                        System.Diagnostics.Debug.Fail(
                            string.Format("Directory {0} not exist", RegCodeFileName), dnfe.ToString());
                        Util.Trace.Error(
                            string.Format("Directory {0} not exist", RegCodeFileName), dnfe);
                    }
                    catch
                        (System.IO.PathTooLongException ptle)
                    {
                        System.Diagnostics.Debug.Fail(ptle.ToString());
                        Util.Trace.Error("Ref code filename too long", ptle);
                    }
                    catch
                        (System.IO.IOException ioe)
                    {
                        System.Diagnostics.Debug.Fail("I/O Error when reading hash code from device", ioe.ToString());
                        Util.Trace.Error("I/O Error when reading hash code from device", ioe);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Content and length are never checked, so a zero-byte file counts as registered.
        /// </summary>
        public bool IsRegistered
        {
            get { return System.IO.File.Exists(RegCodeFileName); }
        }

        /// <summary>
        /// Stores code as raw bytes, replacing any earlier file, then marks it Hidden. Each caught
        /// failure is logged and rethrown as DeviceException with the original as inner exception,
        /// except NotSupportedException, which is logged and then returns normally.
        /// </summary>
        public void WriteHashCode(byte[] code)
        {
            try
            {
                // The old file is removed first because each write leaves it Hidden, and on
                // Windows FileMode.Create on an existing hidden file is refused with
                // UnauthorizedAccessException.
                if (System.IO.File.Exists(RegCodeFileName))
                {
                    System.IO.File.Delete(RegCodeFileName);
                }

                using (System.IO.FileStream fileStream =
                    new System.IO.FileStream(RegCodeFileName, System.IO.FileMode.Create,
                        System.IO.FileAccess.Write))
                {
                    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fileStream);
                    // BinaryWriter.Write(byte[]) writes the bytes with no length prefix, so
                    // HashCode reads back exactly this array; an empty array leaves a zero-byte
                    // file that still counts as registered, and a null array raises
                    // ArgumentNullException, caught below.
                    writer.Write(code);
                }

                // Runs after the using block has closed the stream; SetAttributes replaces all
                // attributes, so Hidden is the only one left set.
                System.IO.File.SetAttributes(RegCodeFileName, System.IO.FileAttributes.Hidden);
            } // try
            catch (System.ArgumentNullException ane)
            {
                // Derived exception types must be caught before their bases, ArgumentNullException
                // and ArgumentOutOfRangeException before ArgumentException and the IOException
                // subclasses before IOException, or the compiler rejects the later handler as
                // unreachable.
                System.Diagnostics.Debug.Fail("Reg code file name is null", ane.ToString());
                Util.Trace.Error("Reg code file name is null", ane);
                throw new DeviceException("Reg code file name is null", ane);
            }
            catch (System.ArgumentOutOfRangeException aore)
            {
                System.Diagnostics.Debug.Fail(aore.ToString());
                Util.Trace.Error("FileMode not exist", aore);
                throw new DeviceException("FileMode not exist", aore);
            }
            catch (System.ArgumentException ae)
            {
                System.Diagnostics.Debug.Fail("Reg code file name is empty", ae.ToString());
                Util.Trace.Error("Reg code file name is empty", ae);
                throw new DeviceException("Reg code file name is empty", ae);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                System.Diagnostics.Debug.Fail(
                    string.Format("File {0} does not exist", RegCodeFileName), fnfe.ToString());
                Util.Trace.Error(
                    string.Format("File {0} does not exist", RegCodeFileName), fnfe);
                throw new DeviceException("File {0} does not exist", fnfe);
            }
            catch (System.Security.SecurityException se)
            {
                System.Diagnostics.Debug.Fail("Access denied to write hash code to device", se.ToString());
                Util.Trace.Error("Access denied to write hash code to device", se);
                throw new DeviceException("Access denied to write hash code to device", se);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                System.Diagnostics.Debug.Fail("Access denied to write hash code to device", uae.ToString());
                Util.Trace.Error("Access denied to write hash code to device", uae);
                throw new DeviceException("Access denied to write hash code to device", uae);
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                System.Diagnostics.Debug.Fail(
                    string.Format("Directory {0} not exist", RegCodeFileName), dnfe.ToString());
                Util.Trace.Error(
                    string.Format("Directory {0} not exist", RegCodeFileName), dnfe);
                throw new DeviceException("Directory {0} not exist", dnfe);
            }
            catch (System.IO.PathTooLongException ptle)
            {
                System.Diagnostics.Debug.Fail(ptle.ToString());
                Util.Trace.Error("Ref code filename too long", ptle);
                throw new DeviceException("Ref code filename too long", ptle);
            }
            catch (System.IO.IOException ioe)
            {
                System.Diagnostics.Debug.Fail("I/O Error when writing hash code to device", ioe.ToString());
                Util.Trace.Error("I/O Error when writing hash code to device", ioe);
                throw new DeviceException("I/O Error when writing hash code to device", ioe);
            }
            catch (System.NotSupportedException nse)
            {
                System.Diagnostics.Debug.Fail("An invoked method is not supported", nse.ToString());
                Util.Trace.Error("An invoked method is not supported", nse);
            }
        }

        /// <summary>
        /// True while the flag file exists on the drive; SetBestFriend creates it and
        /// ResetBestFriend removes it.
        /// </summary>
        public bool IsNewBestFriendExist
        {
            get { return System.IO.File.Exists(FriendFileName); }
        }

        /// <summary>
        /// Does nothing when the flag already exists, not even resetting its attributes, so
        /// repeated calls are harmless.
        /// </summary>
        public void SetBestFriend()
        {
            try
            {
                if (!IsNewBestFriendExist)
                {
                    // File.Create returns an open FileStream; disposing it at once releases the
                    // handle before SetAttributes touches the same path, leaving an empty file.
                    System.IO.File.Create(FriendFileName).Dispose();
                    System.IO.File.SetAttributes(FriendFileName, System.IO.FileAttributes.Hidden);
                }
            }
            catch
                (System.UnauthorizedAccessException uae)
            {
                // Each caught failure is logged and rethrown as DeviceException with the original
                // as inner exception, so these callers need catch only DeviceException for them.
                Util.Trace.Error("Acess denied when setting best friend flag to device", uae);
                throw new DeviceException("Acess denied when setting best friend flag to device", uae);
            }
            catch
                (System.ArgumentNullException ane)
            {
                Util.Trace.Error("File Path for best friend flag is null", ane);
                throw new DeviceException("File Path for best friend flag is null", ane);
            }
            catch
                (System.ArgumentException ae)
            {
                Util.Trace.Error("File Path for best friend flag is null", ae);
                throw new DeviceException("File Path for best friend flag is null", ae);
            }
            catch
                (System.IO.PathTooLongException ptle)
            {
                Util.Trace.Error("Best friend flag filename too long", ptle);
                throw new DeviceException("Best friend flag filename too long", ptle);
            }
            catch
                (System.IO.DirectoryNotFoundException dnfe)
            {
                Util.Trace.Error("Directory not exist for best friend flag file", dnfe);
                throw new DeviceException("Directory not exist for best friend flag file", dnfe);
            }
            catch
                (System.IO.IOException ioe)
            {
                Util.Trace.Error("I/O Exception when setting best friend flag to device", ioe);
                throw new DeviceException("I/O Exception when setting best friend flag to device", ioe);
            }
            catch
                (System.NotSupportedException nse)
            {
                Util.Trace.Error("Invalid path format for best friend flag file.", nse);
                throw new DeviceException("Invalid path format for best friend flag file", nse);
            }
        }

        /// <summary>
        /// A missing flag is a no-op; File.Delete does not throw for an absent file, so the
        /// existence check only skips a needless call.
        /// </summary>
        public void ResetBestFriend()
        {
            try
            {
                if (IsNewBestFriendExist)
                {
                    System.IO.File.Delete(FriendFileName);
                }
            }
            catch
                (System.UnauthorizedAccessException uae)
            {
                Util.Trace.Error("Acess denied when resetting best friend flag to device", uae);
                throw new DeviceException("Acess denied when resetting best friend flag to device", uae);
            }
            catch
                (System.ArgumentNullException ane)
            {
                Util.Trace.Error("File Path for best friend flag is null", ane);
                throw new DeviceException("File Path for best friend flag is null", ane);
            }
            catch
                (System.ArgumentException ae)
            {
                Util.Trace.Error("File Path for best friend flag is null", ae);
                throw new DeviceException("File Path for best friend flag is null", ae);
            }
            catch
                (System.IO.PathTooLongException ptle)
            {
                Util.Trace.Error("Best friend flag filename too long", ptle);
                throw new DeviceException("Best friend flag filename too long", ptle);
            }
            catch
                (System.IO.DirectoryNotFoundException dnfe)
            {
                Util.Trace.Error("Directory not exist for best friend flag file", dnfe);
                throw new DeviceException("Directory not exist for best friend flag file", dnfe);
            }
            catch
                (System.IO.IOException ioe)
            {
                Util.Trace.Error("I/O Exception when resetting best friend flag to device", ioe);
                throw new DeviceException("I/O Exception when resetting best friend flag to device", ioe);
            }
            catch
                (System.NotSupportedException nse)
            {
                Util.Trace.Error("Invalid path format for best friend flag file.", nse);
                throw new DeviceException("Invalid path format for best friend flag file", nse);
            }
        }

        /// <summary>
        /// Returns the device whose drive holds both files, which is the first volume when built
        /// from an array.
        /// </summary>
        public IDevice GetDevice()
        {
            return m_device;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Recomputed on every access from m_device.LogicalDrive; for a drive of E:\ the path is
        /// E:\regcode.dat.
        /// </summary>
        private string RegCodeFileName
        {
            get { return System.IO.Path.Combine(m_device.LogicalDrive, REG_CODE_FILE_NAME); }
        }

        /// <summary>
        /// Shares the root of RegCodeFileName, so both files sit side by side at the drive root.
        /// </summary>
        private string FriendFileName
        {
            get { return System.IO.Path.Combine(m_device.LogicalDrive, FRIEND_FILE_NAME); }
        }

        #endregion
    }
}
