/*
 * Keeps the controller's live calls in a Hashtable keyed by uid. Every member except the Calls
 * property takes one private lock, so the message worker and other threads can read and change the
 * table together. AddOrUpdateCalls merges a server call list into the table,
 * RemoveNonExistantCalls drops entries the server no longer reports, and CallList hands out a
 * snapshot. Stored Call objects are updated in place rather than replaced, so a Call taken from
 * CallList later shows new status and name values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Controller
{
    /// <summary>A call collection as maintained by our controller class.</summary>
    public class CallCollection
    {
        /// <summary>
        /// The one lock shared by every member that reads or writes m_Calls, so a merge, a removal
        /// pass and a snapshot never overlap.
        /// </summary>
        private readonly object callLock = new object();

        /// <summary>
        /// Key is call.uid and Value is a call
        /// </summary>
        private Hashtable m_Calls = new Hashtable();
        /// <summary>
        /// Key is call.uid and Value is a call
        /// </summary>
        public Hashtable Calls
        {
            get { return m_Calls; }
            set
            {
                m_Calls = value;
            }
        }


        public List<Call> CallList
        {
            get
            {
                // The values are copied while the lock is held, so the caller gets a list it can
                // enumerate while the table keeps changing; OfType skips any value that is not a
                // Call.
                lock (callLock)
                {
                    return
                        m_Calls.Values.OfType<Call>().ToList<Call>();
                }
            }
           
        }

        /// <summary>Removes the specified call from the collection.</summary>
        public void Remove(Call call)
        {
            lock (callLock)
            {
                // Lookup is by uid alone, so any Call object with the same uid removes the stored
                // one; a null uid makes Hashtable throw ArgumentNullException.
                if (m_Calls.Contains(call.uid))
                    m_Calls.Remove(call.uid);
            }
        }

        /// <summary>Clears all the calls from the collection.</summary>
        public void Clear()
        {
            lock (callLock)
            {
                if (m_Calls.Count > 0)
                    m_Calls.Clear();
            }
        }

        /// <summary>The number of calls in this collection.</summary>
        public int Count
        {
            get
            {
                lock (callLock)
                {
                    return m_Calls.Count;
                }
            }
        }

        /// <summary>Adds a call to the collection. OK to add a duplicate. It will simply be ignored.</summary>
        /// <param name="call">A Call.</param>
        public void Add(Call call)
        {
            lock (callLock)
            {
                // An existing entry with the same uid wins: the new object is dropped and none of
                // its fields are copied.
                if (!m_Calls.Contains(call.uid))
                {
                    m_Calls.Add(call.uid,call);
                }
            }
        }

        /// <summary>Indicates whether the specified call is in the list.</summary>
        /// <returns>Returns true if found or false if not.</returns>
        public bool Contains(Call call)
        {
            lock (callLock)
            {
                return m_Calls.Contains(call.uid);
            }
        }


        public bool UpdateCallStatus(Call call)
        {
            lock (callLock)
            {
                Call tmpCall = (Call)m_Calls[call.uid];

                // The comparison ignores case, so a stored on_hold and an incoming ON_HOLD count
                // as equal and return false without writing; true means the uid was found and its
                // status was replaced.
                if (tmpCall != null && string.Compare(tmpCall.status, call.status, true) != 0)
                {
                    tmpCall.status = call.status;
                    return true;
                }

                return false;
            }
        }

        public void RemoveNonExistantCalls(List<Call> callList )  
        {
            lock (callLock)
            {
                // Misses are collected first and removed after the loop, because removing from a
                // Hashtable while enumerating it makes the enumerator throw
                // InvalidOperationException.
                var missingCalls = new List<Call>();
                foreach (DictionaryEntry entry in m_Calls)
                {
                    bool found = false;
                    Call call = (Call)entry.Value;

                    for (int i = 0; i < callList.Count; i++)
                    {
                        // A stored call survives only if an entry matches both uid and
                        // caller_id_num, ignoring case; for example, stored uid A with number 100
                        // against incoming A with number 200 counts as missing and is removed.
                        if (string.Compare(call.uid, callList[i].uid, true) == 0 && string.Compare(call.caller_id_num, callList[i].caller_id_num, true) == 0)
                        {
                            if (string.Compare(call.caller_id_name, callList[i].caller_id_name, true) != 0)
                            {
                                // Only the caller name is refreshed here; id and status are left
                                // to AddOrUpdateCalls.
                                call.caller_id_name = callList[i].caller_id_name;
                            }
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        missingCalls.Add(call);
                    }
                }

                for (int i = 0; i < missingCalls.Count; i++)
                {
                    m_Calls.Remove(missingCalls[i].uid);
                }
            }

        }


        public void AddOrUpdateCalls(List<Call> callList)
        {
            lock (callLock)
            {
                for (var i = 0; i < callList.Count; i++)
                {
                    // Callback entries (is_callback exactly 1) and entries without a uid are
                    // skipped, so they never enter the table.
                    if (callList[i].is_callback != "1" && !string.IsNullOrEmpty(callList[i].uid))
                    {
                        if (!m_Calls.Contains(callList[i].uid))
                        {
                            // The incoming object itself is stored, so the instance in the
                            // caller's list and the one in this table are the same.
                            m_Calls.Add(callList[i].uid, callList[i]);
                        }
                        else
                        {
                            // For a known uid only id and status are copied onto the stored call;
                            // caller fields keep their old values, and calls absent from callList
                            // are not removed here.
                            Call call = (Call)m_Calls[callList[i].uid];
                            call.id = callList[i].id;
                            call.status = callList[i].status;
                        }                        
                    }
                }
            }
        }
    }
}
