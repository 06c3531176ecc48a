using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office.Interop.Outlook;

namespace Taldalio.Office.Outlook
{
    /// <summary>
    /// The phone numbers of an Outlook contact, in a fixed order of its phone number fields, and the
    /// one selected for a call.
    /// </summary>
    public class ContactInfo
    {
        /// <summary>One phone number: Id is the Outlook property it comes from.</summary>
        public class PhoneNumber
        {
            private readonly string _label;

            public PhoneNumber(string id, string label, string number)
            {
                Id = id;
                _label = label;
                Number = number;
            }

            public string Id { get; private set; }
            public string Number { get; private set; }

            /// <summary>The field's name and the number, such as "Mobile: 555 1002".</summary>
            public override string ToString()
            {
                return _label + ": " + Number;
            }
        }

        private static readonly KeyValuePair<string, Func<ContactItem, string>>[] Fields =
        {
            Field("Business", c => c.BusinessTelephoneNumber),
            Field("Home", c => c.HomeTelephoneNumber),
            Field("Mobile", c => c.MobileTelephoneNumber),
            Field("Other", c => c.OtherTelephoneNumber),
            Field("Assistant", c => c.AssistantTelephoneNumber),
            Field("Company Main", c => c.CompanyMainTelephoneNumber),
            Field("Primary", c => c.PrimaryTelephoneNumber)
        };

        private static KeyValuePair<string, Func<ContactItem, string>> Field(string label, Func<ContactItem, string> read)
        {
            return new KeyValuePair<string, Func<ContactItem, string>>(label, read);
        }

        private static string PropertyOf(string label)
        {
            return label.Replace(" ", "") + "TelephoneNumber";
        }

        public ContactInfo(ContactItem item)
        {
            PhoneNumbers = new List<PhoneNumber>();
            foreach (KeyValuePair<string, Func<ContactItem, string>> field in Fields)
            {
                string number = field.Value(item);
                if (!string.IsNullOrEmpty(number))
                    PhoneNumbers.Add(new PhoneNumber(PropertyOf(field.Key), field.Key, number));
            }
        }

        public List<PhoneNumber> PhoneNumbers { get; private set; }

        public int SelectedIndex { get; set; }

        /// <summary>The selected number as it is dialled: its digits, after a leading '+' if it has one.</summary>
        public string SkypeFormatNumber
        {
            get
            {
                string number = PhoneNumbers[SelectedIndex].Number.Trim();
                var dialable = new StringBuilder(number.StartsWith("+") ? "+" : "");
                foreach (char c in number)
                    if (char.IsDigit(c))
                        dialable.Append(c);
                return dialable.ToString();
            }
        }

        /// <summary>Whether the property is one of the phone number fields read here.</summary>
        public static bool IsPropertySupported(string name)
        {
            foreach (KeyValuePair<string, Func<ContactItem, string>> field in Fields)
                if (PropertyOf(field.Key) == name)
                    return true;
            return false;
        }
    }
}
