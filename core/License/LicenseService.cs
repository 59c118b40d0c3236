using System;
using System.ComponentModel;
using System.Linq;
using Calsafen.LorraVo.License;
using Calsafen.RaySuite.Common.License.Enums;
using LorraVo.License.Model;
using LorraVo.License.Types;
using log4net;

namespace LorraVo.License
{
    /// <summary>
    /// The product's licence. A licence comes from the maker's licence store or from a floating licence server;
    /// neither holds one here (the server's stand-in refuses), so there is no licence and no term is licensed.
    /// </summary>
    public class LicenseService
    {
        /// <summary>The product's name in a licence.</summary>
        public const string ProductName = "LorraVo";

        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseService));

        private FloatingLicenseConfiguration configuration;
        private LicenseInfo license;
        private bool requested;

        private LicenseService()
        {
        }

        public static LicenseService Instance { get; } = new LicenseService();

        /// <summary>The product's licence: its terms and data; null without a licence.</summary>
        public ProductLicense LorraVoLicense => this.GetLicense()?.Products.FirstOrDefault(p => p.Product == ProductName);

        /// <summary>Takes the licence from a floating licence server from now on.</summary>
        public void SetLicenseConfiguration(FloatingLicenseConfiguration floatingConfiguration)
        {
            this.configuration = floatingConfiguration;
            this.requested = false;
        }

        /// <summary>The licence as last requested; null when there is none.</summary>
        public LicenseInfo GetLicense()
        {
            return this.GetLicense(null, false, false);
        }

        /// <summary>
        /// The licence; null when there is none. <paramref name="refresh"/> requests it again; with
        /// <paramref name="reportMissing"/> a missing licence is reported (logged; <paramref name="owner"/> is the window
        /// a licence dialog would belong to).
        /// </summary>
        public LicenseInfo GetLicense(object owner, bool reportMissing, bool refresh)
        {
            if (refresh || !this.requested)
            {
                // The maker's licence store is not part of this build: only a floating server can answer.
                this.license = this.configuration?.RequestLicense();
                this.requested = true;
            }
            if (this.license == null && reportMissing)
            {
                Log.Error("No valid licence of " + ProductName + " was found.");
            }
            return this.license;
        }

        /// <summary>Valid when the product's licence carries the term, else invalid.</summary>
        public LicenseState GetLicenseTerm(string term)
        {
            var productLicense = this.LorraVoLicense;
            return productLicense != null && productLicense.Terms.HasTerm(term) ? LicenseState.Valid : LicenseState.Invalid;
        }

        /// <summary>The value the product's licence gives the feature; the type's default without one.</summary>
        public T GetLicenseData<T>(string feature)
        {
            var productLicense = this.LorraVoLicense;
            if (productLicense == null || !productLicense.Data.TryGetValue(feature, out var value))
            {
                return default(T);
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}
