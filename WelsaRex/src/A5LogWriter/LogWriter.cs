using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;
using WelsaRex;

namespace A5LogWriter
{


    /// <summary>
    /// Base for text logs that track an indent level, a stack of nested contexts and the most
    /// severe entry type written, and that may copy the whole log to the system event log when it
    /// is saved. Every write is silently skipped once m_Writer is null, which happens after Close
    /// or AbortLogging.
    /// </summary>
    public abstract class LogWriter : IDisposable
    {
       
        protected abstract void Dispose(bool Disposing);
        protected System.IO.TextWriter m_Writer=null;
        protected int m_IndentLevel = 0;
        protected SystemEventLogBehavior m_SystemEventLogBehavior;
        protected LogEntryType m_MaxEntryType;
        protected Stack<LogContext> m_Context = new Stack<LogContext>();
        protected bool m_StartOfLine=true;
        protected string m_SystemEventLogSource=string.Empty;

        public LogWriter(TextWriter Writer, SystemEventLogBehavior SystemEventLogBehaviorIn = SystemEventLogBehavior.NeverWrite, string SystemEventLogSourceIn = null)
        {

            m_Writer = Writer;
            m_SystemEventLogBehavior=SystemEventLogBehaviorIn;
            // A null or empty source keeps the empty default rather than replacing it.
            if (!string.IsNullOrEmpty(SystemEventLogSourceIn))
            {
                m_SystemEventLogSource=SystemEventLogSourceIn;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) is declared here but supplied by the derived class, which decides what
            // disposing releases.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// SaveLog runs while the writer is still open, and the finally block closes and clears the
        /// writer even if saving throws. A second Close therefore skips saving and returns a fresh
        /// CallResult.
        /// </summary>
        public virtual CallResult Close()
        {
            //---This closes the writer AND returns the result of SaveLog as the function value
            CallResult Result = new CallResult();

            try
            {
                if (m_Writer != null)
                {
                    Result = SaveLog();
                }
            }
            catch (System.Exception exc)
            {
                Result  = new CallResult(exc);
            }
            finally
            {
                if (m_Writer != null)
                {
                    m_Writer.Close();
                    m_Writer = null;
                }
            }

            return Result;
        }

        /// <summary>
        /// Return the contents of the log as text so it can be
        /// saved by the derived classes.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string BufferContents
        {
            get
            {
                if (m_Writer == null)
                {
                    return string.Empty;
                }
                // Only a StringWriter returns the logged text here. Any other writer gives
                // whatever its ToString returns, so SaveLog's empty check only holds for
                // string-backed logs.
                return m_Writer.ToString();
            }
        }

        /// <summary>
        /// Close the log writer without saving any logs
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual void AbortLogging()
        {
            if (m_Writer != null)
            {
                m_Writer.Close();
                m_Writer = null;
            }
        }

        public virtual CallResult Flush()
        {
            CallResult Result = new CallResult();

            try
            {
                if (m_Writer != null)
                {
                    m_Writer.Flush();
                }
            }
            catch (System.Exception exc)
            {
                return new CallResult(exc);
            }

            return Result;
        }

        protected virtual CallResult SaveLogImpl()
        {
            return Flush();
        }

        /// <summary>
        /// ErrorText is captured before SaveLogImpl runs, so the event log receives the buffer as
        /// it stood when saving began.
        /// </summary>
        public virtual CallResult SaveLog()
        {
            bool LogInEventViewer = false;
            string ErrorText=BufferContents;
            CallResult Result=new CallResult();

            if (String.IsNullOrEmpty(this.BufferContents))
            {
                // ---Nothing to save
                return Result;
            }

            Result = SaveLogImpl();

            switch (m_SystemEventLogBehavior)
            {
                case SystemEventLogBehavior.AlwaysWrite:
                    LogInEventViewer = true;
                    break;
                case SystemEventLogBehavior.WriteOnWarning:
                    // Each WriteOn level also fires for every more severe type, using the highest
                    // type recorded by SaveLogErrorLevel.
                    if (m_MaxEntryType == LogEntryType.Warning | m_MaxEntryType == LogEntryType.Error | m_MaxEntryType == LogEntryType.Fatal)
                    {
                        LogInEventViewer = true;
                    }
                    break;
                case SystemEventLogBehavior.WriteOnError:
                    if (m_MaxEntryType == LogEntryType.Error | m_MaxEntryType == LogEntryType.Fatal)
                    {
                        LogInEventViewer = true;
                    }
                    break;
                case SystemEventLogBehavior.WriteOnFatal:
                    if (m_MaxEntryType == LogEntryType.Fatal)
                    {
                        LogInEventViewer = true;
                    }
                    break;
                // This case depends on the storage result alone, not on entry severity.
                case SystemEventLogBehavior.WriteOnStorageFailure:
                    if (Result.Error)
                    {
                        LogInEventViewer = true;
                    }
                    break;
                case SystemEventLogBehavior.NeverWrite:
                    break;
            }

            // ---Try to save a copy of the log HERE to the Application Event Viewer using the configured source name
            if (LogInEventViewer)
            {
                EventLogEntryType EventLogType=EventLogEntryType.Information;

                switch (m_MaxEntryType)
                {
                    case LogEntryType.Warning:
                        EventLogType = EventLogEntryType.Warning;
                        break;
                    case LogEntryType.Error:
                        EventLogType = EventLogEntryType.Error;
                        break;
                    case LogEntryType.Fatal:
                        // Fatal has no event log entry type of its own, so it is reported as
                        // FailureAudit.
                        EventLogType = EventLogEntryType.FailureAudit;
                        break;
                }

                EventLog Logger = new EventLog();

                try
                {
                    Logger.Source = m_SystemEventLogSource;

                    // The header line is written first, so a reader of the event log sees why the
                    // full log text follows.
                    if (m_SystemEventLogBehavior == SystemEventLogBehavior.WriteOnStorageFailure && Result.Error)
                    {
                        Logger.WriteEntry("Unable to store log - contents follow.", EventLogEntryType.FailureAudit);
                    }
                    Logger.WriteEntry(ErrorText, EventLogType);
                }
                catch (System.Exception exc)
                {
                    // ---We don't want to step on a previous error so we'll just leave any original error code
                    // ---but only if we didn't find that as well
                    if(Result.Success)
                    {
                        Result = new CallResult(new System.Exception("Error writing log information to system event log.", exc));
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Increase the indentation within the log
        /// </summary>
        /// <param name="Increment"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual void Indent(int Increment = 1)
        {
            // There is no lower bound, so the level can go negative. PaddingForIndent and
            // WriteIndent then produce no tabs.
            m_IndentLevel = m_IndentLevel + Increment;
        }

        /// <summary>
        /// Return a string of tabs to represent indenting in the log
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string PaddingForIndent
        {
            get
            {
                if (m_IndentLevel < 1)
                {
                    return "";
                }

                StringBuilder Buffer = new StringBuilder(m_IndentLevel);
                for (int i = 0; i < m_IndentLevel; i++)
                {
                    Buffer.Append("\t");
                }

                return Buffer.ToString();
            }
        }

        /// <summary>
        /// Write out the padding to the start of a log entry
        /// </summary>
        /// <remarks></remarks>
        public virtual void WriteIndent()
        {
            if (m_Writer == null)
            {
                return;
            }

            for (int i = 0; i < m_IndentLevel; i++)
            {
                m_Writer.Write("\t");
            }
            m_StartOfLine = false;
        }

        /// <summary>
        /// Return the entry string to be logged based on the specified
        /// type and log entry text.
        /// </summary>
        /// <param name="EntryType"></param>
        /// <param name="Format"></param>
        /// <param name="Items"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        protected virtual string FormattedOutput(LogEntryType EntryType, string Format, params object[] Items)
        {
            string strPadding = PaddingForIndent;
            // Trailing whitespace is trimmed so that a message ending in a newline does not leave
            // a padded blank line. Embedded newlines are then re-padded so continuation lines line
            // up. For example, Warning at level 2 with "a\nb" gives "Warning \t\ta\n\t\tb". Braces
            // in Format are parsed by string.Format even when no items are passed.
            string LogEntry = strPadding + string.Format(Format, Items).TrimEnd(' ', '\n', '\r', '\t');
            if (!string.IsNullOrEmpty(strPadding) && strPadding.Length > 0)
            {
                LogEntry = LogEntry.Replace("\n", "\n" + strPadding);
            }

            string strPrefix = "";
            // Only None, Info, Warning, Error and Fatal get a type-name prefix. Continuation,
            // ContextExit and the section types are written without one, and the prefix comes
            // before the indent tabs.
            if (EntryType == LogEntryType.None || EntryType == LogEntryType.Info | EntryType == LogEntryType.Warning | EntryType == LogEntryType.Error | EntryType == LogEntryType.Fatal)
            {
                strPrefix = EntryType.ToString() + " ";
            }

            return strPrefix + LogEntry;
        }
        /// <summary>
        /// Override in a derived class if you want to write the contents
        /// of the log to a different target (such as a database, etc)
        /// </summary>
        /// <param name="EntryType"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual void WriteLogEntry(LogEntryType EntryType)
        {
            if (m_Writer == null)
            {
                return;
            }
            if (EntryType == LogEntryType.Spacer)
            {
                m_Writer.WriteLine();
            }
            else if (EntryType == LogEntryType.WaitMarker)
            {
                // A wait marker is a bare dot with no newline, so repeated markers form a progress
                // row on one line.
                m_Writer.Write(".");
            }
            else if (EntryType == LogEntryType.Separator)
            {
                WriteSeparator('*');
            }
            else if (EntryType == LogEntryType.SectionStart)
            {
                WriteSeparator('=');
                WriteSeparator('=');
            }
            else if (EntryType == LogEntryType.SectionEnd | EntryType == LogEntryType.SectionEnd)
            {
                WriteSeparator('=');
                WriteSeparator('=');
            }
            else
            {
                //'---Write out a normal log entry
                string strEntry=FormattedOutput(EntryType, "");
                m_Writer.WriteLine(strEntry);
                m_StartOfLine=true;
            }

            // Structural entries also pass through here, but only Warning, Error and Fatal change
            // the recorded maximum.
            SaveLogErrorLevel(EntryType);
        }
        /// <summary>
        /// Override in a derived class if you want to write the contents
        /// of the log to a different target (such as a database, etc)
        /// </summary>
        /// <param name="EntryType"></param>
        /// <param name="Format"></param>
        /// <param name="Items"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual void WriteLogEntry(LogEntryType EntryType, string Format, params object[] Items)
        {
            if (m_Writer == null)
            {
                return;
            }
            if (EntryType == LogEntryType.Spacer)
            {
                m_Writer.WriteLine();
            }
            else if (EntryType == LogEntryType.WaitMarker)
            {
                m_Writer.Write(".");
            }
            else if (EntryType == LogEntryType.Separator)
            {
                WriteSeparator('*');
            }
            else if (EntryType == LogEntryType.SectionStart || EntryType == LogEntryType.SectionEnd)
            {
                // The indent rises before a section header is written and falls only after its
                // closing separators. Both header blocks therefore sit at the section's own level,
                // and calls must be paired to keep indents balanced.
                if (EntryType == LogEntryType.SectionStart)
                {
                    Indent();
                }
                WriteSeparator('=');
                string strEntry=FormattedOutput(EntryType, Format, Items);
                m_Writer.WriteLine(strEntry);
                WriteSeparator('=');

                if(EntryType == LogEntryType.SectionEnd){
                    Indent(-1);
                }
                m_StartOfLine=true;
            }
            else
            {
                //'---Write out a normal log entry
                string strEntry=FormattedOutput(EntryType, Format, Items);
                m_Writer.WriteLine(strEntry);
                m_StartOfLine=true;
            }

            SaveLogErrorLevel(EntryType);
        }

        /// <summary>
        /// The recorded maximum only ever rises, in the order Warning, Error, Fatal, and it is
        /// never reset for the life of the writer.
        /// </summary>
        protected void SaveLogErrorLevel(LogEntryType EntryType)
        {
            if (EntryType == LogEntryType.Fatal && m_MaxEntryType != EntryType)
            {
                m_MaxEntryType = EntryType;
            }
            else if (EntryType == LogEntryType.Error && m_MaxEntryType != LogEntryType.Fatal && m_MaxEntryType != EntryType)
            {
                m_MaxEntryType = EntryType;
            }
            else if (EntryType == LogEntryType.Warning && m_MaxEntryType != LogEntryType.Fatal && m_MaxEntryType != LogEntryType.Error && m_MaxEntryType != EntryType)
            {
                m_MaxEntryType = EntryType;
            }
        }

        /// <summary>
        /// Return true if the output is being directed to the console
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual bool IsConsole
        {
            get { return ReferenceEquals(m_Writer, Console.Out); }
        }

        /// <summary>
        /// Write out a separator line using the given punctuation or
        /// character at the correct indent level.
        /// </summary>
        /// <param name="SeparatorChar"></param>
        /// <param name="Prefix"></param>
        /// <param name="Suffix"></param>
        /// <remarks></remarks>
        public virtual void WriteSeparator(char SeparatorChar = '*', string Prefix = null, string Suffix = null)
        {
            if (m_Writer == null)
            {
                return;
            }
            // Each tab is counted as 8 columns so that separators end near column 255 whatever the
            // indent. For example, level 2 with the 14-character prefix "(1) VVV Enter " gives
            // 16+14=30, so 225 fill characters are written. At 255 or more, no fill is written.
            int SepLen = 8 * m_IndentLevel;

            if (Prefix != null)
            {
                SepLen += Prefix.Length;
            }
            if (Suffix != null)
            {
                SepLen += Suffix.Length;
            }

            WriteIndent();
            StringBuilder Result=new StringBuilder();
            if (Prefix != null)
            {
                Result.Append(Prefix);
            }
            if (SepLen < 255)
            {
                Result.Append(SeparatorChar, 255 - SepLen);
            }
            if (Suffix != null)
            {
                Result.Append(Suffix);
            }
            m_Writer.WriteLine(Result.ToString());
            m_StartOfLine=true;
        }

        /// <summary>
        /// Record that we have entered a new context and write
        /// out an appropriate log entry.
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="LogIsLocal"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public int RecordContextEntry(string Context, bool LogIsLocal = false)
        {
            if (this == null)
            {
                return 0;
            }

            //---Save this context into the stack
            m_Context.Push(new LogContext(Context, (LogIsLocal && m_Context.Count < 1)));

            //---Indent to the new context level
            if (m_Context.Count > 1)
            {
                Indent();
            }

            WriteSeparator('-', string.Format("({0}) VVV Enter ", m_Context.Count));

            //---Write the entry with the actual time
            WriteLogEntry(LogEntryType.Continuation, "{0} beginning at {1}", m_Context.Peek().Name, DateTime.UtcNow);

            //---Return the nesting level
            return m_Context.Count;
        }

        /// <summary>
        /// Record that we exited a context and write out
        /// an appropriate log entry.  Also removes that
        /// context from the stack.
        /// </summary>
        /// <param name="ExpectedLevel"></param>
        /// <param name="Activity"></param>
        /// <param name="Result"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public void RecordContextExit(int ExpectedLevel, string Activity, CallResult Result = null)
        {
            if (this == null)
            {
                return;
            }

            //---Make sure we're at the correct level (as a precaution)
            if (m_Context.Count != ExpectedLevel)
            {
                WriteLogEntry(LogEntryType.Warning, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                WriteLogEntry(LogEntryType.Warning, "Log error - expected to be at nesting level {0} but instead we are at nesting level {1}.  Did you miss a call to RecordContextExit?", ExpectedLevel, m_Context.Count);
                WriteLogEntry(LogEntryType.Warning, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }

            //---Check for a bad call going through the stack
            if (m_Context.Count < 1)
            {
                WriteLogEntry(LogEntryType.Warning, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                WriteLogEntry(LogEntryType.Continuation, "Log error - attempt to exit context but RecordEnterContext was not called!");
                if (!String.IsNullOrEmpty(Activity))
                {
                    WriteLogEntry(LogEntryType.Continuation, "Activity reported is {0}", Activity);
                }
                if (Result != null)
                {
                    WriteLogEntry(LogEntryType.Continuation, "Status reported is {0}", Result.MessageToDisplay);
                }
                WriteLogEntry(LogEntryType.Continuation, "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                if (m_Context.Count > 0)
                {
                    Indent(-1);
                }
                return;
            }

            //---Remove the last context from the stack
            LogContext Context=m_Context.Pop();

            //--Write a blank entry ahead of the 'exit' message
            WriteLogEntry(LogEntryType.Continuation);
            if (Result != null)
            {
                WriteLogEntry(LogEntryType.ContextExit, "Result for {0}{1} is {2}", Context.Name, String.IsNullOrEmpty(Activity) ? "" : " " + Activity, Result.MessageToDisplay);
            }
            else if (!String.IsNullOrEmpty(Activity))
            {
                WriteLogEntry(LogEntryType.ContextExit, "Result for {0} {1}", Context.Name, Activity);
            }

            WriteLogEntry(LogEntryType.Continuation, "{0} completed at {1}", Context.Name, DateTime.UtcNow);
            // The stack was already popped, so Count + 1 restores the number shown in the matching
            // Enter separator.
            WriteSeparator('-', string.Format("({0}) ^^^ Exit ", (m_Context.Count + 1)));

            //---Decrement the indent level since we're going back a level
            if (m_Context.Count > 0)
            {
                Indent(-1);
            }

            // Exiting the outermost local context saves and closes the log, and later writes are
            // then ignored. Other exits only flush.
            if (Context.LogIsLocal == true)
            {
                Close();
            }
            else
            {
                Flush();
            }
        }
        /// <summary>
        /// Record that we exited a context and write out
        /// an appropriate log entry.  Also removes that
        /// context from the stack.
        /// </summary>
        /// <param name="ExpectedLevel"></param>
        /// <param name="Result"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public void RecordContextExit(int ExpectedLevel, CallResult Result = null)
        {
            // A null Result is replaced, so this overload always writes a "Result for ..." line,
            // which the other overload skips when both Activity and Result are empty.
            if (Result == null)
            {
                Result = new CallResult();
            }

            RecordContextExit(ExpectedLevel, string.Empty, Result);
        }
    }


}
