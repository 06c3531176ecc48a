/*
 * A Windows Forms control that implements Outlook's PropertyPage interface, so it can be placed in
 * Outlook's property pages through AddPage. Derived pages override OnLoadSettings and
 * OnSaveSettings. The first OnLoad runs the loader once and clears Dirty, and Apply runs the
 * saver. Setting Dirty outside loading informs the hosting site, which is found by reflection over
 * the control's OLE client site. AddValidator attaches TextChanged checks that record messages in
 * one shared ErrorProvider, and CheckError and GetError read those messages back.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace Taldalio.Office.Outlook
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class OutlookPropertyPage : UserControl, PropertyPage
    {
        private IContainer components;
        public OutlookPropertyPagePanel _pagePanel;
        private ErrorProvider _errorProvider;
        private string _title;
        private string _helpfile;
        private int _helpfilecontext;
        private bool _dirty;
        private PropertyPageSite _site;
        private bool _loaded;
        private bool _loading;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _pagePanel = new OutlookPropertyPagePanel();
            _errorProvider = new ErrorProvider(components);
            ((ISupportInitialize)_errorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // _pagePanel
            // 
            _pagePanel.Dock = DockStyle.Fill;
            _pagePanel.Location = new System.Drawing.Point(0, 0);
            _pagePanel.Name = "_pagePanel";
            _pagePanel.Size = new System.Drawing.Size(380, 566);
            _pagePanel.TabIndex = 0;
            // 
            // _errorProvider
            // 
            _errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            _errorProvider.ContainerControl = this;
            // 
            // OutlookPropertyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(_pagePanel);
            this.Name = "OutlookPropertyPage";
            this.Size = new System.Drawing.Size(380, 566);
            ((ISupportInitialize)_errorProvider).EndInit();
            this.ResumeLayout(false);
        }

        public OutlookPropertyPage()
            : this(string.Empty, string.Empty, 0)
        { }

        public OutlookPropertyPage(string title, string helpfile, int helpfilecontext)
        {
            InitializeComponent();
            _title = title;
            _helpfile = helpfile;
            _helpfilecontext = helpfilecontext;
        }

        public delegate bool ValidatorDelegate(Control ctrl, string value);

        public void AddValidator(Control ctrl, ValidatorDelegate validateDelegate, string validateMessage)
        {
            // The icon sits 5 pixels from the control. The check reruns on every text change: a
            // false result sets the message, and a true result clears it with an empty string.
            _errorProvider.SetIconPadding(ctrl, 5);
            ctrl.TextChanged += delegate(object sender, System.EventArgs e)
            {
                if ((sender is Control))
                {
                    var c = sender as Control;
                    if (!validateDelegate(c, c.Text))
                    {
                        _errorProvider.SetError(c, validateMessage);
                    }
                    else
                    {
                        _errorProvider.SetError(c, "");
                    }
                }
            };
        }

        public bool Dirty
        {
            get { return _dirty; }
            set
            {
                _dirty = value;
                // While OnLoadSettings runs, the flag is only stored and the site is not told;
                // OnLoad then resets the flag to false.
                if (!_loading)
                {
                    NotifyStatusChange();
                }
            }
        }

        public bool CheckError(Control ctrl)
        {
            // A control counts as in error only while the provider holds a non-empty message for
            // it.
            return !string.IsNullOrEmpty(_errorProvider.GetError(ctrl));
        }

        public string GetError(Control ctrl)
        {
            return _errorProvider.GetError(ctrl);
        }

        public void Apply()
        {
            OnSaveSettings();
            // Apply clears the flag itself too, so the page ends clean even when an override of
            // OnSaveSettings skips the base call.
            _dirty = false;
        }

        public void GetPageInfo(ref string helpfile, ref int helpcontext)
        {
            helpfile = _helpfile;
            helpcontext = _helpfilecontext;
        }

        protected virtual void OnLoadSettings()
        { }

        protected virtual void OnSaveSettings()
        {
            _dirty = false;
        }

        protected void NotifyStatusChange()
        {
            // No notice is sent when the site lookup yields null.
            if (PropertyPageSite != null)
            {
                PropertyPageSite.OnStatusChange();
            }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // _loaded limits the settings load to the first OnLoad, even if the control is loaded
            // again.
            if (!_loaded)
            {
                _loading = true;
                OnLoadSettings();
                _loading = false;
                _dirty = false;
                _loaded = true;
            }
        }

        protected PropertyPageSite PropertyPageSite
        {
            get
            {
                // The lookup is retried on each access while the site is still null. Any
                // reflection or cast failure is swallowed and leaves the site null.
                if (_site == null)
                {
                    try
                    {
                        // UnsafeNativeMethods is not public, so it is reached through reflection
                        Assembly wfasm = Assembly.GetAssembly(typeof(UserControl));
                        System.Type unsafeNativeMethodsType = wfasm.GetType("System.Windows.Forms.UnsafeNativeMethods");
                        System.Type iOleObjectType = unsafeNativeMethodsType.GetNestedType("IOleObject");
                        MethodInfo clientSiteMI = iOleObjectType.GetMethod("GetClientSite");

                        // Calls the OLE client-site getter on this control and casts the result to
                        // Outlook's PropertyPageSite.
                        _site = (PropertyPageSite)clientSiteMI.Invoke(this, null);
                    }
                    catch (System.Exception)
                    { }
                }
                return _site;
            }
        }

        public static void AddPage(PropertyPages pages, OutlookPropertyPage page)
        {
            // The page is added with an empty title string.
            pages.Add(page, string.Empty);
        }
    }
}
