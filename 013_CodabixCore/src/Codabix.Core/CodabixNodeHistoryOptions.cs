namespace Codabix;

[Flags]
public enum CodabixNodeHistoryOptions
{
    Inactive = 0,
    Active = 1,
    ValueChange = 3,
    Subscription = 5,
}
