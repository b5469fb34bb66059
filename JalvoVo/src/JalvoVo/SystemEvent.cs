using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Opc.Ua;
using Opc.Ua.Server;

namespace JalvoVo
{
    /// <summary>
    /// Class used to encapulsate information about an event.  
    /// </summary>
    public class SystemEvent
    {
        private NodeId m_EvType;
        private string m_details;
        private string m_comment;
        private string m_state;
        private string m_username;

        /// <summary>
        /// Constructor for system event
        /// </summary>
        public SystemEvent()
        {
            // A new event defaults to the Server object type as its sender and to empty strings,
            // so no text field starts out null.
            evtype = ObjectTypeIds.ServerType;
            state = username = comment = details = String.Empty;
        }

        /// <summary>
        /// NodeId of the Event sender.
        /// </summary>
        public NodeId evtype
        {
            get => m_EvType;

            set
            {
                m_EvType = value;
            }
        }

        /// <summary>
        /// The details of the event
        /// </summary>
        public string details
        {
            get => m_details;

            set
            {
                // Setting the current value again leaves the field untouched; no other effect
                // follows from a change.
                if (value == m_details) return;
                m_details = value;
            }
        }

        /// <summary>
        /// The comments associated with the event
        /// </summary>
        public string comment
        {
            get => m_comment;

            set
            {
                if (value != m_comment)
                {
                    m_comment = value;
                }
            }
        }

        /// <summary>
        /// The text representation of the state associated with the event
        /// </summary>
        public string state
        {
            get => m_state;

            set
            {
                if (value != m_state)
                {
                    m_state = value;
                }
            }
        }

        /// <summary>
        /// Userename of who created the event
        /// </summary>
        public string username
        {
            get => m_username;

            set
            {
                if (value == m_username) return;
                m_username = value;
            }
        }
    }
}
