using System.Diagnostics;
using System.Text;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.TextWriters
{
    /// <summary>
    /// Attached to a user's engine connection, which writes each message it sends ("Sent:" line)
    /// or receives (other lines) as one line. Counts, from the last ResetStart, the elapsed time,
    /// the requests sent with their bytes, and the bytes received.
    /// </summary>
    public class PerformanceTextWriter : System.IO.TextWriter
    {
        private readonly object _sync = new object();
        private readonly StringBuilder _line = new StringBuilder();
        private long _start = Stopwatch.GetTimestamp();
        private int _requests;
        private int _bytesSent;
        private long _bytesReceived;

        public PerformanceTextWriter(string userName, string sessionName, string appName, string virtualUser)
        {
            UserName = userName;
            SessionName = sessionName;
            AppName = appName;
            VirtualUser = virtualUser;
        }

        public string UserName { get; set; }
        public string SessionName { get; set; }
        public string AppName { get; set; }
        public string VirtualUser { get; set; }
        public int ItemNumber { get; private set; }
        public string Action { get; private set; }
        public string ObjectId { get; private set; }

        public override Encoding Encoding => Encoding.UTF8;

        public void ResetStart()
        {
            lock (_sync)
            {
                _start = Stopwatch.GetTimestamp();
                _requests = 0;
                _bytesSent = 0;
                _bytesReceived = 0;
            }
        }

        public void UpdateAction(int itemNumber, string action, string objectId)
        {
            ItemNumber = itemNumber;
            Action = action;
            ObjectId = objectId;
        }

        public void GetCounters(out double elapsedMilliseconds, out int bytesSent, out int requests, out long bytesReceived)
        {
            lock (_sync)
            {
                elapsedMilliseconds = (Stopwatch.GetTimestamp() - _start) * 1000d / Stopwatch.Frequency;
                bytesSent = _bytesSent;
                requests = _requests;
                bytesReceived = _bytesReceived;
            }
        }

        public override void Write(char value)
        {
            lock (_sync)
            {
                if (value == '\n')
                {
                    Count(_line.ToString());
                    _line.Clear();
                }
                else if (value != '\r')
                {
                    _line.Append(value);
                }
            }
        }

        private void Count(string message)
        {
            if (message.Length == 0) return;
            if (message.StartsWith("Sent:"))
            {
                _requests++;
                _bytesSent += Encoding.GetByteCount(message);
                GlobalValues.IncrementRequestCounter();
            }
            else
            {
                _bytesReceived += Encoding.GetByteCount(message);
            }
        }
    }
}
