/// <summary>
/// The assembly's obfuscated string lookup: each id to the string its caller needs.
/// </summary>
internal static class e
{
    public static string cs(int id) => id switch
    {
        -794045958 => "Resources",
        -794045975 => "{0}[{1}]",
        -794046002 => "StringIsEmpty",
        -794046028 => "count",
        -794046033 => "value",
        -794046046 => "count",
        -794046066 => "LibcFileStream",
        _ => throw new ArgumentOutOfRangeException(nameof(id)),
    };
}
