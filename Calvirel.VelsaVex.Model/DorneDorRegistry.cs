/*
 * Keeps the program's state under one current-user registry key. Every property read opens the key
 * anew, so values written by another process are seen on the next access. Writes create the key if
 * needed. Under the Users subkey each value name is a screen name and each value's data is its
 * registration code. DorneDorUser wraps one such pair and hashes the code with SHA-1, the same
 * bytes the tests write to regcode.dat on a toy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Microsoft.Win32;
using Calvirel.VelsaVex.Util;

namespace Calvirel.VelsaVex.Model
{
    /// <summary>
    /// The program's registry key: what the installer writes (InstallPath, Version), the
    /// DoUpdate flag and, under Users, the owners registered on this machine (screen name =
    /// registration code).
    /// </summary>
    public class DorneDorRegistry
    {
        private const string KEY_PATH = @"Software\Calvirel\VelsaVex";
        private const string USERS_KEY = "Users";

        public string InstallPath
        {
            // Null when the key or value is missing, or when the value is not a string.
            get { return Read("InstallPath") as string; }
        }

        public string Version
        {
            // An empty string, never null, when the value is missing.
            get { return (Read("Version") as string) ?? string.Empty; }
        }

        public bool DoUpdate
        {
            // A missing value counts as 0 and so gives false. A stored 1, or the string "1", gives
            // true; a non-numeric string makes Convert.ToInt32 throw.
            get { return Convert.ToInt32(Read("DoUpdate") ?? 0) != 0; }
        }

        public void ResetDoUpdate()
        {
            Write(KEY_PATH, "DoUpdate", 0);
        }

        public void AddUser(string regCode, string screenName)
        {
            // SetValue replaces any earlier value, so registering the same screen name again
            // replaces its code.
            Write(KEY_PATH + @"\" + USERS_KEY, screenName, regCode);
        }

        public IBGirlsUser[] Load()
        {
            List<IBGirlsUser> users = new List<IBGirlsUser>();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH + @"\" + USERS_KEY))
            {
                if (key != null)
                {
                    foreach (string screenName in key.GetValueNames())
                    {
                        // A value that is not a string gives the user a null registration code.
                        users.Add(new DorneDorUser(key.GetValue(screenName) as string, screenName));
                    }
                }
            }
            // Empty when the Users key does not exist.
            return users.ToArray();
        }

        private static object Read(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        private static void Write(string path, string name, object value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue(name, value);
                }
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is SecurityException || e is IOException || e is ArgumentException)
            {
                Trace.Error("Failed to write " + name + " to the registry", e);
                throw new RegistryException("Failed to write " + name + " to the registry", e);
            }
        }
    }

    /// <summary>
    /// An owner registered on this machine.
    /// </summary>
    public class DorneDorUser : IBGirlsUser
    {
        private readonly string m_regCode;
        private readonly string m_screenName;

        public DorneDorUser(string regCode, string screenName)
        {
            m_regCode = regCode;
            m_screenName = screenName;
        }

        public string RegCode
        {
            get { return m_regCode; }
        }

        public string ScreenName
        {
            get { return m_screenName; }
        }

        /// <summary>
        /// The hash that is written to the owner's toy.
        /// </summary>
        public byte[] GetHashedCode()
        {
            // Each call computes a new hash from the stored code.
            return Crypto.SHA1Hash(m_regCode);
        }
    }
}
