using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
namespace Controller
{
    /// <summary>
    /// Values are saved in contact files, so renumbering would change the meaning of cached
    /// contacts.
    /// </summary>
    public enum PhoneType
    {
        Other = 0,
        CompanyMain = 1,
        Business = 2,
        Assistant = 3,
        Mobile = 4,
        Office = 5,
        Home = 6,
        Callback = 7,
        ISDN = 8,
        Primary = 9,
        TTY = 10
    }

    /// <summary> A dictionary is used so extedning code can have any number of phone numbers by type </summary>
    [Serializable]
    [KnownType(typeof(PhoneType))]
    [KnownType(typeof(System.Collections.Generic.Dictionary<string, PhoneType>))]
    [KnownType(typeof(System.Collections.Generic.Dictionary<string, string>))]

    [XmlRootAttribute(Namespace = "", ElementName = "OutlookContact", IsNullable = true)]
    [DataContractAttribute]
    public class OutlookContact
    {
       
        
        #region Phone Numbers and Email Addresses
        
        private Dictionary<string,string> m_EmailDict = new Dictionary<string,string>();
        
        [DataMemberAttribute]
        public Dictionary<string,string> EmailDict
        {
            get
            {
                if (m_EmailDict == null)
                {
                    m_EmailDict = new Dictionary<string,string>();
                }
                return m_EmailDict;
            }
            set
            {
                // The old dictionary is cleared before being replaced, unless it is the one given.
                // Any other holder of that instance sees it emptied.
                if (EmailDict != null && EmailDict != value)
                {
                    EmailDict.Clear();
                }
                // Copies the value. Passing null throws ArgumentNullException from the Dictionary
                // constructor.
                m_EmailDict = new Dictionary<string, string>(value);
            }
        }
        
        private Dictionary<string,PhoneType> m_PhoneDict = new Dictionary<string,PhoneType>();
        
        [DataMemberAttribute]
        public Dictionary<string, PhoneType> PhoneDict
        {
            get
            {
                if (m_PhoneDict == null)
                {
                    m_PhoneDict = new Dictionary<string, PhoneType>();
                }
                return m_PhoneDict;
            }
            set
            {
                if (m_PhoneDict != null && m_PhoneDict != value)
                {
                    m_PhoneDict.Clear();
                }
                // Copies the value rather than keeping the caller's dictionary. Null throws, as it
                // does for EmailDict.
                m_PhoneDict = new Dictionary<string, PhoneType>(value);
            }
        }

        #endregion
        /// This is the full name (First & Last) of the contact as it appears in the address book.
        string m_FullName = "";
        [DataMemberAttribute]
        public string FullName
        {
            get { return m_FullName; }
            set { m_FullName = value; }
        }
        /// This is the company name of the contact.
        string m_CompanyName = "";
        [DataMemberAttribute]
        public string CompanyName
        {
            get { return m_CompanyName; }
            set { m_CompanyName = value; }
        }

        /// This is the job title of the contact.
        string m_JobTitle = "";
        [DataMemberAttribute]
        public string JobTitle
        {
            get { return m_JobTitle; }
            set { m_JobTitle = value; }
        }

        /// This is a 'category' of the address book entry. It is our unique internal key since it's not user editable.
        string m_Key = "";
        [DataMemberAttribute]
        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }

        bool m_Deletion = false;
        [DataMemberAttribute]
        public bool Deletion
        {
            get { return m_Deletion; }
            set { m_Deletion = value; }
        }


        /// This is MAPI EntryID of the contact.
        string m_EntryID = "";
        [DataMemberAttribute]
        public string EntryID
        {
            get { return m_EntryID; }
            set { m_EntryID = value; }
        }
    }
}
