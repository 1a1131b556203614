/*
 * HTTP Strict Transport Security choices with values zero to five. The last four members are
 * aliases that reuse the values of No through YesWithIncludeSubdomainsAndPreload.
 */
namespace Codabix;

public enum CodabixHttpHstsSetting
{
    No = 0,
    Yes = 1,
    YesWithIncludeSubdomains = 2,
    YesWithIncludeSubdomainsAndPreload = 3,
    YesDisableHsts = 4,
    MaximumAgeTwoYearsAndIncludeSubdomainsAndPreloading = 5,
    None = No,
    MaximumAgeSevenDays = Yes,
    MaximumAgeSevenDaysAndIncludeSubdomains = YesWithIncludeSubdomains,
    MaximumAgeSevenDaysAndIncludeSubdomainsAndPreloading = YesWithIncludeSubdomainsAndPreload,
}
