// Stand-in for the vendor's Calsafen.RaySuite.Common.License library: the rows of the licence display.
using System;
using System.Collections.Generic;
using Calsafen.RaySuite.Common.License.Enums;

namespace Calsafen.RaySuite.Common.License.Controls
{
    /// <summary>
    /// What a product adds to the licence display.
    /// </summary>
    public interface IProductDescriptor
    {
        IList<Tuple<string, string>> AdditionalLicenseInfo { get; }

        IList<LicenseAddonItem> Addons { get; }

        IList<LicenseComponentItem> Components { get; }

        IList<LicenseDetailItem> Details { get; }

        IList<string> Limitations { get; }
    }

    /// <summary>
    /// A named licence row with an optional value, its state and whether it is shown.
    /// </summary>
    public abstract class LicenseItem
    {
        protected LicenseItem(string name, string value, LicenseState state, bool isVisible)
        {
            Name = name;
            Value = value;
            State = state;
            IsVisible = isVisible;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public LicenseState State { get; private set; }

        public bool IsVisible { get; private set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Value) ? Name + ": " + State : Name + ": " + Value + " (" + State + ")";
        }
    }

    public class LicenseAddonItem : LicenseItem
    {
        public LicenseAddonItem(string name, LicenseState state, bool isVisible)
            : base(name, null, state, isVisible)
        {
        }
    }

    public class LicenseComponentItem : LicenseItem
    {
        public LicenseComponentItem(string name, LicenseState state, bool isVisible)
            : base(name, null, state, isVisible)
        {
        }
    }

    public class LicenseDetailItem : LicenseItem
    {
        public LicenseDetailItem(string name, LicenseState state, bool isVisible)
            : base(name, null, state, isVisible)
        {
        }

        public LicenseDetailItem(string name, string value, LicenseState state, bool isVisible)
            : base(name, value, state, isVisible)
        {
        }
    }
}
