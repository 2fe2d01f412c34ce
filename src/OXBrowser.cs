/*
 * Hosts a WebBrowser that fills the control, so a COM client can load a page with Navigate and
 * read the markup of the element named "result" through InnerHtml. DocumentCompleted tells the
 * client, with no arguments, that the browser has finished loading a document.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DNetHost
{
    [ProgId("DNetHost.OxBrowser")]
    [Guid("DA899127-F7AF-4192-A0A6-5744ED26F695")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IOxBrowserCOMEvents))]
    public class OXBrowser : BaseDNetControl
    {
        public OXBrowser()
        {
            InitializeComponent();
        }

        private System.Windows.Forms.WebBrowser webBrowser1;
        private IContainer components;

        public void Navigate(string url)
        {
            webBrowser1.Navigate(url);
        }

        /// <summary>
        /// Returns "" when no document is loaded, the element's inner markup when the body holds an
        /// element whose id or name is "result", null when it holds none, and "Exception!" if any
        /// step throws, for example when the body is missing.
        /// </summary>
        public string InnerHtml
        {
            get
            {
                try
                {
                    if (webBrowser1.Document == null) return "";
                    HtmlElement element = webBrowser1.Document.Body.All["result"];
                    if (element != null)
                        return element.InnerHtml;
                }
                catch
                {
                    return "Exception!";
                }
                return null;
            }
        }

        public void Suspend_Layout()
        {
            SuspendLayout();
        }

        public void Resume_Layout(int force)
        {
            // A nonzero force performs any pending layout at once.
            ResumeLayout(force != 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected void InitializeComponent()
        {
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(100, 100);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(484, 545);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 
            // OXBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser1);
            this.Name = "OXBrowser";
            this.Size = new System.Drawing.Size(181, 155);
            this.ResumeLayout(false);
        }

        [Category("Action")]
        public event DocumentCompletedEventHandler DocumentCompleted;
        void webBrowser1_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            OnDocumentCompleted(sender, e);
        }

        protected void OnDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (DocumentCompleted != null) DocumentCompleted();
        }
    }
}
