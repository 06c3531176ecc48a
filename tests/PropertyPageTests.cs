/*
 * Tests drive a property page base class through a nested subclass that counts how often its load
 * and save hooks run, plus a small pages collection that records what the host receives.
 * Validation, the load-once rule, Apply and the help and page hand-off are each checked on a fresh
 * page.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Taldalio.Office.Outlook;
using Xunit;

namespace Backend.Tests
{
    public class PropertyPageTests
    {
        /// <summary>
        /// Page puts one text box on the base panel and registers a validator that passes only
        /// non-empty text. The help file and context given to the base constructor are read back in
        /// the last test.
        /// </summary>
        private class Page : OutlookPropertyPage
        {
            public readonly TextBox Field = new TextBox();
            /// <summary>
            /// Loads and Saves count hook runs, so a repeated load can be told apart from a single
            /// one.
            /// </summary>
            public int Loads, Saves;

            public Page() : base("Phone", "phone.chm", 42)
            {
                _pagePanel.Controls.Add(Field);
                AddValidator(Field, (ctrl, value) => value.Length > 0, "Enter a value");
            }

            protected override void OnLoadSettings()
            {
                Loads++;
                Field.Text = "9";
                // The hook marks the page dirty, yet the load test expects Dirty to be false
                // afterwards, so the base class must clear it after loading.
                Dirty = true;
            }

            protected override void OnSaveSettings()
            {
                Saves++;
                base.OnSaveSettings();
            }

            public void LoadAgain()
            {
                // This runs the load path a second time; the test expects the hook count to stay
                // at 1.
                OnLoad(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Pages keeps only the last page and title passed to Add, so the test can compare them.
        /// </summary>
        private class Pages : PropertyPages
        {
            public object Page;
            public string Title;

            public void Add(object page, string title)
            {
                Page = page;
                Title = title;
            }
        }

        [Fact]
        public void ValidatorSetsTheErrorOnFailingTextAndClearsItOnPassingText()
        {
            var page = new Page();
            // The field gets text and is then emptied, so the last value the validator sees is
            // empty.
            page.Field.Text = "1";
            page.Field.Text = "";
            Assert.True(page.CheckError(page.Field));
            Assert.Equal("Enter a value", page.GetError(page.Field));
            // The validator checks length, not value, so "0" passes and the error is expected to
            // clear.
            page.Field.Text = "0";
            Assert.False(page.CheckError(page.Field));
        }

        [Fact]
        public void SettingsLoadOnceAndLeaveThePageClean()
        {
            var page = new Page();
            // Creating the control is what triggers the first load here.
            page.CreateControl();
            Assert.Equal(1, page.Loads);
            page.LoadAgain();
            Assert.Equal(1, page.Loads);
            Assert.Equal("9", page.Field.Text);
            Assert.False(page.Dirty);
        }

        [Fact]
        public void ApplySavesAndClearsDirty()
        {
            var page = new Page();
            page.Dirty = true;
            page.Apply();
            Assert.Equal(1, page.Saves);
            Assert.False(page.Dirty);
        }

        [Fact]
        public void PageInfoAndAddPageHandThePageToTheHost()
        {
            var page = new Page();
            string helpfile = null;
            int context = 0;
            page.GetPageInfo(ref helpfile, ref context);
            Assert.Equal("phone.chm", helpfile);
            Assert.Equal(42, context);

            var pages = new Pages();
            OutlookPropertyPage.AddPage(pages, page);
            Assert.Same(page, pages.Page);
            // The title handed to the host is expected to be empty, not the page caption.
            Assert.Equal("", pages.Title);
        }
    }
}
