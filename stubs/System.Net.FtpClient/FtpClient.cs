// Stand-in for System.Net.FtpClient, the FTP library that OxFtpClient and ProgressWindow were
// written against and that no registry serves. Every call is handed on to FluentFTP, the same
// library under its later name; only the members that DNetHost calls are here.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace System.Net.FtpClient
{
    public class FtpClient : IDisposable
    {
        private readonly FluentFTP.FtpClient client = new FluentFTP.FtpClient();

        public FtpClient()
        {
            client.OnLogEvent = FtpTrace.Write;
        }

        public string Host { get { return client.Host; } set { client.Host = value; } }
        public int Port { get { return client.Port; } set { client.Port = value; } }
        public NetworkCredential Credentials { get { return client.Credentials; } set { client.Credentials = value; } }
        public bool IsConnected { get { return client.IsConnected; } }

        /// <summary>
        /// The capability names, comma separated, as the flags enum of the old library printed them.
        /// </summary>
        public string Capabilities { get { return string.Join(", ", client.Capabilities); } }

        public void Connect() { client.Connect(); }
        public void Disconnect() { client.Disconnect(); }
        public void Dispose() { client.Dispose(); }
        public bool DirectoryExists(string path) { return client.DirectoryExists(path); }
        public string[] GetNameListing(string path) { return client.GetNameListing(path); }
        public FtpReply Execute(string command) { return new FtpReply(client.Execute(command)); }
        public void DeleteFile(string path) { client.DeleteFile(path); }
        public void DeleteDirectory(string path) { client.DeleteDirectory(path); }
        public Stream OpenRead(string path) { return new TransferStream(client, client.OpenRead(path)); }
        public Stream OpenWrite(string path) { return new TransferStream(client, client.OpenWrite(path)); }

        /// <summary>
        /// A data stream that, once closed, has read the server's final reply to the transfer, as
        /// the old library's did, so that the next command is not out of step.
        /// </summary>
        private class TransferStream : Stream
        {
            private readonly FluentFTP.FtpClient client;
            private Stream data;

            public TransferStream(FluentFTP.FtpClient client, Stream data)
            {
                this.client = client;
                this.data = data;
            }

            public override bool CanRead { get { return data.CanRead; } }
            public override bool CanSeek { get { return data.CanSeek; } }
            public override bool CanWrite { get { return data.CanWrite; } }
            public override long Length { get { return data.Length; } }
            public override long Position { get { return data.Position; } set { data.Position = value; } }
            public override void Flush() { data.Flush(); }
            public override int Read(byte[] buffer, int offset, int count) { return data.Read(buffer, offset, count); }
            public override long Seek(long offset, SeekOrigin origin) { return data.Seek(offset, origin); }
            public override void SetLength(long value) { data.SetLength(value); }
            public override void Write(byte[] buffer, int offset, int count) { data.Write(buffer, offset, count); }

            protected override void Dispose(bool disposing)
            {
                if (disposing && data != null)
                {
                    data.Dispose();
                    data = null;
                    client.GetReply();
                }
                base.Dispose(disposing);
            }
        }
    }

    public class FtpReply
    {
        private readonly FluentFTP.FtpReply reply;

        public FtpReply(FluentFTP.FtpReply reply) { this.reply = reply; }

        public bool Success { get { return reply.Success; } }
        internal FluentFTP.FtpReply Reply { get { return reply; } }
    }

    /// <summary>
    /// A failed reply, with the server's message.
    /// </summary>
    public class FtpCommandException : Exception
    {
        public FtpCommandException(FtpReply reply) : base(reply.Reply.ErrorMessage) { }
    }

    /// <summary>
    /// The listeners that every client's conversation with its server is written to.
    /// </summary>
    public static class FtpTrace
    {
        private static readonly List<TraceListener> listeners = new List<TraceListener>();

        public static void AddListener(TraceListener listener)
        {
            lock (listeners) listeners.Add(listener);
        }

        public static void RemoveListener(TraceListener listener)
        {
            lock (listeners) listeners.Remove(listener);
        }

        internal static void Write(FluentFTP.FtpTraceLevel level, string message)
        {
            lock (listeners)
                foreach (TraceListener listener in listeners)
                {
                    listener.WriteLine(message);
                    listener.Flush();
                }
        }
    }
}
