/*
 * Three spool choices, numbered zero to two: No, Yes and Always.
 */
namespace Aklan;

internal enum AklanSpoolType
{
    No = 0,
    Yes = 1,
    Always = 2,
}
