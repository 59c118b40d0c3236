using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Core.Services.Configuration;
using RayCryptLib.Signing;
using log4net;

namespace LorraVo.Core.Services.Security
{
    /// <summary>
    /// Certificates, key pairs and the signature of checklist files.
    /// </summary>
    public interface ICryptoService
    {
        /// <summary>The certificate file reads and chains up to a trusted root.</summary>
        bool HasCertificateValidChain(string certificateFile);

        /// <summary>Empty when the PEM private key opens with the password and belongs to the PEM certificate; else the reason.</summary>
        string IsValidKeyPair(string certificate, string privateKey, SecureString password);

        /// <summary>Signs the checklist document (enveloped XML signature with the certificate) with the current signing profile.</summary>
        void SignChecklist(XmlDocument checklist, SecureString password);

        /// <summary>
        /// The certificate of the checklist's valid signature; null when unsigned or the signature does not match.
        /// Throws when the settings reject an unsigned checklist or an untrusted certificate.
        /// </summary>
        X509Certificate2 CheckChecklistSignature(XmlDocument checklist);

        /// <summary>Opens the certificate file in the system's certificate viewer until it is closed.</summary>
        void ShowCertificate(string certificateFile);
    }

    public class CryptoService : ICryptoService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoService));

        private CryptoService()
        {
        }

        public static ICryptoService Instance { get; } = new CryptoService();

        public bool HasCertificateValidChain(string certificateFile)
        {
            try
            {
                using (var certificate = X509CertificateLoader.LoadCertificateFromFile(certificateFile))
                {
                    return CertificateHelper.ValidateCertificateChain(certificate);
                }
            }
            catch (CryptographicException ex)
            {
                Log.Debug("Certificate unreadable: " + certificateFile, ex);
                return false;
            }
        }

        public string IsValidKeyPair(string certificate, string privateKey, SecureString password)
        {
            try
            {
                using (var x509 = X509Certificate2.CreateFromPem(certificate))
                using (OpenKey(x509, privateKey, password))
                {
                    return string.Empty;
                }
            }
            catch (CryptographicException ex)
            {
                return ex.Message;
            }
        }

        public void SignChecklist(XmlDocument checklist, SecureString password)
        {
            var profile = KeyPairService.Instance.CurrentProfile ?? throw new InvalidOperationException(Text("SigningProfileMissing"));
            using (var certificate = X509CertificateLoader.LoadCertificateFromFile(profile.CertificateFullName()))
            using (var key = OpenKey(certificate, File.ReadAllText(profile.PrivateKeyFullName()), password))
            {
                var signedXml = new SignedXml(checklist) { SigningKey = key, KeyInfo = new KeyInfo() };
                var reference = new Reference(string.Empty);
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
                signedXml.ComputeSignature();
                checklist.DocumentElement.AppendChild(checklist.ImportNode(signedXml.GetXml(), true));
            }
        }

        public X509Certificate2 CheckChecklistSignature(XmlDocument checklist)
        {
            X509Certificate2 certificate = null;
            var signature = checklist.DocumentElement["Signature", SignedXml.XmlDsigNamespaceUrl];
            if (signature != null)
            {
                var signedXml = new SignedXml(checklist);
                signedXml.LoadXml(signature);
                certificate = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.OfType<X509Certificate2>()).FirstOrDefault();
                // Only a signature over the whole document signs the checklist.
                var wholeDocument = signedXml.SignedInfo.References.Count == 1 && ((Reference)signedXml.SignedInfo.References[0]).Uri == string.Empty;
                if (certificate != null && !(wholeDocument && signedXml.CheckSignature(certificate, true)))
                {
                    Log.Warn("The checklist's signature does not match its content; it counts as unsigned.");
                    certificate = null;
                }
            }
            var configuration = ConfigurationService.Instance;
            if (certificate == null && configuration.RejectUnsignedChecklist)
            {
                throw new SecurityException(Text("ChecklistUnsigned"));
            }
            if (certificate != null && configuration.RejectUntrustedCertificates && !CertificateHelper.ValidateCertificateChain(certificate))
            {
                throw new SecurityException(Text("ChecklistCertificateUntrusted"));
            }
            return certificate;
        }

        public void ShowCertificate(string certificateFile)
        {
            Process.Start(new ProcessStartInfo(certificateFile) { UseShellExecute = true })?.WaitForExit();
        }

        /// <summary>
        /// The PEM private key (encrypted with the password, or plain); throws with the reason when it does not open or
        /// does not belong to the certificate.
        /// </summary>
        private static RSA OpenKey(X509Certificate2 certificate, string privateKey, SecureString password)
        {
            var key = RSA.Create();
            try
            {
                if (privateKey.Contains("ENCRYPTED PRIVATE KEY"))
                {
                    key.ImportFromEncryptedPem(privateKey, new NetworkCredential(string.Empty, password).Password);
                }
                else
                {
                    key.ImportFromPem(privateKey);
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
            {
                key.Dispose();
                throw new CryptographicException(Text("PrivateKeyUnreadable"), ex);
            }
            using (var publicKey = certificate.GetRSAPublicKey())
            {
                if (publicKey == null || !publicKey.ExportSubjectPublicKeyInfo().SequenceEqual(key.ExportSubjectPublicKeyInfo()))
                {
                    key.Dispose();
                    throw new CryptographicException(Text("PrivateKeyNotOfCertificate"));
                }
            }
            return key;
        }

        private static string Text(string key)
        {
            return LocalizationHelper.GetLocalizedString("LorraVo", key);
        }
    }
}
