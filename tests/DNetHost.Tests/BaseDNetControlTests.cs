/*
 * Checks that registration adds and removes a "Control" subkey and a CodeBase value under a
 * throwaway CLSID, that IObjectSafety reports no options and refuses any enabled option, and that
 * a browser with no document gives empty InnerHtml.
 */
using System;
using System.Reflection;
using DNetHost;
using Microsoft.Win32;
using Xunit;

namespace DNetHost.Tests
{
    public class BaseDNetControlTests
    {
        [Fact]
        public void RegisterThenUnregisterAddsAndRemovesControlAndCodeBase()
        {
            // A fresh GUID keeps the test away from any real class's key. InprocServer32 is
            // created first because the test expects CodeBase to be written there.
            string clsid = @"CLSID\{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            Registry.ClassesRoot.CreateSubKey(clsid + @"\InprocServer32").Close();
            try
            {
                // RegisterClass and UnregisterClass take the full key name with the hive prefix,
                // while the checks open the path relative to ClassesRoot.
                BaseDNetControl.RegisterClass(@"HKEY_CLASSES_ROOT\" + clsid);
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid))
                {
                    Assert.NotNull(key.OpenSubKey("Control"));
                    Assert.Equal(typeof(BaseDNetControl).Assembly.CodeBase, Registry.ClassesRoot.OpenSubKey(clsid + @"\InprocServer32").GetValue("CodeBase"));
                }

                BaseDNetControl.UnregisterClass(@"HKEY_CLASSES_ROOT\" + clsid);
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid))
                {
                    Assert.Null(key.OpenSubKey("Control"));
                    Assert.Null(Registry.ClassesRoot.OpenSubKey(clsid + @"\InprocServer32").GetValue("CodeBase"));
                }
            }
            finally
            {
                // The finally block removes the whole key even when an assertion fails, and
                // passing false stops the delete from throwing if the key is already gone.
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
            }
        }

        [Fact]
        public void ObjectSafetyReportsNoOptionsAndRefusesUntrustedOnes()
        {
            using (Calendrier control = new Calendrier())
            {
                IObjectSafety safety = control;
                Guid riid = Guid.NewGuid();
                int supported, enabled;
                // The interface id is random, which shows that the answer of 0 (S_OK) with no
                // supported or enabled options does not depend on the interface asked about.
                Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref riid, out supported, out enabled));
                Assert.Equal(0, supported);
                Assert.Equal(0, enabled);

                // The calls pass the mask first and the enabled options second. Mask 0, or mask 1
                // with option 2 enabled outside it, succeeds; an enabled bit inside the mask, as
                // in (1,1) or (3,2), gives E_FAIL (0x80004005).
                Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref riid, 0, 0));
                Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref riid, 1, 2));
                Assert.Equal(unchecked((int)0x80004005), safety.SetInterfaceSafetyOptions(ref riid, 1, 1));
                Assert.Equal(unchecked((int)0x80004005), safety.SetInterfaceSafetyOptions(ref riid, 3, 2));
            }
        }

        [Fact]
        public void BrowserWithoutDocumentGivesEmptyInnerHtml()
        {
            // With nothing navigated, InnerHtml is an empty string, not null.
            using (OXBrowser browser = new OXBrowser())
                Assert.Equal("", browser.InnerHtml);
        }
    }
}
