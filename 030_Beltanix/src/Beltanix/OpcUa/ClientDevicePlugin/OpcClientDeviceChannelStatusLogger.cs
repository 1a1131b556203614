#nullable enable

using Beltanix.EntityModel;

internal sealed partial class StatusTracker
{
    private readonly BeltanixEntityStatus Status;

    private readonly string StatusKey;

    private (int, string, BeltanixEntityStatusCategory)? CachedRecord
        = null;

    public StatusTracker(
        BeltanixEntityStatus status,
        string statusKey
    )
    {
        this.Status = status;
        this.StatusKey = statusKey;
    }
}
