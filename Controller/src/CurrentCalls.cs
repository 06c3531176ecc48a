using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using TracerX;

namespace Controller
{
        /// Contains a list of current calls
        [Serializable()]
        [XmlRootAttribute(Namespace = "", ElementName = "currentCalls", IsNullable = true)]
        public class CurrentCalls
        {

            private string m_channel;
            [XmlAttribute(AttributeName = "channel")]
            public string channel
            {
                get { return m_channel; }
                set { m_channel = value; }
            }

            private System.Collections.Generic.List<Call> m_CallList;
            [XmlElement("line", typeof(Call), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public System.Collections.Generic.List<Call> CallList
            {
                get { return m_CallList; }
                set { m_CallList = value; }
            }
        }

        /// Contains an active call
        [Serializable()]
        [XmlRootAttribute(Namespace = "", ElementName = "line", IsNullable = true)]
        public class Call
        {

            /// This is the call ID. It can only be used for the duration of a call.
            private string m_id;
            [XmlAttribute(AttributeName = "id")]
            public string id
            {
                get { return m_id; }
                set { m_id = value; }
            }

            /// This is the phone number of the caller.
            private string m_caller_id_num;
            [XmlAttribute(AttributeName = "caller_id_num")]
            public string caller_id_num
            {
                get { return m_caller_id_num; }
                set { m_caller_id_num = value; }
            }

            /// This is the caller name of the caller.
            private string m_caller_id_name;
            [XmlAttribute(AttributeName = "caller_id_name")]
            public string caller_id_name
            {
                get { return m_caller_id_name; }
                set { m_caller_id_name = value; }
            }

            /// This is '1' if the caller details indicate that it was a callback request.
            private string m_is_callback;
            [XmlAttribute(AttributeName = "is_callback")]
            public string is_callback
            {
                get { return m_is_callback; }
                set { m_is_callback = value; }
            }

            /// This is the time the call was started in the format "YYYY-mm-dd HH:MM:SS"
            private string m_start_time;
            [XmlAttribute(AttributeName = "start_time")]
            public string start_time
            {
                get { return m_start_time; }
                set { m_start_time = value; }
            }


            /// This is '1' if the is currently being recorded.
            private string m_recording;
            [XmlAttribute(AttributeName = "recording")]
            public string recording
            {
                get { return m_recording; }
                set { m_recording = value; }
            }


            /// This is '1' if the line is allowed to be recorded.
            private string m_can_record;
            [XmlAttribute(AttributeName = "can_record")]
            public string can_record
            {
                get { return m_can_record; }
                set { m_can_record = value; }
            }

            /// This is a static uid of the original asterisk channel used for this call.
            private string m_uid;
            /// <summary>
            /// CallCollection keys calls by this value, not by id. Calls with an empty uid are
            /// never stored.
            /// </summary>
            [XmlAttribute(AttributeName = "uid")]
            public string uid
            {
                get { return m_uid; }
                set { m_uid = value; }
            }


            /// This has info on how this call is gettting passed around
            /// Possible values include:
            /// xfer = this call is trying to be xferred to someone
            /// being_recorded = this call is currently being recorded by someone
            /// listen_only = this call has a user as a listener so they can't talk (supervisor asked to listen)
            /// talk_only = this call has a user as a talk only participatnt (supervisor asked to whisper)
            /// talk_listen = this call has a user set to be a full participant (supervisor asked to barge)
            /// swap_ringing= this call is a swapVoiceAndCall that is currently ringing
            /// swap_hold = this call is a swapVoiceAndCall that has expired and when user had it an active they have to resend !
            /// internal_transfer = a call being ringring for an internal transfer
            private string m_attached_text;
            [XmlAttribute(AttributeName = "attached_text")]
            public string attached_text
            {
                get { return m_attached_text; }
                set { m_attached_text = value; }
            }

            /// This has the number that was dialed to get to this call if it originated externaly. This is stored as the raw digit stream, e.g. 2125551212.
            private string m_incoming_did;
            [XmlAttribute(AttributeName = "incoming_did")]
            public string incoming_did
            {
                get { return m_incoming_did; }
                set { m_incoming_did = value; }
            }

            /// This is the URL in the display field.
            private string m_display_url;
            [XmlAttribute(AttributeName = "display_url")]
            public string display_url
            {
                get { return m_display_url; }
                set { m_display_url = value; }
            }

            /// This is the context this channel should return to
            private string m_context;
            [XmlAttribute(AttributeName = "context")]
            public string context
            {
                get { return m_context; }
                set { m_context = value; }
            }


            private string m_park_exten;
            [XmlAttribute(AttributeName = "park_exten")]

            public string park_exten
            {
                get { return m_park_exten; }
                set { m_park_exten = value; }
            }

            private string m_dest_chan;
            [XmlAttribute(AttributeName = "dest_chan")]
            public string dest_chan
            {
                get { return m_dest_chan; }
                set { m_dest_chan = value; }
            }



            private string m_src_chan;
            [XmlAttribute(AttributeName = "src_chan")]
            public string src_chan
            {
                get { return m_src_chan; }
                set { m_src_chan = value; }
            }


            /// This is the status of the call. If it's being recorded then status=on_hold_monitored. If it's just on a standard hold status=on_hold. 
            private string m_status;
            /// <summary>
            /// AddOrUpdateCalls and UpdateCallStatus copy this field onto stored calls.
            /// UpdateCallStatus compares it without regard to case.
            /// </summary>
            [XmlAttribute(AttributeName = "status")]
            public string status
            {
                get { return m_status; }
                set { m_status = value; }
            }
        }
        
        
        

}
