/*
 * A PlcProject built on a given store provider, adding nothing beyond the base.
 */
using IPS7Lnk.Advanced;

internal sealed class LocalPlcProject : PlcProject
{
	internal LocalPlcProject(IProjectStoreProvider provider)
		: base(provider)
	{
	}
}
