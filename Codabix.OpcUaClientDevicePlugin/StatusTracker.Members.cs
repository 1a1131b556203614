#nullable enable

using System;
using Codabix;
using Codabix.EntityModel;
using Lorvirix;

internal sealed partial class StatusTracker
{
    public StatusTracker(CodabixEntityStatus status)
        : this(status, string.Empty)
    {
    }

    // Sets the channel's status (text and code, negative for an error) when it differs from the last one set.
    public void SetStatus(string text, int code, CodabixEntityStatusCategory? category = null)
    {
        var record = (code, this.StatusKey + text, category ?? (code < 0 ? CodabixEntityStatusCategory.Error : CodabixEntityStatusCategory.Information));
        lock (this)
        {
            if (this.CachedRecord == record)
                return;

            this.CachedRecord = record;
        }

        try
        {
            this.Status.Update(record.code, record.Item2, record.Item3);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            CodabixRuntimeLog.LogWarning("Cannot update the channel status: " + ex.Message);
        }
    }
}
