/*
 * Writes a readable log of packet bytes to a timestamped file under plog/, in editor builds only:
 * every WriteStream overload is marked Conditional("UNITY_EDITOR"), so calls to them are dropped
 * elsewhere. The first logged entry creates the file and starts a background thread. Producers
 * format each entry under a lock on the logger and enqueue it with Monitor.Pulse; the thread waits
 * on the same monitor, writes entries outside the lock and flushes in batches. Dispose stops the
 * thread and closes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Seltevel.NetPack;

namespace Seltevel {
    public class PacketLogger : IDisposable {
        const string TAG = nameof (PacketLogger);
        StringBuilder printStreamBuffer;
        StreamWriter printStream;
        Thread thread;
        bool isRun;
        /// <summary>
        /// Guards one-time setup; WriteStream calls EnsureStart inside the lock, so two threads
        /// cannot both open a file.
        /// </summary>
        bool started;
        Queue<string> queue = new Queue<string> ();
        public bool UseWrite { get; set; }=true;
        ClientConnection client;
        public PacketLogger (ClientConnection client) {
            this.client = client;
        }
        public void EnsureStart () {
            if (started)
                return;
            started = true;
            isRun = true;
            // Relative path, so the plog folder lands in the process's current directory;
            // milliseconds in the name keep loggers started in the same second apart.
            var filename = $"plog/{DateTime.Now:yyyyMMdd-HHmmssfff}.log";
            var directory = Path.GetDirectoryName (filename);
            if (Directory.Exists (directory) == false) {
                Directory.CreateDirectory (directory);
            }
            // FileShare.Read lets other programs read the log while it is being written.
            printStream = new StreamWriter (new FileStream (filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read));
            printStreamBuffer = new StringBuilder ();
            thread = new Thread (Run);
            thread.Name = $"packetWriter:{filename}";
            thread.Start ();
        }
        public void Dispose () {
            lock (this) {
                isRun = false;
                // Wakes Run if it is waiting, so it sees isRun false and returns.
                Monitor.Pulse (this);
            }
            try {
                printStream?.Dispose ();
            } catch {

            }
            printStream = null;
            queue.Clear ();
            queue = null;
        }
        void Run () {
            string what = null;
            int count = 0;
            while (isRun) {
                lock (this) {
                    while (queue.Count == 0) {
                        Monitor.Wait (this);
                        if (isRun == false) {
                            return;
                        }
                    }
                    what = queue.Dequeue ();
                }
                // Writing happens outside the lock, so producers are not held up by disk I/O.
                printStream?.WriteLine (what);

                count++;
                // Flushes when the queue is drained or after a burst: without a drain, the flush
                // comes on the 101st line.
                if (queue.Count == 0 || count > 100) {
                    count = 0;
                    printStream?.Flush ();
                }
            }
        }

        [Conditional ("UNITY_EDITOR")]
        void Write (string msg) {
            lock (this) {
                queue.Enqueue (msg);
                Monitor.Pulse (this);
            }
        }
        [Conditional ("UNITY_EDITOR")]
        public void WriteStream (string type, System.IO.Stream stream) {
            if (UseWrite == false)
                return;
            ArraySegment<byte> span;
            if (((MemoryStream) stream).TryGetBuffer (out span)) {
                span = new ArraySegment<byte> (span.Array, span.Offset, span.Count);
            }
        }
        [Conditional ("UNITY_EDITOR")]
        public void WriteStream (string type, byte[] buffer, int offset, int count) {
            if (UseWrite == false)
                return;
            var span = new ArraySegment<byte> (buffer, offset, count);
        }

        [Conditional ("UNITY_EDITOR")]
        public void WriteStream (string type, ArraySegment<byte> span, int size) {
            if (UseWrite == false)
                return;

            // Empty segments return before EnsureStart, so they never create the file.
            if (span.Count <= 0)
                return;

            lock (this) {
                EnsureStart ();
                printStreamBuffer.AppendLine (DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss.fff"));
                // The first size bytes are skipped: with 20 bytes and size 4, the entry shows size
                // 16, takes the opcode from the fifth byte and dumps the remaining 16 bytes in
                // hex.
                printStreamBuffer.Append (type).Append ("\t(size:").Append (span.Count - size).Append (", op:").Append ((Opcodes)span.Array[span.Offset + size]).Append (")\r\n");
                HexString.ToString (printStreamBuffer, span.Array, span.Offset + size, span.Count - size, "\t");
                Write (printStreamBuffer.ToString ());
                // The builder is reused for every entry, so it is emptied once its text has been
                // queued.
                printStreamBuffer.Clear ();
            }
        }
        [Conditional ("UNITY_EDITOR")]
        public void WriteStream (string message) {
            if (UseWrite == false)
                return;

            lock (this) {
                EnsureStart ();
                printStreamBuffer.AppendLine (DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss.fff"));
                printStreamBuffer.AppendLine (message);
                Write (printStreamBuffer.ToString ());
                printStreamBuffer.Clear ();
            }
        }
    }
}
