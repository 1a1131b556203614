namespace Codabix;

[Flags]
public enum CodabixNodeHistoryOptions
{
    Inactive = 0,
    Active = 1,
    ValueChange = 3,
    Subscription = 5,
    AllValues = 8,

    // Names under which callers use the same options.
    None = Inactive,
    Enabled = Active,
    AutoSubscribe = Subscription,
    MaskRead = Active,
}
