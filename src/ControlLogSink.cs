/*
 * Passes all written text through to another writer and also keeps the last 1000 lines given to
 * WriteLine(string) in a lock-guarded queue, which Snapshot copies out oldest first. Write calls
 * are forwarded but not recorded.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RalriTor.Data
{
    /// <summary>Tee of the console log: forwards writes to the real console stream while
    /// keeping the most recent lines.</summary>
    internal sealed class ControlLogSink : TextWriter
    {
        private const int Capacity = 1000;
        private readonly TextWriter inner;
        private readonly object gate = new object();
        private readonly Queue<string> lines = new Queue<string>();

        public ControlLogSink(TextWriter inner)
        {
            this.inner = inner;
        }

        public override Encoding Encoding => inner.Encoding;

        public override void Write(char value) => inner.Write(value);

        public override void Write(string value) => inner.Write(value);

        public override void WriteLine(string value)
        {
            inner.WriteLine(value);
            lock (gate)
            {
                // A null line is stored as an empty string, so snapshots never hold nulls.
                lines.Enqueue(value ?? "");
                // Drops the oldest entries once over Capacity, so the 1001st line evicts the
                // first.
                while (lines.Count > Capacity)
                {
                    lines.Dequeue();
                }
            }
        }

        /// <summary>Recent log lines, oldest first.</summary>
        public string[] Snapshot()
        {
            lock (gate)
            {
                return lines.ToArray();
            }
        }
    }
}
