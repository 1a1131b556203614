using System.Collections.Generic;
using Codabix;
using Codabix.Security;

internal sealed partial class CsvExchangeChannel
{
    /// <summary>
    /// The title and the column paths of the channels in the configurator's list.
    /// </summary>
    public const string MapPath_Folder = "Files";

    public const string MapPath_File = "Settings/FilePath";

    internal static IEnumerable<BoundEntity> GetColumns(CsvExchangeColumnCollection columns) => ColumnsFlat(columns);

    /// <summary>
    /// The password of the settings (saved encrypted; a password that does not decrypt is taken as it is).
    /// </summary>
    private static string TryGetPassword(string? password) =>
        CodabixPasswordSecurity.Instance.TryDecryptPassword(password, out var decrypted) ? decrypted : password ?? string.Empty;

    private static void AddActions(FileTriggerActions? actions, CsvExchangeActionTime time, ref ActionBag bag)
    {
        foreach (TriggerActionEntity action in actions ?? (IEnumerable<TriggerActionEntity>)new List<TriggerActionEntity>())
        {
            var node = action.Binding.Node.FindNode(nameof(TriggerActionEntity.Node), CodabixFindNodeOptions.ThrowIfNotFound);
            bag.actions.Add((time, node!, action.Value!));
        }
    }
}

internal static class CsvNodeLockExtensions
{
    /// <summary>
    /// Enters the plugin's access level (the settings-file import creates and links nodes).
    /// </summary>
    public static ICodabixNodeLockAccessLevelContext EnterAccessLevel(this ICodabixNodeLock nodeLock) => nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Plugin);
}
