/*
 * Base class for the COM-exposed WinForms controls in this namespace, giving them a default
 * layout, an IObjectSafety answer and COM registration hooks. The constructor calls the virtual
 * InitializeComponent, so a subclass that overrides it has its override run here, before the
 * subclass constructor body.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DNetHost
{
    [ProgId("prirara.BasednetControl")]
    [Guid("EAF0C7BA-4133-4744-BF19-9C9DF2314FFB")]
    [ComVisible(true)]
    public class BaseDNetControl : UserControl, IObjectSafety
    {
        private System.ComponentModel.Container components;
        public BaseDNetControl()
        {
            InitializeComponent();
        }

        protected virtual void InitializeComponent()
        {
            SuspendLayout();
            // 
            // BaseDNetControl
            // 
            Name = "BaseDNetControl";
            Size = new Size(1269, 415);
            ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region IObjectSafety

        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 1;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 2;

        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Reports no supported and no enabled safety options, whatever interface is asked about.
        /// </summary>
        int IObjectSafety.GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;
            return S_OK;
        }

        /// <summary>
        /// Fails when the caller asks to enable the untrusted-caller or untrusted-data bit: a mask
        /// of 3 with enabled 1 gives 1 &amp; 3 = 1, so E_FAIL. Any other request returns S_OK.
        /// </summary>
        int IObjectSafety.SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            if ((dwOptionSetMask & dwEnabledOptions & (INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA)) != 0)
                return E_FAIL;
            return S_OK;
        }
        #endregion

        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            StringBuilder k = new StringBuilder(key);
            // The key arrives as a full registry path, so the hive prefix is removed before
            // opening it under ClassesRoot.
            k.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(k.ToString(), true);
            // An empty Control subkey marks the class as an ActiveX control for hosts.
            rk.CreateSubKey("Control").Close();
            RegistryKey ctrl = rk.OpenSubKey("InprocServer32", true);
            ctrl.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            ctrl.Close();
            rk.Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            StringBuilder k = new StringBuilder(key);
            k.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(k.ToString(), true);
            // Passing false means a missing subkey or value raises no error here.
            rk.DeleteSubKey("Control", false);
            RegistryKey ctrl = rk.OpenSubKey("InprocServer32", true);
            ctrl.DeleteValue("CodeBase", false);
            ctrl.Close();
            rk.Close();
        }
    }
}
