/*
 * Signs an existing PDF in place with a visible, detached CMS signature through iTextSharp. Sign
 * takes its key from the current user's Windows certificate store, matching by a CN substring,
 * while Sign2 loads key and chain from a PKCS#12 file with BouncyCastle. Both write a "-signed"
 * copy beside the source, then replace the source with it, and delete the copy if signing throws.
 * The static RectangleField is shared state: each Sign call overwrites it and Sign2 uses whatever
 * it last held.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace DNetHost
{
    [ComVisible(true)]
    [Guid("07CB8923-384E-4734-92EE-F5C65F1028B7")]
    [ProgId("DNetHost.OxPDF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class OxPDF : BaseDNetControl
    {
        /// <summary>
        /// Signature graphic that Sign loads when its image argument is null or empty.
        /// </summary>
        private static string ImageFileName = "certificat.png";

        /// <summary>
        /// Placement of the visible signature, in iText's lower-left x, lower-left y, upper-right
        /// x, upper-right y order; being static and reassigned by Sign, it carries over from one
        /// call to the next.
        /// </summary>
        private static Rectangle RectangleField = new Rectangle(150, 80, 20, 20);

        /// <summary>
        /// Returns without doing anything when the PDF is missing or the certificate name is null
        /// or empty; other empty text arguments get defaults, and npage 0 means page 1. If no
        /// currently valid certificate matches, the partial output is deleted and the source is
        /// left untouched.
        /// </summary>
        public void Sign(string pdfFileName, string myCertificateName, string reason, string contact, string location, string image, int npage, int x, int y, int l, int h, int options)
        {
            if (!File.Exists(pdfFileName)) return;

            if (myCertificateName == null || myCertificateName == "") return;

            if (string.IsNullOrEmpty(reason))
                reason = "Signature électronique";

            if (string.IsNullOrEmpty(contact))
                contact = myCertificateName;

            if (string.IsNullOrEmpty(location))
                location = "France";

            if (string.IsNullOrEmpty(image))
                image = ImageFileName;

            if (npage == 0)
                npage = 1;

            // For C:\docs\a.pdf this gives C:\docs\a-signed.pdf; the split is at the last dot in
            // the whole path, so the path must contain one.
            string targetPdfFileName = pdfFileName.Substring(0, pdfFileName.LastIndexOf('.')) + "-signed" +
                   pdfFileName.Substring(pdfFileName.LastIndexOf('.'));

            FileStream sout = null;
            try
            {
                PdfReader reader = new PdfReader(pdfFileName);
                sout = new FileStream(targetPdfFileName, FileMode.Create);

                // The '\0' version argument keeps the source PDF's version in the signed output.
                PdfStamper st = PdfStamper.CreateSignature(reader, sout, '\0');
                PdfSignatureAppearance sap = st.SignatureAppearance;

                sap.Reason = reason;
                sap.Contact = contact;
                sap.Location = location;
                sap.SignDate = DateTime.Now;

                // A zero in any of the four values falls back to the default box; otherwise l and
                // h become the lower-left corner and x and y the upper-right, so l=100, h=50,
                // x=250, y=120 gives a box 150 wide and 70 high.
                if ((x == 0) || (y == 0) || (l == 0) || (h == 0))
                {
                    RectangleField = new Rectangle(150, 80, 20, 20);
                }
                else
                    RectangleField = new Rectangle(l, h, x, y);

                sap.SetVisibleSignature(RectangleField, npage, null);

                sap.SignatureGraphic = iTextSharp.text.Image.GetInstance(image);

                // This chain is embedded in the signature. The signing key comes from the separate
                // lookup below, and both lookups match by the same CN substring; the chain is then cut
                // to start at the signing certificate.
                IList<X509Certificate> certs = ReadMyCertificatesStore(myCertificateName);

                // Takes the first matching certificate whose validity period contains the current
                // time; its private key does the signing, and a null result abandons the whole
                // operation.
                X509Certificate2 certX509 = GetMyValidCertificate(myCertificateName);

                if (certX509 == null)
                {
                    sout.Close();
                    File.Delete(targetPdfFileName);
                    return;
                }

                sap.Certificate = DotNetUtilities.FromX509Certificate(certX509);
                // ReadMyCertificatesStore concatenates the chains of every matching certificate,
                // so leading entries are dropped until the signing certificate heads the list:
                // with matches A and B and the key of B, [A, CA, B, CA] becomes [B, CA].
                while (!certs[0].Equals(sap.Certificate))
                    certs.RemoveAt(0);
                // Signs with the private key held with the Windows certificate, hashing with
                // SHA-256.
                IExternalSignature pks = new X509Certificate2Signature(certX509, "SHA256");

                // No CRL, OCSP or timestamp client is passed, and the size estimate 0 lets iText
                // choose how much space to reserve for the signature.
                MakeSignature.SignDetached(sap, pks, certs, null, null, null, 0, CryptoStandard.CMS);

                st.Close();

                // The signed copy replaces the original, so the caller's path ends up holding the
                // signed PDF.
                if (File.Exists(targetPdfFileName))
                {
                    File.Delete(pdfFileName);
                    File.Move(targetPdfFileName, pdfFileName);
                }
            }
            catch(Exception e)
            { 
                // sout is still null if PdfReader or the FileStream constructor threw; File.Delete
                // does nothing for a missing file, and the exception then goes on to the caller.
                if (sout != null)
                    sout.Close();
                File.Delete(targetPdfFileName);

                throw e;
            }
        }

        /// <summary>
        /// Same flow as Sign with the key from a PKCS#12 file: the first alias holding a private
        /// key entry is used, its certificate chain is embedded as stored, and the key is read as
        /// RSA private key parameters. It places the signature on page 1 at the current
        /// RectangleField, with no graphic and no explicit sign date.
        /// </summary>
        public static void Sign2(string pdfFileName, string certFileName, string certPassword, string reason, string contact, string location)
        {
            PdfReader pdfReader = new PdfReader(pdfFileName);
            string targetPdfFileName = pdfFileName.Substring(0, pdfFileName.LastIndexOf('.')) + "-signed" +
                   pdfFileName.Substring(pdfFileName.LastIndexOf('.'));
            FileStream certFile = new FileStream(certFileName, FileMode.Open);
            FileStream signPdfFile = new FileStream(targetPdfFileName, FileMode.Create);

            try
            {
                Pkcs12Store pk12 = new Pkcs12Store(certFile, certPassword.ToCharArray());
                certFile.Close();
                string alias = "";
                IList<X509Certificate> chain = new List<X509Certificate>();

                foreach (string a in pk12.Aliases)
                {
                    if (pk12.IsKeyEntry(a) && pk12.GetKey(a).Key.IsPrivate)
                    {
                        alias = a;
                        break;
                    }
                }

                AsymmetricKeyEntry ak = pk12.GetKey(alias);

                foreach (X509CertificateEntry c in pk12.GetCertificateChain(alias))
                {
                    chain.Add(c.Certificate);
                }

                RsaPrivateCrtKeyParameters parameters = ak.Key as RsaPrivateCrtKeyParameters;

                PdfStamper st = PdfStamper.CreateSignature(pdfReader, signPdfFile, '\0');
                PdfSignatureAppearance sap = st.SignatureAppearance;

                sap.Reason = reason;
                sap.Contact = contact;
                sap.Location = location;
                sap.SetVisibleSignature(RectangleField, 1, null);

                IExternalSignature pks = new PrivateKeySignature(parameters, "SHA-256");
                MakeSignature.SignDetached(sap, pks, chain, null, null, null, 0, CryptoStandard.CMS);

                st.Close();
                if (File.Exists(targetPdfFileName))
                {
                    File.Delete(pdfFileName);
                    File.Move(targetPdfFileName, pdfFileName);
                }
            }
            catch (Exception e)
            {
                // If the Pkcs12Store was built, the certificate stream is already closed, and
                // closing a FileStream a second time has no effect.
                certFile.Close();
                signPdfFile.Close();
                File.Delete(targetPdfFileName);

                throw e;
            }
        }

        /// <summary>
        /// Opens the current user's personal store read-only and, for each certificate whose
        /// subject contains "CN=" plus certName (every certificate when certName is null), builds
        /// its chain and appends all elements, leaf first, in BouncyCastle form. Because this is a
        /// substring match, "CN=Ann" also matches a subject with "CN=Anne".
        /// </summary>
        public static IList<X509Certificate> ReadMyCertificatesStore(string certName)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = store.Certificates;
            IList<X509Certificate> certificats = new List<X509Certificate>();

            foreach (X509Certificate2 certificat in coll)
            {
                if ((certName == null) || (certificat.Subject.IndexOf("CN=" + certName) != -1))
                {
                    X509Chain chain = new X509Chain();
                    // The chain's elements are added whether or not Build reports the chain as
                    // valid.
                    chain.Build(certificat);

                    foreach (X509ChainElement elem in chain.ChainElements)
                    {
                        certificats.Add(DotNetUtilities.FromX509Certificate(elem.Certificate));
                    }
                }
            }

            store.Close();

            return certificats;
        }

        /// <summary>
        /// Returns the first certificate in the current user's personal store whose subject
        /// contains "CN=" plus name (any when name is null) and whose NotBefore and NotAfter
        /// strictly enclose the current time, or null; the store is closed on both paths.
        /// </summary>
        public static X509Certificate2 GetMyValidCertificate(string name)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
           
            store.Open(OpenFlags.OpenExistingOnly);

            foreach (X509Certificate2 certificat in store.Certificates)
            {
                if ((name == null) || (certificat.Subject.IndexOf("CN=" + name) != -1))
                {
                    if ((DateTime.Now < certificat.NotAfter) && (DateTime.Now > certificat.NotBefore))
                    {
                        store.Close();
                        return certificat;
                    }
                }
            }

            store.Close();
            return null;
        }
    }
}
