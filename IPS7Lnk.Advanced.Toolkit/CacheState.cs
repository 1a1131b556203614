/*
 * Holds nullable static cache fields in a class that cannot be instantiated from outside.
 */
using System;

using IPS7LnkR = IPS7Lnk;

internal sealed class CacheState
{
    private static DateTime? lastCheckTime = null;
    private static int? cachedCount = null;
    private static string cachedValue = null;
    private static bool isInitialized = false;

    private CacheState()
    {
    }
}
