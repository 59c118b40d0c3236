// Stand-in for the vendor's Calsafen.RaySuite.Common library: the payload of a RayFlow sign-in.
namespace Calsafen.RaySuite.Common.Domain.Events
{
    /// <summary>
    /// Carries the encrypted password of a RayFlow sign-in.
    /// </summary>
    public class RayFlowAuthenticatedPayLoad
    {
        public RayFlowAuthenticatedPayLoad(string encryptedPassword)
        {
            this.EncryptedPassword = encryptedPassword;
        }

        public string EncryptedPassword { get; private set; }
    }
}
