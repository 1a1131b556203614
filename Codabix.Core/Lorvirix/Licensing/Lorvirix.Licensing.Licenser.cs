/*
 * Holds a license checker built from a factory delegate, with one shared instance whose factory
 * asks for an enterprise data source. Its text form is the current status name followed by a
 * period, or the OK text when Status is null.
 */
using System;
using Lorvirix.Machine;
namespace Lorvirix.Licensing
{
    [Preserve]
    internal sealed partial class Licenser
    {        
		public static readonly Licenser license = new Licenser(() => LicenseDataSource.GetEnterprise(LicenseFamily.cl00000001, LicenseVersion.v19));
        private readonly Func<License> dataSourceFactory;

        private DateTime? firstDate;
        private DateTime? date;
        private Boolean isValidSigned;
        private Boolean isValidLicenseData;
        private Boolean isValidMachine;
        private LicenseState status;
        public Licenser(Func<License> dataSourceFactory)
        {
            this.dataSourceFactory = dataSourceFactory;
        }
        public override String ToString()
        {
            LicenseState status = this.Status;
            if (status == null)
            {
                return Resource.OK;
            }
            else
            {
                return status.ToString() + '.';
            }
        }
	}
}
