using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Calvirel.VelsaVex.Tests
{
    /// <summary>
    /// The tests' folder (test.runsettings points the registry and the user's folders at it).
    /// </summary>
    static class TestEnvironment
    {
        public const string KeyPath = @"Software\Calvirel\VelsaVex";
        public static readonly string Root = "/tmp/velsavex-tests";

        public const string ToyName = @"USBSTOR#Disk&Ven_Calvirel&Prod_VelsaVex#TOY1&0";
        public static readonly string Toys = Path.Combine(Root, "toys");

        static TestEnvironment()
        {
            Directory.CreateDirectory(Root);
            // The first web service proxy hands Mono's configuration to System.Web, which in this
            // test host no longer sees the tests' appSettings; the client's own system is put back.
            FieldInfo system = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object clientSystem = system.GetValue(null);
            new Model.RegistrationServiceService().Dispose();
            system.SetValue(null, clientSystem);
            Environment.SetEnvironmentVariable("VELSAVEX_TOY_DIR", Toys);
        }

        private static bool s_entered;

        /// <summary>
        /// The client finds its movie beside the entry assembly, which the test host does not
        /// have: an empty program is run in this domain to be it.
        /// </summary>
        public static void EnterAsProgram()
        {
            if (s_entered)
            {
                return;
            }
            AssemblyBuilder program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TestEntry"), AssemblyBuilderAccess.Save, Root);
            TypeBuilder type = program.DefineDynamicModule("TestEntry.exe", "TestEntry.exe").DefineType("TestEntry", TypeAttributes.Public);
            MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            program.SetEntryPoint(main);
            program.Save("TestEntry.exe");
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Root, "TestEntry.exe"));
            s_entered = true;
        }

        /// <summary>Unplugs every drive; with toy, plugs the toy in and returns its folder.</summary>
        public static string PlugIn(bool toy)
        {
            if (Directory.Exists(Toys) && Directory.GetDirectories(Toys).Length > 0)
            {
                Directory.Delete(Toys, true);
                // Long enough for the stand-in to see the drives go.
                System.Threading.Thread.Sleep(500);
            }
            Directory.CreateDirectory(Toys);
            return toy ? Directory.CreateDirectory(Path.Combine(Toys, ToyName)).FullName : null;
        }

        /// <summary>A program that leaves the file marker behind when it runs.</summary>
        public static string Program(string name, string marker)
        {
            string path = Path.Combine(Root, name);
            File.WriteAllText(path, "#!/bin/sh\ntouch '" + marker + "'\n");
            Process.Start("chmod", "+x '" + path + "'").WaitForExit();
            File.Delete(marker);
            return path;
        }

        /// <summary>A stand-in server of stubs/, stopped when disposed.</summary>
        public sealed class StubServer : IDisposable
        {
            private readonly Process m_process;

            public StubServer(Process process)
            {
                m_process = process;
            }

            public void Dispose()
            {
                if (!m_process.HasExited)
                {
                    m_process.Kill();
                }
                m_process.Dispose();
            }
        }

        /// <summary>The path of a file under stubs/.</summary>
        public static string Stub(string path)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return Path.Combine(folder, "stubs", path);
        }

        /// <summary>Starts a stand-in server of stubs/ (python3) and waits until it listens.</summary>
        public static StubServer StartServer(string script, int port, string arguments = "")
        {
            Process server = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" {1} {2}", Stub(script), port, arguments)) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new System.Net.Sockets.TcpClient("127.0.0.1", port).Close();
                    if (!server.HasExited)
                    {
                        return new StubServer(server);
                    }
                    break;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            if (!server.HasExited)
            {
                server.Kill();
            }
            throw new InvalidOperationException(script + " did not start on port " + port);
        }

        /// <summary>
        /// Answers OK to every message box, on whichever thread it opens, until disposed; Texts
        /// lists what the boxes said.
        /// </summary>
        public sealed class MessageBoxes : IDisposable
        {
            public readonly List<string> Texts = new List<string>();
            private readonly HashSet<Form> m_answered = new HashSet<Form>();
            private readonly System.Threading.Timer m_timer;

            public MessageBoxes()
            {
                Type box = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
                FieldInfo text = box.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                m_timer = new System.Threading.Timer(delegate
                {
                    Form[] open;
                    try
                    {
                        open = Application.OpenForms.Cast<Form>().Where(f => f.GetType() == box && f.IsHandleCreated).ToArray();
                    }
                    catch (InvalidOperationException)
                    {
                        return;
                    }
                    foreach (Form form in open.Where(m_answered.Add))
                    {
                        lock (Texts) { Texts.Add((string)text.GetValue(form)); }
                        form.BeginInvoke(new MethodInvoker(delegate { form.DialogResult = DialogResult.OK; }));
                    }
                }, null, 200, 200);
            }

            public void Dispose()
            {
                m_timer.Dispose();
            }
        }

        /// <summary>Empties the program's registry key.</summary>
        public static RegistryKey ResetKey()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            return Registry.CurrentUser.CreateSubKey(KeyPath);
        }
    }
}
