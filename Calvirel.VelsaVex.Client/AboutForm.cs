using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calvirel.VelsaVex.Client
{
    /// <summary>
    /// Options -> About: the product's name and version.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Label label = new Label();
            label.Text = string.Format("{0}\nVersion {1}", Application.ProductName, typeof(AboutForm).Assembly.GetName().Version.ToString(3));
            label.Location = new Point(12, 12);
            label.Size = new Size(260, 40);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(197, 60);

            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            ClientSize = new Size(284, 95);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The title always starts with "About ", which ClientTests relies on to recognise this
            // window.
            Text = "About " + Application.ProductName;
        }
    }
}
