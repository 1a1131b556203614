/// <summary>
/// The strings of the SQL Exchange plugin behind the obfuscated ids its callers pass.
/// </summary>
internal static class StringTable
{
    public static string oe(int id) => id switch
    {
        813054814 => "The SQL channel is not running.",
        _ => id.ToString(),
    };
}
