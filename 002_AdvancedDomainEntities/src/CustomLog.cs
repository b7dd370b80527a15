/*
 * Turns a RawException into a log entry for display, holding the message, the time, the stack
 * trace split into lines, and the file name and line number read from the last trace line. The
 * constructor runs GetTrace before GetFileName and GetLine because both of them read the Trace
 * array that GetTrace fills.
 */
using System;
using System.Linq;

namespace Advanced.Domain.Entities
{
    public class CustomLog
    {
        public CustomLog()
        {
        }
        /// <summary>
        /// Constructor of CustomLog.
        /// </summary>
        /// <param name="rawException">
        /// The raw exception from serialized message.
        /// </param>
        /// <param name="servidor">
        /// Informa se é para salvar no local do servidor
        /// </param>
        public CustomLog(RawException rawException, bool servidor = false, int index = 0)
        {
            // If the input or its inner exception is null, the entry keeps its defaults: null
            // strings, Id 0 and DateTime.MinValue.
            if (rawException == null || rawException.Exception == null)
                return;
            // A null or unparsable date does not throw; it leaves result at DateTime.MinValue.
            DateTime.TryParse(rawException.ExceptionDateTime, out var result);
            Message = rawException.Exception.Message;
            HappenedAt = result;
            IsServidor = servidor;
            Id = index;
            GetTrace(rawException.Exception.StackTraceString);
            GetFileName();
            GetLine();
        }

        public int Id { get; private set; }
        public string Message { get; private set; }
        public string FileName { get; private set; }
        public string Line { get; private set; }
        public DateTime HappenedAt { get; private set; }
        public string[] Trace { get; private set; }
        public bool IsServidor { get; private set; }


        private void GetFileName()
        {
            if ((Trace != null) && (Trace.Length != 0))
            {
                // Takes the last trace line, keeps the text after its last backslash and cuts it
                // at the first colon. For "em X.M() em C:\src\Foo.cs:linha 42" this gives
                // "Foo.cs".
                FileName =
                    Trace.LastOrDefault()?
                    .Split('\\')?
                    .LastOrDefault()?
                    .Split(':')
                    .FirstOrDefault();
            }
        }

        private void GetTrace(string trace)
        {
            // Trace is null when the stack trace text is null. Lines are split on '\n' only.
            Trace = trace?.Trim()?.Split('\n');
        }

        private void GetLine()
        {
            if (Trace is null || Trace.Length == 0)
                return;

            var lastLine = Trace.LastOrDefault();

            if (string.IsNullOrEmpty(lastLine))
                return;

            // Only a last line that contains "linha" carries a line number; any other last line
            // gets "N/A".
            if (!lastLine.Contains("linha"))
            {
                Line = "N/A";
                return;
            }

            // Takes the second colon-separated piece after the last backslash, which in the
            // example above is "linha 42".
            var line = lastLine?.Split('\\')?.LastOrDefault()?.Split(':')[1] ?? "N/A";

            Line = line;
        }
    }
}
