/*
 * Pairs a number with a display name and prompt text. Two states are equal only when all three
 * values match, with ordinal text comparison, and ToString shows the name.
 */
using System;
namespace Lorvirix.Licensing
{
    [Preserve]
    internal sealed class LicenseState
	{
		public static readonly LicenseState Ok = new LicenseState(0, Resource.OK, Resource.OKPromt);
        private readonly int intValue;
        private readonly String fullName;
        private readonly String promt;
        
		public LicenseState(int value, String fullname, String promt)
        {
            this.intValue = value;
            // Null texts become empty strings, so Equals and GetHashCode can use them without null
            // checks.
            this.fullName = fullname ?? String.Empty;
            this.promt = promt ?? String.Empty;
		}
        public override Boolean Equals(Object other)
        {
            LicenseState o = other as LicenseState;
			if (o != null)
			{
				if (intValue.Equals(o.intValue) && String.Equals(fullName, o.fullName, StringComparison.Ordinal) && String.Equals(promt, o.promt, StringComparison.Ordinal))
                {
					return true;
				}
			}
			return false;
		}
		public override int GetHashCode() => intValue ^ fullName.GetHashCode() ^ promt.GetHashCode();
		public override string ToString() => fullName;
	}
}
