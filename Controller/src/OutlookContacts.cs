/*
 * Holds address-book contacts in Hashtables and saves or loads the whole object as a binary file
 * with BinaryFormatter. DeserializeFromBinary installs ContactsBinder before reading, so the
 * stream can only name types from this assembly, primitives, strings, Hashtable and a few core
 * generic collections built from those. Any other type aborts the load. Save and load log every
 * exception instead of throwing, and load reports a missing folder, a missing file or a failed
 * read by returning null. Cleanup empties both tables in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Collections;
using System.Xml.Serialization;
using TracerX;

namespace Controller
{
    /// <summary> Used to store our collection of contacts. It is also serializable so can be saved to disk and read back.</summary>
    [Serializable]
    [DataContractAttribute]
    [KnownType(typeof(System.Collections.Generic.List<OutlookContact>))]
    [KnownType(typeof(OutlookContact))]
    [KnownType(typeof(System.Collections.Hashtable))]

    [XmlRootAttribute(Namespace = "", ElementName = "OutlookContacts", IsNullable = true)]
    public class OutlookContacts
    {
        /// <summary>
        /// The getter never returns null, because a null field is replaced with an empty table; 300
        /// is an initial capacity, not a limit.
        /// </summary>
        [DataMemberAttribute]
        public Hashtable OutlookContactCollection
        {
            get
            {
                if (m_OutlookContactCollection == null)
                {
                    m_OutlookContactCollection = new Hashtable(300);
                }
                return m_OutlookContactCollection;
            }
        }
        
        
        private Hashtable m_OutlookContactCollection = new Hashtable(300);


        /// <summary>
        /// Has no DataMember, so data-contract serialization skips it, but BinaryFormatter still
        /// writes the backing field because it stores every field of a Serializable class.
        /// </summary>
        public Hashtable OutlookEntryIdCollection
        {
            get
            {
                if (m_OutlookEntryIdCollection == null)
                {
                    m_OutlookEntryIdCollection = new Hashtable(300);
                }
                return m_OutlookEntryIdCollection;
            }
        }

        private Hashtable m_OutlookEntryIdCollection = new Hashtable(300);


        private static readonly Logger Log = Logger.GetLogger("OutlookContacts");

        // Serialize outlook contacts and save to disk
        public static void SerializeToBinary(string filePath, string fileName, OutlookContacts outlookContacts)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (outlookContacts == null)
                    {
                        Log.Verbose("outlookContacts is null");
                        return;
                    }
                    // Missing folders are created, and FileMode.Create overwrites any existing
                    // file of the same name.
                    if (!System.IO.Directory.Exists(filePath))
                    {
                        System.IO.Directory.CreateDirectory(filePath);
                    }
                    filePath = System.IO.Path.Combine(filePath, fileName);

                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Serialize(fileStream, outlookContacts);

                        fileStream.Flush();
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the caller gets no sign that the file was not
                    // written.
                    HandleSerializationException(ex);
                }
            }
        }

        // Read outlook contacts back from disk
        public static OutlookContacts DeserializeFromBinary(string filePath, string fileName)
        {
            using (Log.VerboseCall())
            {
                OutlookContacts result = null;
                try
                {
                    // A missing folder or file is not an error: the method returns null without
                    // logging.
                    if (!System.IO.Directory.Exists(filePath))
                        return null;

                    filePath = System.IO.Path.Combine(filePath, fileName);

                    if (!System.IO.File.Exists(filePath))
                        return null;

                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        // The binder must be set before Deserialize so that every type named in
                        // the file is checked as it is read.
                        binaryFormatter.Binder = new ContactsBinder();

                        result = (OutlookContacts)binaryFormatter.Deserialize(fileStream);

                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    HandleSerializationException(ex);
                    // Any failure is logged and reported as null, including a
                    // SerializationException from ContactsBinder or a failed cast to
                    // OutlookContacts.
                    return null;
                }
                return result;
            }
        }

        // Handle exceptions deserializing outlook contacts from disk
        private static void HandleSerializationException(Exception exc)
        {
            using (Log.VerboseCall())
            {
                string strError = null;
                strError = exc.Source + "\n";
                if (exc.InnerException != null)
                {
                    // When an inner exception is present its message is added, so the logged text
                    // carries both levels.
                    strError = exc.Message + "\n\nInner Exception:\n" + exc.InnerException.Message;
                }
                else
                {
                    strError = exc.Message;
                }
                Log.Verbose("ERROR!\n" + strError);
            }
        }

        // Only lets the contacts file bring back the types it was written with
        private sealed class ContactsBinder : SerializationBinder
        {
            /// <summary>
            /// Generic type definitions, by full name, that may appear in the file; the comparer
            /// entries cover the comparers a serialized Dictionary stores with it.
            /// </summary>
            private static readonly string[] AllowedGenerics = new string[]
            {
                "System.Collections.Generic.List`1",
                "System.Collections.Generic.Dictionary`2",
                "System.Collections.Generic.KeyValuePair`2",
                "System.Collections.Generic.GenericEqualityComparer`1",
                "System.Collections.Generic.EnumEqualityComparer`1",
                "System.Collections.Generic.ObjectEqualityComparer`1"
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the type from the names recorded in the stream without throwing; an
                // unresolvable name and a disallowed type both end the read with
                // SerializationException.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Unexpected type in contacts file: " + typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so OutlookContact[] passes and object[]
                // does not.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.Assembly == typeof(OutlookContacts).Assembly)
                    return true;
                if (type.IsPrimitive || type == typeof(string) || type == typeof(Hashtable))
                    return true;
                // A generic type passes only if its definition is listed, it comes from the core
                // library and every type argument passes too; Dictionary<string, string> passes,
                // while List<object> fails on its argument.
                if (type.IsGenericType && type.Assembly == typeof(object).Assembly
                    && AllowedGenerics.Contains(type.GetGenericTypeDefinition().FullName))
                    return type.GetGenericArguments().All(IsAllowed);
                return false;
            }
        }

        #region Cleanup methods
        /// <summary>
        /// Clears both tables in place rather than replacing them, so the instance stays usable and
        /// anyone holding a table reference sees it emptied.
        /// </summary>
        public void Cleanup()
        {
            if (m_OutlookContactCollection != null)
            {
                m_OutlookContactCollection.Clear();
            }
            if (m_OutlookEntryIdCollection != null)
            {
                m_OutlookEntryIdCollection.Clear();
            }
        }
        #endregion
    }
}
