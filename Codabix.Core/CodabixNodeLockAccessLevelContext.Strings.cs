// Obfuscated string lookup "al" used by CodabixNodeLockAccessLevelContext (only caller in this assembly).
internal static class al
{
	internal static string py(int id) => id switch
	{
		-1256570062 => "The node lock access level contexts were not disposed in the reverse order in which they were entered.",
		_ => throw new ArgumentOutOfRangeException(nameof(id)),
	};
}
