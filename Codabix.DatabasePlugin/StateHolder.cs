internal static partial class StateHolder
{
	/// <summary>
	/// One shared instance, created when the type is initialized.
	/// </summary>
	private static StateCore _d = new();

	private sealed partial class StateCore
	{
		int position;
		int size;

		internal StateCore()
		{
			// March(0) runs during construction, before any use of _d.
			March(0);
		}
	}
}
