internal static partial class StringTable
{
	/// <summary>The strings of the plugin's callers, by id.</summary>
	public static string Get(int id) => _cache.GetOrAdd(id, key => key switch
	{
		-1632504502 => "[DatabasePlugin]",
		-1632504507 => " ",
		-1632504515 => "DatabasePlugin.log",
		-1632504541 => "Starting ",
		-1632504576 => "Stopping ",
		-1632504557 => " connection(s).",
		-1632504962 => "tracePrefix",
		-1632505649 => "/",
		-1632505836 => "reader",
		-1632505856 => "nonquery",
		-1632505604 => "scalar",
		-1632503856 => "abort",
		-1632503877 => "break",
		-1632503897 => "continue",
		_ => throw new ArgumentOutOfRangeException(nameof(id)),
	});
}
