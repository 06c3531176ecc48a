// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), part of the host program
// that is not here: only the members this project calls.
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(CommandBar CommandBar, Selection Selection);

    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

    /// <summary>The Outlook application that hosts the add-in.</summary>
    public class Application
    {
        public NameSpace Session { get; } = new NameSpace();

        public event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;

        /// <summary>The host's part: a right click on the selection shows its context menu.</summary>
        public CommandBar ShowItemContextMenu(Selection selection)
        {
            var commandBar = new CommandBar();
            ApplicationEvents_11_ItemContextMenuDisplayEventHandler handler = ItemContextMenuDisplay;
            if (handler != null)
                handler(commandBar, selection);
            return commandBar;
        }
    }

    /// <summary>The folders that Outlook keeps for each store.</summary>
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }

    /// <summary>The session's store; the contacts folder is the only default folder here.</summary>
    public class NameSpace
    {
        private readonly MAPIFolder _contacts = new MAPIFolder();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return _contacts;
        }
    }

    /// <summary>A folder of the store, with its items.</summary>
    public class MAPIFolder
    {
        public Items Items { get; } = new Items();
    }

    /// <summary>The items of a folder.</summary>
    public class Items : List<object>
    {
    }

    /// <summary>The window that shows an item.</summary>
    public class Inspector
    {
        public Inspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; private set; }
    }

    /// <summary>The items selected in an explorer; its index starts at 1.</summary>
    public class Selection
    {
        private readonly List<object> _items;

        public Selection(params object[] items)
        {
            _items = new List<object>(items);
        }

        public int Count { get { return _items.Count; } }

        public object this[object Index] { get { return _items[(int)Index - 1]; } }
    }

    /// <summary>A contact; setting a property that changes it raises PropertyChange with its name.</summary>
    public class ContactItem
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

        private string Get(string name)
        {
            string value;
            return _properties.TryGetValue(name, out value) ? value : "";
        }

        private void Set(string name, string value)
        {
            if (Get(name) == (value ?? ""))
                return;
            _properties[name] = value ?? "";
            ItemEvents_10_PropertyChangeEventHandler handler = PropertyChange;
            if (handler != null)
                handler(name);
        }

        /// <summary>The store's id of the contact, its own for each.</summary>
        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        public string FullName { get { return Get("FullName"); } set { Set("FullName", value); } }
        public string BusinessTelephoneNumber { get { return Get("BusinessTelephoneNumber"); } set { Set("BusinessTelephoneNumber", value); } }
        public string HomeTelephoneNumber { get { return Get("HomeTelephoneNumber"); } set { Set("HomeTelephoneNumber", value); } }
        public string MobileTelephoneNumber { get { return Get("MobileTelephoneNumber"); } set { Set("MobileTelephoneNumber", value); } }
        public string OtherTelephoneNumber { get { return Get("OtherTelephoneNumber"); } set { Set("OtherTelephoneNumber", value); } }
        public string AssistantTelephoneNumber { get { return Get("AssistantTelephoneNumber"); } set { Set("AssistantTelephoneNumber", value); } }
        public string CompanyMainTelephoneNumber { get { return Get("CompanyMainTelephoneNumber"); } set { Set("CompanyMainTelephoneNumber", value); } }
        public string PrimaryTelephoneNumber { get { return Get("PrimaryTelephoneNumber"); } set { Set("PrimaryTelephoneNumber", value); } }
    }

    /// <summary>A page of Outlook's Options dialog.</summary>
    public interface PropertyPage
    {
        void Apply();
        bool Dirty { get; }
        void GetPageInfo(ref string HelpFile, ref int HelpContext);
    }

    /// <summary>The Options dialog's side of a page: told when the page's status changes.</summary>
    public interface PropertyPageSite
    {
        void OnStatusChange();
    }

    /// <summary>The pages of the Options dialog, handed to an add-in to add its own.</summary>
    public interface PropertyPages
    {
        void Add(object Page, string Title);
    }
}
