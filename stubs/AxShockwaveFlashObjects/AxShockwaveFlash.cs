// Stand-in for the Flash ActiveX player control (AxShockwaveFlashObjects). The player is a
// renderer that cannot be had here; this plain control lets a person drive the program as the
// movie would: a typed "Name=value" line stores the answer to the getter Name, any other typed
// line is sent to the program as the movie's action, and every call the program makes into the
// movie is listed and written to standard output.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace AxShockwaveFlashObjects
{
    public delegate void _IShockwaveFlashEvents_FlashCallEventHandler(object sender, _IShockwaveFlashEvents_FlashCallEvent e);

    public class _IShockwaveFlashEvents_FlashCallEvent
    {
        public string request;

        public _IShockwaveFlashEvents_FlashCallEvent(string request)
        {
            this.request = request;
        }
    }

    public class AxShockwaveFlash : Control, ISupportInitialize
    {
        private readonly TextBox m_input = new TextBox();
        private readonly ListBox m_list = new ListBox();
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
        private readonly List<string> m_calls = new List<string>();

        public event _IShockwaveFlashEvents_FlashCallEventHandler FlashCall;

        public AxHost.State OcxState { get; set; }

        public AxShockwaveFlash()
        {
            m_input.Dock = DockStyle.Top;
            m_list.Dock = DockStyle.Fill;
            m_list.IntegralHeight = false;
            m_input.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    string line = m_input.Text;
                    m_input.Clear();
                    Type(line);
                }
            };
            Controls.Add(m_list);
            Controls.Add(m_input);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>The calls the program made into the movie, as listed.</summary>
        public string[] Calls
        {
            get { lock (m_calls) { return m_calls.ToArray(); } }
        }

        public void LoadMovie(int layer, string url)
        {
            Note(string.Format("LoadMovie({0}, {1})", layer, url));
        }

        /// <summary>Handles one typed line: a getter's answer, or an action of the movie.</summary>
        public void Type(string line)
        {
            int eq = line.IndexOf('=');
            if (eq > 0)
            {
                lock (m_values) { m_values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1); }
                return;
            }
            string request = "<invoke name=\"FlashCall\" returntype=\"xml\"><arguments><array>"
                + "<property id=\"0\"><null/></property><property id=\"1\"><null/></property>"
                + "<property id=\"2\"><array><property id=\"0\"><string>" + SecurityElement.Escape(line.Trim())
                + "</string></property></array></property></array></arguments></invoke>";
            if (FlashCall != null)
            {
                FlashCall(this, new _IShockwaveFlashEvents_FlashCallEvent(request));
            }
        }

        public string CallFunction(string request)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                return (string)Invoke(new Func<string, string>(CallFunction), request);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);
            XmlElement invoke = doc.DocumentElement;
            string name = invoke.GetAttribute("name");
            string returnType = invoke.GetAttribute("returntype");
            List<string> args = new List<string>();
            foreach (XmlNode arg in invoke.SelectNodes("arguments/*"))
            {
                args.Add(arg.Name == "true" || arg.Name == "false" ? arg.Name : arg.InnerText);
            }
            Note(string.Format("{0}({1})", name, string.Join(", ", args.ToArray())));

            if (returnType == "void")
            {
                return "<undefined/>";
            }
            string value;
            lock (m_values)
            {
                if (!m_values.TryGetValue(name, out value))
                {
                    return "<null/>";
                }
            }
            return string.Format("<{0}>{1}</{0}>", returnType, SecurityElement.Escape(value));
        }

        private void Note(string line)
        {
            lock (m_calls) { m_calls.Add(line); }
            Console.WriteLine(line);
            m_list.Items.Add(line);
        }
    }
}
