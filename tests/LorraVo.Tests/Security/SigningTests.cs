/*
 * Tests key-pair checks, key-pair profiles and signed checklist files, with the config directory
 * pointed at a fresh temp folder for each test. NewKeyPair makes a self-signed RSA certificate
 * valid from a day before to a day after now, plus a password-encrypted PEM key. Profiles in
 * KeyPairService point at these files, and saving a checklist with the password signs it. The file
 * is then loaded under different settings for unsigned and untrusted checklists. Dispose clears
 * the overrides, discards pending profile changes and the checklist, and restores the previous
 * config directory before deleting the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Core.Services.Configuration;
using LorraVo.Core.Services.Security;
using Xunit;

namespace LorraVo.Tests.Security
{
    /// <summary>
    /// Key pairs, signing profiles and signed checklist files.
    /// </summary>
    [Collection("ChecklistService")]
    public class SigningTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("lorravo-signing-").FullName;
        /// <summary>
        /// Saved so Dispose can restore the shared setting that the constructor changes.
        /// </summary>
        private readonly string previousConfigDirectory = DirectoryHelper.ConfigDirectory;
        private readonly IChecklistService checklists = ChecklistService.Instance;
        private readonly IConfigurationService configuration = ConfigurationService.Instance;

        public SigningTests()
        {
            DirectoryHelper.ConfigDirectory = this.folder;
        }

        public void Dispose()
        {
            this.configuration.OverrideRejectUnsignedChecklist = null;
            this.configuration.OverrideRejectUntrustedCertificates = null;
            KeyPairService.Instance.DiscardChanges();
            this.checklists.DiscardCurrentChecklist();
            DirectoryHelper.ConfigDirectory = this.previousConfigDirectory;
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// NetworkCredential turns the plain text into a SecureString; the empty user name plays no
        /// part.
        /// </summary>
        private static SecureString Password(string text) => new NetworkCredential(string.Empty, text).SecurePassword;

        /// <summary>A self-signed certificate and its private key encrypted with "secret", as PEM texts.</summary>
        private static (string Certificate, string Key) NewKeyPair()
        {
            using (var rsa = RSA.Create(2048))
            using (var certificate = new CertificateRequest("CN=LorraVo test signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                       .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
            {
                // The private key is encrypted with AES-256-CBC, using SHA-256 and 1000 iterations
                // to derive the key from the password.
                var pbe = new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000);
                return (certificate.ExportCertificatePem(), rsa.ExportEncryptedPkcs8PrivateKeyPem("secret", pbe));
            }
        }

        private string NewChecklistFile()
        {
            var path = Path.Combine(this.folder, "Audit.rqct");
            ChecklistFactory.Instance.CreateNewChecklist(path);
            return path;
        }

        [Fact]
        public void AKeyPairIsValidOnlyWithItsPasswordAndItsOwnKey()
        {
            var pair = NewKeyPair();
            var crypto = CryptoService.Instance;

            // IsValidKeyPair returns an empty result for a valid pair and a non-empty one for a
            // wrong password or a key from another pair.
            Assert.Empty(crypto.IsValidKeyPair(pair.Certificate, pair.Key, Password("secret")));
            Assert.NotEmpty(crypto.IsValidKeyPair(pair.Certificate, pair.Key, Password("wrong")));
            Assert.NotEmpty(crypto.IsValidKeyPair(pair.Certificate, NewKeyPair().Key, Password("secret")));
        }

        [Fact]
        public void ProfilesStayPendingUntilSaved()
        {
            var keys = KeyPairService.Instance;
            var certificate = Path.Combine(this.folder, "signer.cer");
            File.WriteAllText(certificate, NewKeyPair().Certificate);
            keys.CreateProfile("Team");
            keys.LoadProfile("Team");
            keys.CertificatePath = certificate;
            // A path to a missing file throws FileNotFoundException; IsDirty is still true from
            // the certificate change.
            Assert.Throws<FileNotFoundException>(() => keys.PrivateKeyPath = Path.Combine(this.folder, "missing.pem"));
            Assert.True(keys.IsDirty);

            keys.SaveProfiles();
            Assert.False(keys.IsDirty);
            // Removing the current profile clears it only in memory: DiscardChanges brings back
            // the saved "Team" profile.
            keys.RemoveProfile("Team");
            Assert.Null(keys.CurrentProfile);

            keys.DiscardChanges();
            Assert.Equal("Team", keys.CurrentProfileName);
            Assert.Equal(certificate, keys.CurrentProfile.CertificateFullName());
            // Saved profiles land in KeyPairProfiles.json under the redirected config directory.
            Assert.True(File.Exists(Path.Combine(this.folder, "KeyPairProfiles.json")));
        }

        [Fact]
        public void ASignedChecklistLoadsWithItsCertificateAndAChangedOneCountsAsUnsigned()
        {
            var pair = NewKeyPair();
            var keys = KeyPairService.Instance;
            keys.CreateProfile("Signer");
            keys.LoadProfile("Signer");
            File.WriteAllText(Path.Combine(this.folder, "signer.cer"), pair.Certificate);
            File.WriteAllText(Path.Combine(this.folder, "signer.key"), pair.Key);
            keys.CertificatePath = Path.Combine(this.folder, "signer.cer");
            keys.PrivateKeyPath = Path.Combine(this.folder, "signer.key");

            var path = this.NewChecklistFile();
            this.checklists.Load(path);
            // A freshly created file carries no certificate.
            Assert.False(this.checklists.HasCertificate);
            var help = Path.Combine(this.folder, "manual.rtf");
            File.WriteAllText(help, @"{\rtf1 help}");
            // A help file is added before saving so the test can check, after reloading, that it
            // comes back.
            FileHelper.AddHelpFile(help);
            // Saving with the key's password signs the file with the current profile's pair, so
            // HasCertificate becomes true.
            this.checklists.SaveAs(path, false, true, Password("secret"));
            Assert.True(this.checklists.HasCertificate);

            this.configuration.OverrideRejectUnsignedChecklist = true;
            this.checklists.DiscardCurrentChecklist();
            this.checklists.Load(path);
            Assert.True(this.checklists.HasCertificate);
            // On load the embedded certificate is written to DirectoryHelper.CertificateFile, and
            // its thumbprint matches the signer's.
            Assert.Equal(X509Certificate2.CreateFromPem(pair.Certificate).Thumbprint, X509CertificateLoader.LoadCertificateFromFile(DirectoryHelper.CertificateFile).Thumbprint);
            Assert.True(FileHelper.HelpFileExists("manual.rtf"));
            Assert.False(CryptoService.Instance.HasCertificateValidChain(DirectoryHelper.CertificateFile));

            // The self-signed certificate is not trusted.
            this.configuration.OverrideRejectUntrustedCertificates = true;
            Assert.Throws<ChecklistLoadException>(() => this.checklists.Load(path));
            this.configuration.OverrideRejectUntrustedCertificates = false;

            // Editing the title after signing breaks the signature: with unsigned files rejected
            // the load fails, and once they are allowed the file loads with no certificate.
            File.WriteAllText(path, File.ReadAllText(path).Replace("Title=\"Audit\"", "Title=\"Changed\""));
            Assert.Throws<ChecklistLoadException>(() => this.checklists.Load(path));
            this.configuration.OverrideRejectUnsignedChecklist = false;
            this.checklists.Load(path);
            Assert.Equal("Changed", this.checklists.CurrentChecklist.Title);
            Assert.False(this.checklists.HasCertificate);
        }

        [Fact]
        public void AnUnsignedChecklistIsRejectedOnlyWhenTheSettingAsks()
        {
            var path = this.NewChecklistFile();
            this.configuration.OverrideRejectUnsignedChecklist = false;
            this.checklists.Load(path);

            this.configuration.OverrideRejectUnsignedChecklist = true;
            var exception = Assert.Throws<ChecklistLoadException>(() => this.checklists.Load(path));
            // The rejection of an unsigned file carries a SecurityException as its inner
            // exception.
            Assert.IsType<SecurityException>(exception.InnerException);
        }
    }
}
