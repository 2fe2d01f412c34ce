/*
 * Signs blank PDFs with OxPDF, using certificates imported into the current user's store or a
 * PKCS#12 file, and checks the result with pdfsig and PdfSharp. Pdf and Pkcs12 write into a folder
 * owned by the test instance, which Dispose deletes. WithStoreCertificate wraps a test in a
 * certmgr import and afterwards removes the certificate and its key; WithExpiredFirst nests it to
 * put expired certificates ahead of a valid one. AssertSigned checks for a valid signature by the
 * expected signer, and for the field's page and rectangle. Failed signings must leave the file
 * byte for byte unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DNetHost;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using Xunit;

namespace DNetHost.Tests
{
    public class OxPDFTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dnethost-pdf-" + Guid.NewGuid().ToString("N"));

        public OxPDFTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static string Run(string program, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        private string Pdf(int pages)
        {
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".pdf");
            PdfDocument document = new PdfDocument();
            // Blank pages are enough, since the tests check where the signature field lands, not
            // the content.
            for (int i = 0; i < pages; i++)
                document.AddPage();
            document.Save(file);
            return file;
        }

        /// <summary>
        /// A self-signed RSA certificate for CN=name, with its key, in a PKCS#12 file (DER, which
        /// certmgr reads).
        /// </summary>
        private string Pkcs12(string name, DateTime notBefore, DateTime notAfter)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            // Mono's key store loses a key whose D, DP, DQ or InverseQ is shorter than it should be.
            AsymmetricCipherKeyPair pair;
            RsaPrivateCrtKeyParameters key;
            // With a 2048-bit modulus, the private exponent fills all 256 bytes only above 2040
            // bits, and DP, DQ and QInv fill 128 bytes only above 1016 bits; any key pair with a
            // shorter value is discarded and generated again.
            do
            {
                pair = keys.GenerateKeyPair();
                key = (RsaPrivateCrtKeyParameters)pair.Private;
            }
            while (key.Exponent.BitLength <= 2040 || new[] { key.DP, key.DQ, key.QInv }.Any(n => n.BitLength <= 1016));
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            // Issuer and subject are the same name and the certificate is signed with its own
            // private key, so it is self-signed as CN=name, the subject the tests look it up by.
            generator.SetIssuerDN(new X509Name("CN=" + name));
            generator.SetSubjectDN(new X509Name("CN=" + name));
            // The bounds are converted to UTC, so a window from yesterday to tomorrow is valid now
            // in any time zone.
            generator.SetNotBefore(notBefore.ToUniversalTime());
            generator.SetNotAfter(notAfter.ToUniversalTime());
            generator.SetPublicKey(pair.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            Pkcs12Store store = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
            store.SetKeyEntry(name, new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".p12");
            using (FileStream stream = File.Create(file))
                store.Save(stream, "secret".ToCharArray(), new SecureRandom());
            return file;
        }

        /// <summary>
        /// Imports the PKCS#12 into the user's store as a user does, with Mono's certmgr, runs the
        /// test, then removes the certificate and its key.
        /// </summary>
        private void WithStoreCertificate(string p12, Action test)
        {
            // Loading the certificate first gives an object to remove from the store and a public
            // key to find its key file by.
            X509Certificate2 certificate = new X509Certificate2(p12, "secret");
            // certmgr imports the certificate and its key into the current user's My store, the
            // one the cleanup below opens.
            Run("certmgr", "-add -c -p secret My " + p12);
            try
            {
                test();
            }
            finally
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
                store.Close();
                // certmgr keeps the key apart, in Mono's key pair folder.
                string modulus = Convert.ToBase64String(((RSA)certificate.PublicKey.Key).ExportParameters(false).Modulus);
                string keyPairs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
                foreach (string file in Directory.GetFiles(keyPairs).Where(f => File.ReadAllText(f).Contains(modulus)))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Adds expired certificates of the same name until the store lists one ahead of the
        /// valid one, as after a renewal.
        /// </summary>
        private void WithExpiredFirst(string name, Action test)
        {
            // Each level imports one more expired certificate, valid from ten days to one day ago,
            // and recurses while the store still lists a valid certificate first; each nested
            // finally removes its own certificate as the calls return.
            WithStoreCertificate(Pkcs12(name, DateTime.Now.AddDays(-10), DateTime.Now.AddDays(-1)), () =>
            {
                if (OxPDF.ReadMyCertificatesStore(name)[0].IsValidNow)
                    WithExpiredFirst(name, test);
                else
                    test();
            });
        }

        private static void AssertSigned(string pdf, string name, int page, string rectangle)
        {
            string report = Run("pdfsig", pdf);
            Assert.Contains("Signature is Valid.", report);
            Assert.Contains("Signer Certificate Common Name: " + name, report);
            PdfDocument document = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            // Finds the first annotation whose field type is /Sig and compares its 1-based page
            // and its /Rect as PdfSharp prints it; if none is found, the test fails.
            for (int i = 0; i < document.PageCount; i++)
                foreach (PdfAnnotation field in document.Pages[i].Annotations)
                    if (field.Elements.GetName("/FT") == "/Sig")
                    {
                        Assert.Equal(page, i + 1);
                        Assert.Equal(rectangle, field.Elements.GetArray("/Rect").ToString());
                        return;
                    }
            Assert.True(false, "no signature field");
        }

        [Fact]
        public void SignWithACertificateFromTheStore()
        {
            string name = "DNetHost Signer " + Guid.NewGuid().ToString("N");
            string pdf = Pdf(2);
            WithStoreCertificate(Pkcs12(name, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)), () =>
            {
                Assert.Equal("CN=" + name, OxPDF.ReadMyCertificatesStore(name)[0].SubjectDN.ToString());
                Assert.True(OxPDF.GetMyValidCertificate(name).HasPrivateKey);

                // Page 2 and corners (30, 40) and (200, 120) must put the field on the second page
                // at exactly those coordinates; "certificat.png" is passed as an image file name.
                new OxPDF().Sign(pdf, name, "", "", "", "certificat.png", 2, 30, 40, 200, 120, 0);
                AssertSigned(pdf, name, 2, "[ 30 40 200 120 ]");
                // Sign writes into the given file, so no copy with a -signed suffix may be left
                // beside it.
                Assert.False(File.Exists(pdf.Replace(".pdf", "-signed.pdf")));
            });
        }

        [Fact]
        public void SignWithTheValidCertificateOfARenewal()
        {
            string name = "DNetHost Renewed " + Guid.NewGuid().ToString("N");
            string pdf = Pdf(1);
            WithStoreCertificate(Pkcs12(name, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)), () => WithExpiredFirst(name, () =>
            {
                // With page and rectangle all zero, the field lands on page 1 at [20 20 150 80],
                // and the expired certificates listed first must be passed over for the valid one.
                new OxPDF().Sign(pdf, name, "", "", "", "", 0, 0, 0, 0, 0, 0);
                AssertSigned(pdf, name, 1, "[ 20 20 150 80 ]");
            }));
        }

        [Fact]
        public void Sign2WithAPkcs12FileAtTheRectangleThatSignLastStored()
        {
            string name = "DNetHost P12 " + Guid.NewGuid().ToString("N");
            string pdf = Pdf(1), p12 = Pkcs12(name, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
            // This Sign call names an unknown signer on a different PDF, yet the rectangle it is
            // given is the one Sign2 then uses.
            new OxPDF().Sign(Pdf(1), "No Such Signer", "", "", "", "", 1, 10, 15, 100, 50, 0);
            OxPDF.Sign2(pdf, p12, "secret", "Reason", "Contact", "Location");
            AssertSigned(pdf, name, 1, "[ 10 15 100 50 ]");
            // The PKCS#12 file is free again for the next signature.
            pdf = Pdf(1);
            OxPDF.Sign2(pdf, p12, "secret", "Reason", "Contact", "Location");
            AssertSigned(pdf, name, 1, "[ 10 15 100 50 ]");
        }

        [Fact]
        public void FailuresLeaveTheFileUnchanged()
        {
            string pdf = Pdf(1);
            byte[] before = File.ReadAllBytes(pdf);
            string expired = "DNetHost Expired " + Guid.NewGuid().ToString("N");
            WithStoreCertificate(Pkcs12(expired, DateTime.Now.AddDays(-10), DateTime.Now.AddDays(-1)), () =>
            {
                // The expired certificate is not returned as valid, so Sign under that name has
                // nothing to sign with.
                Assert.Null(OxPDF.GetMyValidCertificate(expired));
                new OxPDF().Sign(pdf, expired, "", "", "", "", 0, 0, 0, 0, 0, 0);
            });
            // An unknown name also returns without throwing and leaves the file as it was.
            new OxPDF().Sign(pdf, "No Such Signer " + Guid.NewGuid().ToString("N"), "", "", "", "", 0, 0, 0, 0, 0, 0);
            Assert.Equal(before, File.ReadAllBytes(pdf));

            string p12 = Pkcs12("DNetHost Wrong Password", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
            // A wrong PKCS#12 password does throw, yet the PDF must still be untouched afterwards.
            Assert.ThrowsAny<Exception>(() => OxPDF.Sign2(pdf, p12, "wrong", "", "", ""));
            Assert.Equal(before, File.ReadAllBytes(pdf));
        }
    }
}
