/*
 * Bit test for backup scan option flags on their long values.
 */
namespace Codabix.Engine.Backup
{
    public static class EnumExtensions
    {
		/// <summary>
		/// True only when every bit of flag is set in value; a flag of zero always passes.
		/// </summary>
		public static bool IsSet(this CodabixBackupScanOptions value, CodabixBackupScanOptions flag) => 
			((long)value & (long)flag) == (long)flag;
	}
}
