/*
 * Builds the control or client named by the first argument, attaches console printers to its
 * events, calls its methods with the remaining arguments and then either runs it on a form through
 * Show or, for ftp, sign and sign2, finishes without one. Missing arguments, an unknown control
 * and an unknown ftp verb all give exit code 2; any other path that returns gives 0.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DNetHost;

namespace Host
{
    /// <summary>
    /// Plays the part of a COM host: creates the control named by the first argument, hosts it on
    /// a form when it has a face, calls its methods with the arguments given and prints its events
    /// and LastError.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms controls and Application.Run need the main thread to be in a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments, the usage lines are printed and the exit code is 2, the same code
            // an unknown control gives.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Host.exe calendar [date] [bolded dates] | gantt [image file] | browser URL");
                Console.WriteLine("       Host.exe ftp SERVER USER PASSWORD status|capabilities|list PATH|put LOCAL REMOTE|get REMOTE LOCAL|exec COMMAND|delete FILE|rmdir PATH");
                Console.WriteLine("       Host.exe sign PDF CERTNAME [IMAGE] | sign2 PDF P12FILE PASSWORD");
                return 2;
            }
            switch (args[0])
            {
                case "calendar":
                    Calendrier calendar = new Calendrier();
                    // The handlers are attached before SetDate so that the DateChanged event
                    // raised by setting the date is printed too.
                    calendar.DateSelected += d => Console.WriteLine("DateSelected " + d);
                    calendar.DateChanged += d => Console.WriteLine("DateChanged " + d);
                    if (args.Length > 1) calendar.SetDate(args[1]);
                    if (args.Length > 2) calendar.AddBoldedDates(args[2]);
                    Show(calendar);
                    break;
                case "gantt":
                    GanttChartControl gantt = new GanttChartControl();
                    gantt.BarChanged += i => Console.WriteLine("BarChanged " + i);
                    gantt.SetTitle("DNetHost");
                    gantt.Test();
                    if (args.Length > 1)
                    {
                        // The image format comes from the file's extension without its dot, so
                        // "chart.png" gives "png".
                        gantt.SaveAsImage(args[1], Path.GetExtension(args[1]).TrimStart('.'));
                        Console.WriteLine("Saved " + args[1]);
                    }
                    Show(gantt);
                    break;
                case "browser":
                    OXBrowser browser = new OXBrowser();
                    // InnerHtml is read when the event fires, so the printout is the loaded
                    // document rather than the value at the time the handler was attached.
                    browser.DocumentCompleted += () => Console.WriteLine("DocumentCompleted " + browser.InnerHtml);
                    browser.Navigate(args[1]);
                    Show(browser);
                    break;
                case "ftp":
                    return Ftp(args);
                case "sign":
                    // The fourth argument is optional and is passed as an empty string when it is
                    // absent; the remaining arguments are fixed.
                    new OxPDF().Sign(args[1], args[2], "", "", "", args.Length > 3 ? args[3] : "", 0, 0, 0, 0, 0, 0);
                    Console.WriteLine("Signed " + args[1]);
                    break;
                case "sign2":
                    OxPDF.Sign2(args[1], args[2], args[3], "", "", "");
                    Console.WriteLine("Signed " + args[1]);
                    break;
                default:
                    Console.WriteLine("Unknown control: " + args[0]);
                    return 2;
            }
            // Application.Run in Show blocks until the form is closed, so the form-based cases
            // reach this line only after the window is shut.
            return 0;
        }

        /// <summary>
        /// ClientSize is copied before docking, so the form opens at the control's own size; after
        /// that, DockStyle.Fill makes the control follow the form's size.
        /// </summary>
        static void Show(Control control)
        {
            Form form = new Form();
            form.Text = "Host - " + control.GetType().Name;
            form.ClientSize = control.Size;
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            Application.Run(form);
        }

        /// <summary>
        /// Arguments 1 to 3 are the connection settings, argument 4 is the verb and arguments 5 and
        /// 6 are its operands. LastError is printed and Disconnect is called only after a known
        /// verb; an unknown verb returns 2 before either.
        /// </summary>
        static int Ftp(string[] args)
        {
            OxFtpClient ftp = new OxFtpClient();
            // The handler is attached before SetConnection, so every FtpMessage the client raises
            // from then on is printed.
            ftp.FtpMessage += (sender, text) => Console.WriteLine("FtpMessage " + text);
            ftp.SetConnection(args[1], args[2], args[3]);
            switch (args[4])
            {
                case "status": Console.WriteLine("Status " + ftp.Status); break;
                case "capabilities": Console.WriteLine("Capabilities " + ftp.Capabilities); break;
                case "list": ftp.GetListing(args[5]); break;
                case "put": ftp.Put(args[5], args[6], ""); break;
                case "get": ftp.Get(args[5], args[6], ""); break;
                case "exec": ftp.Execute(args[5]); break;
                case "delete": ftp.DeleteFile(args[5]); break;
                case "rmdir": ftp.DeleteRep(args[5]); break;
                default: Console.WriteLine("Unknown verb: " + args[4]); return 2;
            }
            Console.WriteLine("LastError " + ftp.LastError);
            ftp.Disconnect();
            return 0;
        }
    }
}
