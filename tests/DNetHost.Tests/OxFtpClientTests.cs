/*
 * Runs OxFtpClient against a live FTP server in a child process and checks its Status codes,
 * LastError strings, chunked transfers, cancelling from its progress dialog, raw commands and
 * logging. FtpServer is a class fixture, so one server and its root folder serve every test here,
 * and tests inspect the server's files directly through Root. Client only calls SetConnection, so
 * the connection opens on the first operation. The failures checked here are reported through
 * LastError rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DNetHost;
using Xunit;

namespace DNetHost.Tests
{
    /// <summary>
    /// A real FTP server (Debian's pyftpdlib) on a free loopback port, serving a temporary folder,
    /// its transfers held to 2 MB/s as over a network, so that the dialog's Annuler can be clicked.
    /// </summary>
    public class FtpServer : IDisposable
    {
        /// <summary>
        /// The Python program registers one user with full permissions, rooted at the folder passed
        /// as its second argument, listens on loopback at the port passed first, and caps data
        /// reads and writes at 2 * 1024 * 1024 bytes per second.
        /// </summary>
        private const string Script = "import sys; from pyftpdlib import authorizers, handlers, servers; "
            + "a = authorizers.DummyAuthorizer(); a.add_user('user', 'secret', sys.argv[2], perm='elradfmwMT'); "
            + "h = handlers.FTPHandler; h.authorizer = a; h.dtp_handler = handlers.ThrottledDTPHandler; "
            + "h.dtp_handler.read_limit = h.dtp_handler.write_limit = 2 * 1024 * 1024; "
            + "servers.FTPServer(('127.0.0.1', int(sys.argv[1])), h).serve_forever()";

        public readonly string Root = Path.Combine(Path.GetTempPath(), "dnethost-ftp-" + Guid.NewGuid().ToString("N"));
        public readonly string Server;
        private readonly Process process;

        public FtpServer()
        {
            Directory.CreateDirectory(Root);
            // Binding port 0 lets the system pick a free port, which is released at once for the
            // server to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Server = "127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"" + Script + "\" " + port + " " + Root)
                { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is redirected and drained by an empty handler, so the child's output
            // cannot fill the pipe and stall it.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // Tries a plain TCP connection up to 100 times, 100 ms apart, giving the server about
            // ten seconds to listen before the constructor throws.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("The FTP server did not start");
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }

    public class OxFtpClientTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer server;

        public OxFtpClientTests(FtpServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// The tests show Status 1 and "Not connected" after this, until a command actually runs.
        /// </summary>
        private OxFtpClient Client(string password = "secret")
        {
            OxFtpClient ftp = new OxFtpClient();
            ftp.SetConnection(server.Server, "user", password);
            return ftp;
        }

        private static string LocalFile(int length)
        {
            string file = Path.GetTempFileName();
            byte[] data = new byte[length];
            // Seeding with the length makes the contents repeatable for a given size.
            new Random(length).NextBytes(data);
            File.WriteAllBytes(file, data);
            return file;
        }

        [Fact]
        public void StatusAndCapabilities()
        {
            OxFtpClient ftp = Client();
            // Status is 0 before SetConnection, 1 after it and 2 once a command has connected;
            // Capabilities can be read while still at 1.
            Assert.Equal(1, ftp.Status);
            Assert.Equal("Not connected", ftp.LastError);
            Assert.Contains("SIZE", ftp.Capabilities.Split(new[] { ", " }, StringSplitOptions.None));
            ftp.Execute("NOOP");
            Assert.Equal(2, ftp.Status);
            Assert.Equal("Connected", ftp.LastError);
            ftp.Disconnect();
        }

        [Fact]
        public void PutListAndGetInChunks()
        {
            string local = LocalFile(50000), back = local + ".back";
            OxFtpClient ftp = Client();
            // With 4096-byte chunks the 50000-byte file goes in 13 pieces, 12 full ones totalling
            // 49152 bytes and a last one of 848, so a short final chunk is exercised both ways.
            ftp.SetBufferSize(4096);
            ftp.Put(local, "chunks.bin", "");
            Assert.Equal("OK", ftp.LastError);
            ftp.GetListing("/");
            // GetListing leaves its result in LastError, one entry per line, with files prefixed
            // by F=.
            Assert.Contains("F=chunks.bin", ftp.LastError.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            ftp.Get("chunks.bin", back, "");
            Assert.Equal("OK", ftp.LastError);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(back));
            ftp.Disconnect();
            File.Delete(local);
            File.Delete(back);
        }

        /// <summary>
        /// Annuler closes the dialog at once; the transfer stops at its next chunk, so the server
        /// keeps a part of the file.
        /// </summary>
        [Fact]
        public void AnnulerCancelsTheTransfer()
        {
            string local = LocalFile(8000000);
            string remote = Path.Combine(server.Root, "cancelled.bin");
            OxFtpClient ftp = Client();
            ftp.SetBufferSize(8192);
            // A WinForms timer ticks on the UI thread, so it can fire only while Put keeps pumping
            // messages during the transfer.
            System.Windows.Forms.Timer click = new System.Windows.Forms.Timer { Interval = 50 };
            click.Tick += (s, e) =>
            {
                // Waits until the progress bar has moved past zero so the cancel lands
                // mid-transfer, and stops the timer before clicking so it cannot click twice.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is ProgressWindow).ToList())
                    if (((ProgressBar)form.Controls["progressBar"]).Value > 0)
                    {
                        click.Stop();
                        ((Button)form.Controls["buttonCancel"]).PerformClick();
                    }
            };
            click.Start();
            ftp.Put(local, "cancelled.bin", "");
            Assert.Equal("Canceled", ftp.LastError);

            // At the server's rate the 8,000,000 bytes take about 3.8 seconds, so cancelling early
            // leaves a partial file. The loop reads its size roughly every 200 ms while pumping
            // messages and stops once two reads agree or after 50 rounds; the -1 start forces one
            // read. The file must already exist, or FileInfo.Length throws.
            long length = -1;
            for (int i = 0; i < 50 && length != new FileInfo(remote).Length; i++)
            {
                length = new FileInfo(remote).Length;
                for (int j = 0; j < 10; j++) { Application.DoEvents(); Thread.Sleep(20); }
            }
            Assert.InRange(length, 1, 8000000 - 1);
            Assert.Equal("Canceled", ftp.LastError);
            ftp.Disconnect();
            File.Delete(local);
        }

        [Fact]
        public void ExecuteDeleteFileAndDeleteRep()
        {
            File.WriteAllText(Path.Combine(server.Root, "gone.txt"), "x");
            OxFtpClient ftp = Client();
            ftp.Execute("MKD made");
            Assert.Equal("OK", ftp.LastError);
            ftp.GetListing("made");
            Assert.Equal("", ftp.LastError);
            ftp.DeleteRep("made");
            Assert.Equal("OK", ftp.LastError);
            ftp.DeleteFile("gone.txt");
            Assert.Equal("OK", ftp.LastError);
            Assert.False(Directory.Exists(Path.Combine(server.Root, "made")));
            Assert.False(File.Exists(Path.Combine(server.Root, "gone.txt")));
            ftp.Disconnect();
        }

        [Fact]
        public void LogToFileWritesTheConversationUntilDisconnect()
        {
            string log = Path.GetTempFileName();
            OxFtpClient ftp = Client();
            ftp.LogToFile(log);
            ftp.Execute("NOOP");
            ftp.Disconnect();
            Assert.Equal("OK", ftp.LastError);
            Assert.Equal(1, ftp.Status);
            string text = File.ReadAllText(log);
            Assert.Contains("USER user", text);
            Assert.Contains("NOOP", text);
            File.Delete(log);
        }

        [Fact]
        public void ErrorsReachLastError()
        {
            // Without SetConnection every operation leaves "Connection not initialised" in
            // LastError and none of them throws; Capabilities returns the same text.
            OxFtpClient ftp = new OxFtpClient();
            Assert.Equal(0, ftp.Status);
            Assert.Equal("Connection not initialised", ftp.LastError);
            Assert.Equal("Connection not initialised", ftp.Capabilities);
            ftp.Put("a", "a", "");
            ftp.Get("a", "a", "");
            ftp.GetListing("/");
            ftp.Execute("NOOP");
            ftp.DeleteFile("a");
            ftp.DeleteRep("a");
            ftp.Disconnect();
            Assert.Equal("Connection not initialised", ftp.LastError);

            // A wrong password only surfaces at the first command, as an authentication message
            // inside LastError.
            ftp = Client("wrong");
            ftp.Execute("NOOP");
            Assert.Contains("Authentication failed", ftp.LastError);

            ftp = Client();
            ftp.Execute("BOGUS");
            Assert.Contains("not understood", ftp.LastError);
            ftp.GetListing("missing");
            Assert.Equal("Not found", ftp.LastError);
            ftp.Get("missing.bin", Path.GetTempFileName(), "");
            Assert.StartsWith("Error: ", ftp.LastError);
            ftp.Disconnect();
        }
    }
}
