namespace A5LogWriter
{
    /// <summary>
    /// Kind of a log entry; None, Info, Warning, Error and Fatal are written with their name as a prefix.
    /// </summary>
    public enum LogEntryType
    {
        None,
        Info,
        Warning,
        Error,
        Fatal,
        Debug,
        Continuation,
        ContextExit,
        Spacer,
        WaitMarker,
        Separator,
        SectionStart,
        SectionEnd
    }

    /// <summary>
    /// When a closed log is also written to the system event log.
    /// </summary>
    public enum SystemEventLogBehavior
    {
        NeverWrite,
        AlwaysWrite,
        WriteOnWarning,
        WriteOnError,
        WriteOnFatal,
        WriteOnStorageFailure
    }

    /// <summary>
    /// One level of the context stack that RecordContextEntry pushes.
    /// </summary>
    public class LogContext
    {
        public string Name { get; protected set; }
        public bool LogIsLocal { get; protected set; }

        public LogContext(string Name, bool LogIsLocal)
        {
            this.Name = Name;
            this.LogIsLocal = LogIsLocal;
        }
    }
}
