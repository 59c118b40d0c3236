using System.Collections.Generic;
using System.Linq;
using Calsafen.RaySuite.Common.License.Enums;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.License.Types;

namespace LorraVo.License
{
    /// <summary>
    /// The product editions, as the settings tell them from the licence terms.
    /// </summary>
    public enum LorraVoLicenseEdition
    {
        NoLicense,
        Demo,
        Professional,
        Viewer,
        Expert,
        Each
    }

    /// <summary>
    /// The edition term names.
    /// </summary>
    public static class ExtensionMethods
    {
        public const string ProfessionalLicenseTermName = "Professional";

        public const string ExpertLicenseTermName = "Expert";

        public const string ViewerLicenseTermName = "Viewer";
    }

    /// <summary>
    /// The feature term names.
    /// </summary>
    public static class Terms
    {
        public const string PowerShell = "PowerShell";

        public const string RayFlow = "RayFlow";

        public const string VirtualMachines = "VirtualMachines";

        public const string Signing = "Signing";
    }

    /// <summary>
    /// A licence term of the product, with its state in the current licence.
    /// </summary>
    public class LicenseTerm
    {
        private LicenseTerm(string name)
        {
            this.Name = name;
        }

        /// <summary>The product's terms: the editions and the features.</summary>
        public static IEnumerable<LicenseTerm> LicenseItems =>
            new[] { ExtensionMethods.ProfessionalLicenseTermName, ExtensionMethods.ExpertLicenseTermName, ExtensionMethods.ViewerLicenseTermName, Terms.PowerShell, Terms.RayFlow, Terms.VirtualMachines, Terms.Signing }
                .Select(name => new LicenseTerm(name));

        public string Name { get; }

        public string DisplayName => LocalizationHelper.GetLocalizedString("LorraVo", "LicenseTerm." + this.Name);

        public LicenseState LicenseState => LicenseService.Instance.GetLicenseTerm(this.Name);

        /// <summary>The licence carries the term.</summary>
        public bool IsEnabled => this.LicenseState != LicenseState.Invalid;

        public bool IsVisible => true;
    }
}

namespace LorraVo.License.Model
{
    /// <summary>
    /// A licence: the products it licenses.
    /// </summary>
    public class LicenseInfo
    {
        public List<ProductLicense> Products { get; } = new List<ProductLicense>();
    }
}

namespace LorraVo.License.Types
{
    /// <summary>
    /// One product's part of a licence: its terms and feature data.
    /// </summary>
    public class ProductLicense
    {
        public string Product { get; set; }

        public LicenseTerms Terms { get; } = new LicenseTerms();

        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The names of the terms a product licence carries.
    /// </summary>
    public class LicenseTerms : List<string>
    {
        public bool HasTerm(string name) => this.Contains(name);
    }
}
