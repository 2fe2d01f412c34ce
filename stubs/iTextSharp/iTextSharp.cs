// Stand-in for iTextSharp 5, the PDF library that OxPDF signs with and that no registry serves.
// Only the members that OxPDF calls are here. The PDF work is handed on to PDFsharp
// (DigitalSignatureHandler), the CMS signature on to BouncyCastle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using AlgorithmIdentifier = Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier;
using X509CertificateStructure = Org.BouncyCastle.Asn1.X509.X509CertificateStructure;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.Signatures;
using BcX509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace iTextSharp.text
{
    /// <summary>
    /// A box given by two opposite corners, in PDF units from the page's lower left.
    /// </summary>
    public class Rectangle
    {
        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Left = Math.Min(llx, urx);
            Right = Math.Max(llx, urx);
            Bottom = Math.Min(lly, ury);
            Top = Math.Max(lly, ury);
        }

        internal float Left { get; private set; }
        internal float Right { get; private set; }
        internal float Bottom { get; private set; }
        internal float Top { get; private set; }
    }

    public class Image
    {
        internal string Path { get; private set; }

        public static Image GetInstance(string filename)
        {
            string path = System.IO.Path.GetFullPath(filename);
            if (!File.Exists(path))
                throw new FileNotFoundException("Image not found: " + filename, filename);
            return new Image { Path = path };
        }
    }
}

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// Reads the whole file at once and does not keep it open.
    /// </summary>
    public class PdfReader
    {
        public PdfReader(string filename)
        {
            Content = File.ReadAllBytes(filename);
        }

        internal byte[] Content { get; private set; }
    }

    public class PdfStamper
    {
        private PdfStamper(PdfSignatureAppearance appearance)
        {
            SignatureAppearance = appearance;
        }

        public PdfSignatureAppearance SignatureAppearance { get; private set; }

        /// <summary>
        /// The signed document is written to os by MakeSignature.SignDetached.
        /// </summary>
        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion)
        {
            return new PdfStamper(new PdfSignatureAppearance(reader, os));
        }

        /// <summary>
        /// SignDetached has already written and closed the output.
        /// </summary>
        public void Close()
        {
        }
    }

    public class PdfSignatureAppearance
    {
        internal PdfSignatureAppearance(PdfReader reader, Stream output)
        {
            Reader = reader;
            Output = output;
            SignDate = DateTime.Now;
        }

        internal PdfReader Reader { get; private set; }
        internal Stream Output { get; private set; }
        internal Rectangle Rect { get; private set; }
        internal int Page { get; private set; }

        public string Reason { get; set; }
        public string Contact { get; set; }
        public string Location { get; set; }
        public DateTime SignDate { get; set; }
        public Image SignatureGraphic { get; set; }
        public BcX509Certificate Certificate { get; set; }

        /// <summary>
        /// page is numbered from 1.
        /// </summary>
        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName)
        {
            Rect = pageRect;
            Page = page;
        }
    }
}

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard { CMS }

    public interface ICrlClient { }
    public interface IOcspClient { }
    public interface ITSAClient { }

    public interface IExternalSignature
    {
        string GetHashAlgorithm();
        byte[] Sign(byte[] message);
    }

    /// <summary>
    /// Signs with a BouncyCastle RSA private key and the hash named ("SHA256", "SHA-256", ...).
    /// </summary>
    public class PrivateKeySignature : IExternalSignature
    {
        private readonly ICipherParameters privateKey;
        private readonly string hashAlgorithm;

        public PrivateKeySignature(ICipherParameters pk, string hashAlgorithm)
        {
            if (pk == null) throw new ArgumentNullException("pk");
            privateKey = pk;
            this.hashAlgorithm = hashAlgorithm;
        }

        public string GetHashAlgorithm()
        {
            return hashAlgorithm;
        }

        public byte[] Sign(byte[] message)
        {
            ISigner signer = SignerUtilities.GetSigner(hashAlgorithm + "withRSA");
            signer.Init(true, privateKey);
            signer.BlockUpdate(message, 0, message.Length);
            return signer.GenerateSignature();
        }
    }

    /// <summary>
    /// Signs with the private key of a certificate from the store.
    /// </summary>
    public class X509Certificate2Signature : PrivateKeySignature
    {
        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
            : base(DotNetUtilities.GetKeyPair(certificate.PrivateKey).Private, hashAlgorithm)
        {
        }
    }

    public static class MakeSignature
    {
        private const int DefaultSignatureSize = 8192;

        /// <summary>
        /// Writes the document with a visible signature field and a detached CMS signature over its
        /// byte ranges to the stamper's stream, and closes that stream.
        /// </summary>
        public static void SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<BcX509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITSAClient tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            PdfSharp.Pdf.PdfDocument document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(sap.Reader.Content), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify);
            DigitalSignatureOptions options = new DigitalSignatureOptions
            {
                Reason = sap.Reason,
                Location = sap.Location,
                ContactInfo = sap.Contact,
                PageIndex = sap.Page - 1,
                // PDFsharp takes the field's rectangle in PDF units from the page's lower left.
                Rectangle = new XRect(sap.Rect.Left, sap.Rect.Bottom, sap.Rect.Right - sap.Rect.Left, sap.Rect.Top - sap.Rect.Bottom),
                AppearanceHandler = new GraphicAppearance(sap.SignatureGraphic)
            };
            CmsSigner signer = new CmsSigner(externalSignature, chain.ToList(), sap.SignDate, estimatedSize > 0 ? estimatedSize : DefaultSignatureSize);
            DigitalSignatureHandler.ForDocument(document, signer, options);
            document.Save(sap.Output, true);
        }

        /// <summary>
        /// Draws the signature's image over the field, or nothing when it has none.
        /// </summary>
        private class GraphicAppearance : IAnnotationAppearanceHandler
        {
            private readonly Image graphic;

            public GraphicAppearance(Image graphic)
            {
                this.graphic = graphic;
            }

            public void DrawAppearance(XGraphics gfx, XRect rect)
            {
                if (graphic == null) return;
                using (XImage image = XImage.FromFile(graphic.Path))
                    gfx.DrawImage(image, rect);
            }
        }

        /// <summary>
        /// Builds the adbe.pkcs7.detached CMS: signed attributes content type, message digest and
        /// signing time, the chain embedded, the signature value from the IExternalSignature.
        /// </summary>
        private class CmsSigner : IDigitalSigner
        {
            private readonly IExternalSignature externalSignature;
            private readonly List<BcX509Certificate> chain;
            private readonly DateTime signDate;
            private readonly int size;

            public CmsSigner(IExternalSignature externalSignature, List<BcX509Certificate> chain, DateTime signDate, int size)
            {
                this.externalSignature = externalSignature;
                this.chain = chain;
                this.signDate = signDate;
                this.size = size;
            }

            public string CertificateName
            {
                get { return chain.Count == 0 ? "" : chain[0].SubjectDN.ToString(); }
            }

            public Task<int> GetSignatureSizeAsync()
            {
                return Task.FromResult(size);
            }

            public Task<byte[]> GetSignatureAsync(Stream stream)
            {
                // The ranged stream only answers one Read of its whole length.
                byte[] content = new byte[stream.Length];
                stream.Read(content, 0, content.Length);

                string hash = externalSignature.GetHashAlgorithm();
                AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(hash), DerNull.Instance);
                byte[] digest = DigestUtilities.CalculateDigest(hash, content);

                Asn1EncodableVector attributes = new Asn1EncodableVector(
                    new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
                    new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.SigningTime, new DerSet(new Time(signDate.ToUniversalTime()))),
                    new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(digest))));
                DerSet signedAttributes = new DerSet(attributes);
                byte[] signature = externalSignature.Sign(signedAttributes.GetEncoded(Asn1Encodable.Der));

                BcX509Certificate signerCertificate = chain[0];
                SignerInfo signerInfo = new SignerInfo(
                    new SignerIdentifier(new IssuerAndSerialNumber(signerCertificate.IssuerDN, signerCertificate.SerialNumber)),
                    digestAlgorithm, signedAttributes,
                    new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                    new DerOctetString(signature), null);
                Asn1EncodableVector certificates = new Asn1EncodableVector();
                foreach (BcX509Certificate certificate in chain)
                    certificates.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(certificate.GetEncoded())));
                SignedData signedData = new SignedData(new DerSet(digestAlgorithm), new ContentInfo(CmsObjectIdentifiers.Data, null),
                    new DerSet(certificates), null, new DerSet(signerInfo));
                return Task.FromResult(new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.Der));
            }
        }
    }
}
