/*
 * Runs one FTP upload or download on a BackgroundWorker while the form shows its progress, and
 * records the outcome in the OxFtpProperties.LastError it was given. The transfer starts in the
 * constructor, so creating the window starts it. Progress and completion come back through
 * BackgroundWorker's events, and completion sets LastError and then closes the window. Cancel only
 * raises a flag, which the worker checks once per buffer.
 */
using static DNetHost.OxFtpClient;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace DNetHost
{
    public partial class ProgressWindow : Form
    {
        private BackgroundWorker bw = null;
        /// <summary>
        /// The same object reaches the worker as its argument; the click and completion handlers
        /// write its LastError.
        /// </summary>
        private volatile OxFtpProperties ftpProperties = null;

        #region Constructeur

        public ProgressWindow(OxFtpProperties oxftp)
        {
            InitializeComponent();

            this.ftpProperties = oxftp;
            // With no Text set, the label shows the command and source, e.g. "get /in/a.txt".
            if (String.IsNullOrEmpty(ftpProperties.Operation.Text))
                label.Text = ftpProperties.Operation.Command + " " + ftpProperties.Operation.Src;
            else
                label.Text = ftpProperties.Operation.Text;

            bw = new BackgroundWorker();
            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;

            // Only "put" uploads; any other command downloads.
            if (ftpProperties.Operation.Command == "put")
                bw.DoWork += new DoWorkEventHandler(PutTransfert);
            else
                bw.DoWork += new DoWorkEventHandler(GetTransfert);

            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // Because the worker starts here, the transfer can already be running before the form
            // is shown.
            bw.RunWorkerAsync(ftpProperties);
        }

        #endregion Constructeur

        #region Event

        /// <summary>
        /// Disabling the button stops repeat requests; LastError is set at once, but the completion
        /// handler overwrites it with the worker's actual result, so a transfer that ends before
        /// seeing the flag still reports OK.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            bw.CancelAsync();
            buttonCancel.Enabled = false;
            ftpProperties.LastError = ErrorMessage.Canceled;
        }

        #endregion Event

        #region BackGround méthodes

        /// <summary>
        /// Copies the local file Src to the server path Dst in BUFFER_SIZE chunks, reporting bytes
        /// written over the local file's length. Cancellation is checked after each read and before
        /// the write, so the chunk just read is not sent.
        /// </summary>
        private void PutTransfert(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;
            OxFtpProperties properties = (OxFtpProperties)e.Argument;

            Stream dst = null;
            Stream src = null;

            try
            {
                using (dst = properties.Ftp.OpenWrite(properties.Operation.Dst))
                {
                    src = new FileStream(properties.Operation.Src, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[OxFtpClient.BUFFER_SIZE];
                    int count = 0;

                    while ((count = src.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (bw.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }

                        dst.Write(buffer, 0, count);
                        bw.ReportProgress(ComputePourcent(dst.Position, src.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // The rethrown exception reaches bw_RunWorkerCompleted as e.Error.
                throw ex;
            }
            finally
            {
                if (src != null)
                    src.Close();
                if (dst != null)
                    dst.Close();
            }
        }
        /// <summary>
        /// Reverse of PutTransfert: reads the server path Src into the local file Dst, created or
        /// truncated, and measures progress as the local file's length over the server stream's
        /// length.
        /// </summary>
        private void GetTransfert(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;
            OxFtpProperties properties = (OxFtpProperties)e.Argument;

            Stream dst = null;
            Stream src = null;     

            try
            {
                using (src = properties.Ftp.OpenRead(properties.Operation.Src))
                {
                    dst = new FileStream(properties.Operation.Dst, FileMode.Create, FileAccess.Write);
                    byte[] buffer = new byte[OxFtpClient.BUFFER_SIZE];
                    int count = 0;

                    while ((count = src.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (bw.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }

                        dst.Write(buffer, 0, count);
                        bw.ReportProgress(ComputePourcent(dst.Length, src.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                if (src != null)
                    src.Close();
                if (dst != null)
                    dst.Close();
            }
        }

        /// <summary>
        /// Integer percentage clamped to 0..100; 512 of 2048 gives 51200 / 2048 = 25. A total of
        /// zero makes the long division throw DivideByZeroException.
        /// </summary>
        private int ComputePourcent(long value, long total)
        {
            value = ((value * 100) / total);

            if (value < 0)
                value = 0;

            if (value > 100)
                value = 100;

            return ((int)value);
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Cancellation is checked before the error, and success sets OK; LastError is settled
        /// before Close, so code waiting on the window sees the outcome once it closes.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                ftpProperties.LastError = ErrorMessage.Canceled;
            else if (e.Error != null)
                ftpProperties.LastError = ("Error: " + e.Error.Message);
            else
                ftpProperties.LastError = ErrorMessage.OK;

            Close();
        }

        #endregion BackGround méthodes
    }
}
