// Stand-in for the vendor's RayCryptLib: the certificate chain check LorraVo calls, over X509Chain.
using System.Security.Cryptography.X509Certificates;

namespace RayCryptLib.Signing
{
    public static class CertificateHelper
    {
        /// <summary>
        /// True when the certificate chains up to a trusted root. Revocation is not checked:
        /// no revocation server can be reached offline.
        /// </summary>
        public static bool ValidateCertificateChain(X509Certificate2 certificate)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate);
            }
        }
    }
}
