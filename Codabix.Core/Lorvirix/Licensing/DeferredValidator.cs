using System.Diagnostics;

namespace Lorvirix.Licensing;

/// <summary>
/// Mitigates runtime license validation overhead by marking licenes as valid
/// until they expire, where the expiry time is defined by the validator.
/// </summary>
[Preserve]
public class DeferredValidator
    : LicenseValidator
{
    private readonly Random randomFullChecks = new();
    private readonly Random randomPaddingChecks = new();
    private readonly Stopwatch stopwatch;
    private long fastChecksCount;
    /// <summary>
    /// This is a call count, not a time; it stays null for an expired license, so only the deadline
    /// applies.
    /// </summary>
    private long? nextFastCheckTime;
    private long? nextFullCheckTime;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeferredValidator"/> class.
    /// </summary>
    /// <param name="transform">A transform applied to <see cref="LicenseValidationResult"/>.</param>
    public DeferredValidator(LicenseValidationResultTransform transform)
        : base(transform)
    {
        // All scheduled times are milliseconds on this stopwatch, counted from construction.
        stopwatch = Stopwatch.StartNew();
    }

    /// <inheritdoc/>
    public override LicenseValidationResult Validate(License license)
    {
        var validationResult = LicenseValidationResult.Valid;
        // A call that finds nothing scheduled only schedules and returns Valid; validation runs
        // once the deadline passes or enough calls are counted.
        lock (license)
        {
            // schedule the first check when nothing has been scheduled yet
            ScheduleFullCheck(license);
            // determine whether a license validation should be performed
            if (ShouldPerformFullCheck())
            {
                // run license validation
                validationResult = base.Validate(license);
                // schedule another check if license validation succeeds
                if (validationResult == LicenseValidationResult.Valid)
                    ScheduleFullCheck();
            }
        }

        // A failed validation reschedules nothing, so the deadline stays passed and every later
        // call validates again.
        return validationResult;
    }

    private bool ShouldPerformFullCheck()
    {
        // check whether the expiry time has passed
        var expiryHasPassed = stopwatch.ElapsedMilliseconds >= nextFullCheckTime;
        var checksHavePassed = false;
        // Calls are counted only before the deadline.
        if (!expiryHasPassed
            && nextFastCheckTime is not null)
        {
            // count the fast check
            fastChecksCount++;

            // check whether enough fast checks have passed
            checksHavePassed = fastChecksCount >= nextFastCheckTime;
        }

        return expiryHasPassed | checksHavePassed;
    }

    private void ScheduleFullCheck(License? license)
    {
        // mark next full check
        if (nextFullCheckTime is null
            && nextFastCheckTime is null)
        {
            // Expired or null license: one hour and no call limit. Otherwise 30 minutes (1,800,000
            // ms) or 23 calls, whichever comes first.
            var now = stopwatch.ElapsedMilliseconds;

            // check whether the license has expired
            if (license?.IsExpired ?? true)
            {
                // wait a bit before next check
                nextFullCheckTime = now + (60 * 60 * 1000);
            }
            else
            {
                // we can safely delay license validation
                // at least a few ticks and maximum half an hour
                nextFullCheckTime = now + (30 * 60 * 1000);

                // every 23 ticks, perform a full check
                nextFastCheckTime = 23;
            }
        }
    }

    /// <summary>
    /// Next excludes its upper bound: 53 to 66 minutes, e.g. 60 gives 3,600,000 ms.
    /// </summary>
    private void ScheduleFullCheck()
    {
        // select random amount of minutes
        var number = randomFullChecks.Next(53, 67) * 60 * 1000;
        var timeSpan = stopwatch.ElapsedMilliseconds;
        // schedule next full check
        nextFullCheckTime = timeSpan + number;
        // The call limit is renewed only if one was set.
        if (nextFastCheckTime is not null)
        {
            // 29 to 46 calls, counted again from zero after this check.
            var n = randomPaddingChecks.Next(29, 47);
            nextFastCheckTime = n;
            fastChecksCount = 0;
        }
    }
}
