/*
 * Stands in for a log writer while discarding everything: every method body is empty,
 * RecordContextEntry always returns 0, Close returns a fresh CallResult, and BufferContents stays
 * empty unless a caller assigns it.
 */
using System.Web;
using WelsaRex;

namespace A5INETServerIntegration
{
    internal class NoOpLogWriter
    {
        internal string BufferContents = string.Empty;

        internal NoOpLogWriter()
        {
        }

        internal void AbortLogging()
        {
        }

        internal int RecordContextEntry(string WhoCares)
        {
            return 0;
        }

        internal void WriteLogEntry(A5LogWriter.LogEntryType EntryType)
        {
        }

        internal void WriteLogEntry(A5LogWriter.LogEntryType EntryType, string Format, params object[] Items)
        {
        }

        internal void RecordContextExit(int WhoCares)
        {
        }

        internal CallResult Close()
        {
            return new CallResult();
        }
    }
}
