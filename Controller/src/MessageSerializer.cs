/*
 * Deserializes an XML string into an object of the requested type with XmlSerializer, and a static
 * lock lets only one call run at a time across all threads. The text is encoded as UTF-8 and read
 * with no XML resolver, and any exception is logged rather than thrown.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using TracerX;

namespace Controller
{
    public static class MessageSerializer
    {
        private readonly static Logger Log = Logger.GetLogger("MessageSerializer");
        private static object locker = new object();

        public static T DeserializeObject<T>(string xml)
        {
            lock (locker)           //need to sync between various thread reporting at the same time
            {
                using (Log.VerboseCall())
                {
                    object returnedObject = null;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        using (MemoryStream memStream = new MemoryStream(StringToUTF8ByteArray(xml)))
                        {
                            XmlTextReader reader = new XmlTextReader(memStream);
                            reader.XmlResolver = null;
                            returnedObject = serializer.Deserialize(reader);
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(ex.Message);
                    }
                    // After a failure returnedObject is still null, so for a class type T the
                    // caller gets null and must check for it.
                    return (T)returnedObject;
                }
            }
        }

        private static byte[] StringToUTF8ByteArray(string xmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(xmlString);
        }
    }
}
