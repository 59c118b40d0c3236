// Stand-in for the vendor's Calsafen.RaySuite.Common.License library: the data of the licence display.
using System.Collections.Generic;
using System.Linq;

namespace Calsafen.RaySuite.Common.License.Controls
{
    /// <summary>
    /// The licence as the display shows it: whether there is one, and the product's visible rows,
    /// additional information and limitations. The licence objects are the program's own (null when
    /// there is no licence).
    /// </summary>
    public class LicenseViewModel
    {
        public LicenseViewModel(object license, object productLicense)
            : this(license, productLicense, null)
        {
        }

        public LicenseViewModel(object license, object productLicense, IProductDescriptor productDescriptor)
        {
            License = license;
            ProductLicense = productLicense;
            var lines = new List<string>();
            if (productDescriptor != null)
            {
                IEnumerable<LicenseItem> items = (productDescriptor.Details ?? new List<LicenseDetailItem>()).Cast<LicenseItem>()
                    .Concat(productDescriptor.Components ?? new List<LicenseComponentItem>())
                    .Concat(productDescriptor.Addons ?? new List<LicenseAddonItem>());
                lines.AddRange(items.Where(x => x.IsVisible).Select(x => x.ToString()));
                lines.AddRange((productDescriptor.AdditionalLicenseInfo ?? new List<System.Tuple<string, string>>()).Select(x => x.Item1 + ": " + x.Item2));
                lines.AddRange(productDescriptor.Limitations ?? new List<string>());
            }

            Lines = lines;
        }

        public object License { get; private set; }

        public object ProductLicense { get; private set; }

        public bool IsLicensed => License != null && ProductLicense != null;

        public string StateText => IsLicensed ? "Licensed" : "Not licensed";

        public IList<string> Lines { get; private set; }
    }
}
