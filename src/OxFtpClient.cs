/*
 * Wraps a System.Net.FtpClient connection for COM clients. SetConnection must run first: it stores
 * host, port and credentials in an OxFtpProperties without connecting, and the other operations
 * return without effect until it has run. Results come back through the LastError string instead
 * of return values or exceptions: OK on success, the exception message on failure and, for
 * GetListing, the listing itself. Put and Get record the transfer as an FtpOperation on those
 * properties and pass them to a ProgressWindow shown modally over the host's active window.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.FtpClient;
using System.Runtime.InteropServices;

namespace DNetHost
{
    [ComVisible(true)]
    [ProgId("DNetHost.OxFtpClient")]
    [Guid("C973F5F8-4243-4A60-A69A-628B93848817")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IFtpClientEvents))]
    public class OxFtpClient : BaseDNetControl
    {
        /// <summary>
        /// Static, so one size is shared by every instance in the process; SetBufferSize changes it
        /// for all of them.
        /// </summary>
        public static int BUFFER_SIZE = 8192;
        /// <summary>
        /// Holds the most recent progress dialog, which is disposed once it closes.
        /// </summary>
        protected ProgressWindow gauge;

        /// <summary>
        /// Supplies the host's active window handle so the progress dialog can be owned by it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Les informations de connexion
        /// </summary> 
        protected OxFtpProperties FtpProperties;

        /// <summary>
        /// Splits "host:port" on ':', so "host:2121" gives host "host" and port 2121, while an
        /// unreadable port such as "host:abc" leaves 0, which keeps the client's default port. A
        /// new properties object replaces any earlier one, LastError included.
        /// </summary>
        public void SetConnection(string server, string user, string password)
        {
            int port = 0;
            if (server.Contains(":"))
            {
                String[] svr = server.Split(new char[] { ':' });
                server = svr[0];
                if (svr.Length > 1)
                    Int32.TryParse(svr[1], out port);
            }
            FtpProperties = new OxFtpProperties(server, user, password, port);
        }

        public String Capabilities 
        { 
            get
            {
                // Connects and disconnects on every read. Returns "Connection not initialised" before
                // SetConnection and "Unable to connect" when the client is still not connected.
                if (FtpProperties == null)
                    return ErrorMessage.NotInitialised;
                FtpProperties.Ftp.Connect();
                if (!FtpProperties.Ftp.IsConnected)
                    return "Unable to connect";
                String res = FtpProperties.Ftp.Capabilities.ToString();
                FtpProperties.Ftp.Disconnect();
                return res;
            }
        }

        public void SetBufferSize(int size)
        {
            // Zero or negative sizes are ignored.
            if (size > 0)
                BUFFER_SIZE = size;
        }

        /// <summary>
        /// Place un fichier sur le serveur
        /// </summary>
        /// <param name="file">Fichier dans le repertoire local</param>
        /// <param name="dest">Repertoire de destination</param>
        public void Put(String file, String dest, String text)
        {
            if (FtpProperties == null)
            {
                return;
            }
            try
            {
                // For a put, Src is the local file and Dst the remote directory.
                FtpProperties.Operation = new FtpOperation("put", file, dest, text);
                gauge = new ProgressWindow(FtpProperties);
                IntPtr hwnd = GetActiveWindow();
                // Wrapping the host's handle in a NativeWindow makes it usable as the dialog
                // owner, so the dialog stays in front of the host; the handle is released
                // afterwards so the wrapper stops tracking it.
                NativeWindow owner = new NativeWindow();
                owner.AssignHandle(hwnd);
                gauge.ShowDialog(owner);
                gauge.Dispose();
                owner.ReleaseHandle();
            }
            catch (Exception e)
            {
                FtpProperties.LastError = e.Message;
            }
            return;
        }

        /// <summary>
        /// Récupère un fichier du serveur
        /// </summary>
        /// <param name="file">Fichier dans le repertoire distant</param>
        /// <param name="dest">Repertoire de destination, local</param>
        public void Get(String file, String dest, String text)
        {
            if (FtpProperties == null)
            {
                return;
            }
            try
            {
                // For a get, Src is the remote file and Dst the local directory.
                FtpProperties.Operation = new FtpOperation("get", file, dest, text);
                gauge = new ProgressWindow(FtpProperties);
                IntPtr hwnd = GetActiveWindow();
                NativeWindow owner = new NativeWindow();
                owner.AssignHandle(hwnd);
                gauge.ShowDialog(owner);
                gauge.Dispose();
                owner.ReleaseHandle();
            }
            catch (Exception e)
            {
                FtpProperties.LastError = e.Message;
            }
        }

        /// <summary>
        /// Récupère la liste des fichiers du répertoire remote sur le serveur
        /// </summary>
        /// <param name="path">Le répertoire distant</param>
        public void GetListing(String path)
        {
            if (FtpProperties == null)
            {
                return;
            }
            try
            {
                if (!FtpProperties.Ftp.DirectoryExists(path))
                {
                    FtpProperties.LastError = ErrorMessage.NotFound;
                    return;
                }
                // Builds one line per entry, "D=" for directories and "F=" for anything else,
                // joined with Environment.NewLine: a folder holding subfolder a and file b.txt
                // yields "D=a" then "F=b.txt". Each entry costs a further DirectoryExists request,
                // and an empty folder leaves LastError as "".
                String res = "";
                foreach (String p in FtpProperties.Ftp.GetNameListing(path))
                {
                    if (res.Length > 0) res += Environment.NewLine;
                    if (FtpProperties.Ftp.DirectoryExists(p))
                        res += "D=" + p;
                    else
                        res += "F=" + p;
                }
                // The listing is handed back through LastError, where the caller reads it.
                FtpProperties.LastError = res;
            }
            catch (Exception e)
            {
                FtpProperties.LastError = e.Message;
            }
        }

        public void Disconnect()
        {
            try
            {
                if (FtpProperties != null)
                    FtpProperties.Ftp.Dispose();
                // Detaches the listener added by LogToFile and closes its file.
                if (traceListener != null)
                {
                    FtpTrace.RemoveListener(traceListener);
                    traceListener.Close();
                    traceListener = null;
                }
                if (FtpProperties != null)
                    FtpProperties.LastError = ErrorMessage.OK;
            }
            catch (Exception e)
            {
                FtpProperties.LastError = e.Message;
            }
        }

        public void Execute(String command)
        {
            if (FtpProperties == null)
            {
                return;
            }
            try
            {
                // An unsuccessful reply is rethrown as FtpCommandException so that its message
                // reaches LastError like any other failure.
                FtpReply reply = FtpProperties.Ftp.Execute(command);
                if (!reply.Success)
                    throw new FtpCommandException(reply);
                FtpProperties.LastError = ErrorMessage.OK;
            }
            catch (Exception e)
            {
                FtpProperties.LastError = e.Message;
            }
        }

        /// <summary>
        /// Supprime un fichier sur le serveur
        /// </summary>
        /// <param name="file">Le nom du fichier</param>
        public void DeleteFile(String file)
        {
            if (FtpProperties == null)
            {
                return;
            }
            try
            {
                FtpProperties.Ftp.DeleteFile(file);
                FtpProperties.LastError = ErrorMessage.OK;
            }   
            catch (Exception e)
            {
                FtpProperties.LastError = e.Message;
            }
        }

        /// <summary>
        /// Supprime un repertoire sur le serveur
        /// </summary>
        /// <param name="path">Le nom du répertoire</param>
        public void DeleteRep(String path)
        {
            if (FtpProperties == null)
            {
                return;
            }
            try
            {
                FtpProperties.Ftp.DeleteDirectory(path);
                FtpProperties.LastError = ErrorMessage.OK;
            }
            catch (Exception e)
            {
                FtpProperties.LastError = e.Message;
            }
        }

        public string LastError { get { return FtpProperties == null ? ErrorMessage.NotInitialised : FtpProperties.LastError; } }
        /// <summary>
        /// Returns 0 before SetConnection, 1 when not connected and 2 when connected. Reading it
        /// overwrites LastError with the matching text, so read LastError first to keep an earlier
        /// error or a listing.
        /// </summary>
        public int Status
        {
            get
            {
                if (FtpProperties == null)
                {
                    return 0;
                }
                if (FtpProperties.Ftp.IsConnected)
                {
                    FtpProperties.LastError = ErrorMessage.Connected;
                    return 2;
                }
                else
                {
                    FtpProperties.LastError = ErrorMessage.NotConnected;
                    return 1;
                }
            }
        }
        protected TextWriterTraceListener traceListener;

        /// <summary>
        /// Without a name the log goes to ftp.log, a relative path resolved against the process's
        /// current directory; the listener stays attached to FtpTrace until Disconnect removes it.
        /// </summary>
        public void LogToFile(String logFile)
        {
            if (String.IsNullOrEmpty(logFile))
                logFile = "ftp.log";
            traceListener = new TextWriterTraceListener(logFile);
            FtpTrace.AddListener(traceListener);
        }

        [Category("Action")]
        public event MessageEventHandler FtpMessage;

        /// <summary>
        /// This control is passed as the sender; the sender argument is not forwarded.
        /// </summary>
        protected void ThrowFtpMessage(Object sender, String msg)
        {
            if (FtpMessage != null) FtpMessage(this, msg);
        }

        /// <summary>
        /// Connection state shared between this control and its progress window: the client, the
        /// credentials, the pending operation and the last result text.
        /// </summary>
        public class OxFtpProperties
        {
            #region Properties

            public string User { get; set; }
            public string Password { get; set; }
            public int Port { get; set; }
            public String LastError { get; set; }
            public FtpClient Ftp { get; set; }
            public FtpOperation Operation { get; set; }
            #endregion

            /// <summary>
            /// A port of 0 leaves the client's default port in place, and LastError starts as OK.
            /// </summary>
            public OxFtpProperties(String server, String user, String password, int port = 0)
            {
                User = user;
                Password = password;
                LastError = "";
                Ftp = new FtpClient();
                Ftp.Host = server;
                if (port != 0) 
                    Ftp.Port = port;
                Ftp.Credentials = new NetworkCredential(User, Password);

                LastError = ErrorMessage.OK;
            }
        }
        /// <summary>
        /// Describes one requested operation; Put and Get use the four-argument form with Command
        /// "put" or "get".
        /// </summary>
        public class FtpOperation
        {
            #region Properties
            public String Src { get; set; }
            public String Dst { get; set; }
            public String Path { get; set; }
            public String Command { get; set; }
            public String Text { get; set; }
            #endregion

            public FtpOperation(String command, String src, String dest, String text)
            {
                Command = command;
                Src = src;
                Dst = dest;
                Text = text;
            }

            public FtpOperation(String command, String path)
            {
                Command = command;
                Path = path;
            }
        }

        /// <summary>
        /// Fixed texts that the control writes to LastError or returns from LastError and
        /// Capabilities.
        /// </summary>
        public static class ErrorMessage
        {
            public static String NotInitialised = "Connection not initialised";
            public static String NotConnected = "Not connected";
            public static String Connected = "Connected";
            public static String TransfertError = "Transfert error";
            public static String NotFound = "Not found";
            public static String Canceled = "Canceled";
            public static String OK = "OK";
        }
    }
}
