/*
 * A license data source with no data: zero ID, empty serial number, no user, the minimum support
 * date and no machine codes, so the machine code check fails.
 */
using System;
using System.Collections.Generic;
using Lorvirix.Machine;
namespace Lorvirix.Licensing
{
	[Preserve]
	internal sealed class LicenseDataSourceLicense : LicenseDataSource
	{
		public override long ID => 0L;
		public override bool IsEvaluation => false;
		public override bool IsSubscription => false;
		public override string SerialNumber => String.Empty;
		public override DateTime SupportExpiryDate => DateTime.MinValue;
		public override LicenseUser User => null;

		/// <summary>
		/// Adds the Expired flag to whatever the base status reports, so Expired is set whatever
		/// other flags are present.
		/// </summary>
		public override LicenseStatus Status => base.Status | LicenseStatus.Expired;

		public override IEnumerable<byte[]> GetLocalMachineCodes() => Array.Empty<byte[]>();

		public override bool IsMachineCodeValid() => false;
	}
}
