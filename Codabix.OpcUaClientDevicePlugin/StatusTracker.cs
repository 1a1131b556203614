/*
 * Holds a target entity status and a key string fixed at construction, plus a nullable cached
 * tuple of an int, a string and a category, which starts as null.
 */
#nullable enable

using Codabix.EntityModel;

internal sealed partial class StatusTracker
{
    private readonly CodabixEntityStatus Status;

    private readonly string StatusKey;

    private (int, string, CodabixEntityStatusCategory)? CachedRecord
        = null;

    public StatusTracker(
        CodabixEntityStatus status,
        string statusKey
    )
    {
        this.Status = status;
        this.StatusKey = statusKey;
    }
}
