// Example of the Options property page library: a window that plays Outlook's Options dialog adds
// a page derived from OutlookPropertyPage and applies it. The page's one setting is kept in the
// file named on the command line (default: phone-prefix.txt in the temp folder).
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Taldalio.Office.Outlook;

namespace PropertyPageExample
{
    /// <summary>A page with one field: the prefix dialled before outside numbers.</summary>
    class PrefixPage : OutlookPropertyPage
    {
        private readonly string _file;
        private readonly TextBox _prefix = new TextBox { Location = new Point(120, 20), Width = 120 };

        public PrefixPage(string file) : base("Phone", "phone.chm", 7)
        {
            _file = file;
            _pagePanel.Controls.Add(new Label { Text = "Outside line prefix:", Location = new Point(10, 23), AutoSize = true });
            _pagePanel.Controls.Add(_prefix);
            AddValidator(_prefix, (ctrl, value) => value.Trim().Length > 0, "Enter the prefix");
            _prefix.TextChanged += (sender, e) => Dirty = true;
        }

        public bool Valid { get { return !CheckError(_prefix); } }

        protected override void OnLoadSettings()
        {
            _prefix.Text = File.Exists(_file) ? File.ReadAllText(_file) : "9";
        }

        protected override void OnSaveSettings()
        {
            File.WriteAllText(_file, _prefix.Text);
            base.OnSaveSettings();
        }
    }

    /// <summary>Plays Outlook's Options dialog: the pages it is given go into its window.</summary>
    class OptionsDialog : Form, PropertyPages
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };

        public OptionsDialog(string file)
        {
            Text = "Options";
            Size = new Size(420, 300);
            var apply = new Button { Text = "Apply", Dock = DockStyle.Bottom };
            Controls.Add(_tabs);
            Controls.Add(apply);
            var page = new PrefixPage(file);
            OutlookPropertyPage.AddPage(this, page);
            apply.Click += (sender, e) =>
            {
                if (!page.Valid)
                    return;
                page.Apply();
                Text = "Options - saved to " + file;
            };
        }

        public void Add(object Page, string Title)
        {
            var tab = new TabPage(Title == "" ? "Phone" : Title);
            var control = (Control)Page;
            control.Dock = DockStyle.Fill;
            tab.Controls.Add(control);
            _tabs.TabPages.Add(tab);
        }
    }

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.Run(new OptionsDialog(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "phone-prefix.txt")));
        }
    }
}
