/*
 * Wraps a System.Diagnostics.EventLog so that setting its source and writing entries never throw;
 * any exception from the underlying log is discarded.
 */
using System;
using System.Diagnostics;

namespace A5INETServerIntegration
{
    class EventLogNoExceptions
    {
        public EventLogNoExceptions()
        {
            m_EventLog = new EventLog();
        }

        public string Source
        {
            get { return m_EventLog.Source; }
            // A rejected value is ignored and the previous Source stays in place.
            set 
            {
                try
                {
                    m_EventLog.Source = value;
                }
                catch
                {
                }
            }
        }

        public void WriteEntry(string LogText, EventLogEntryType Type)
        {
            try
            {
                m_EventLog.WriteEntry(LogText, Type);
            }
            catch
            {
                // we don't want to throw exceptions due to logging
            }
        }

        /// <summary>
        /// Same as the two-argument overload, but it also records the given numeric event ID.
        /// </summary>
        public void WriteEntry(string LogText, EventLogEntryType Type, int EventID)
        {
            try
            {
                m_EventLog.WriteEntry(LogText, Type, EventID);
            }
            catch
            {
                // we don't want to throw exceptions due to logging
            }
        }


        private EventLog m_EventLog;
    }
}
