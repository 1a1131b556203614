/*
 * Builds JSON reports about the active license and creates or updates tree nodes from an input
 * node tree. BuildLicenseReport reads the active license and the product-model details while
 * holding the engine's license lock. It then emits either a short form with status flags and
 * expiry data, or a detailed form. The detailed form uses BuildLicenseAttributes and
 * BuildLicenseOptions for the main license and again for each extension license rebuilt from its
 * code data. CreateOrUpdateNode copies an input node and its children into a session, giving a new
 * copy placed beside its source a unique suffixed name. The other helpers wrap a string in a
 * two-level JSON object, take a write lock on the node manager and read a text message as a
 * JObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Codabix.Engine;
using Codabix.LicenseModel;
using Newtonsoft.Json.Linq;
using Lorvirix.Licensing;

namespace Codabix.Handlers.Configuration;

public partial class ConfigurationHandler
{
    /// <summary>
    /// The detailed flag picks between the short form (features and status data) and the full form
    /// (attributes, options, user, limits and extensions).
    /// </summary>
    private static JObject BuildLicenseReport(bool detailed)
    {
        // The license and the product-model details are both read inside this one lock, so the
        // report reflects a single consistent state.
        lock (CodabixEngine.GetLicenseLock())
        {
            License data = CodabixEngine.GetLicense().ActiveLicense;
            (string ProductName, IEnumerable<(string Name, long Limit, long Remaining)> Items, IReadOnlyDictionary<string, string> Details) productModelDetails =
                CodabixEngine.GetLicense().Controller.CurrentProductModelDetails;
            JArray features = new JArray();
            int status = (int)data.Status;
            // Splits the status bit flags: each of the 32 bits that is set adds its enum name, or
            // its numeric value when no member has that name; for example, status 5 yields entries
            // for flags 1 and 4.
            for (int f = 0; f < 32; f++)
            {
                int flag = 1 << f;
                if ((status & flag) == flag)
                    features.Add(Enum.GetName((LicenseStatus)flag) ?? flag.ToInvariantString());
            }

            JObject? statusData = null;
            // True when the expiry is less than 60 days away, which includes dates already past
            // because the difference is then negative.
            bool inAdvance = data.HasDateExpires && data.DateExpires.Subtract(DateTime.UtcNow).TotalDays < 60;
            // When neither condition holds, statusData stays null, so the short report stores a
            // JSON null under its key.
            if (data.IsEvaluation | inAdvance)
            {
                statusData = new JObject();
                if (data.HasMaxRuntime) statusData[StringTable.GetString2(-1202328225)] = data.RemainingRuntime;
                if (data.HasMaxUsageDays) statusData[StringTable.GetString2(-1202328211)] = data.RemainingUsageDays;
                if (data.HasDateExpires) statusData[StringTable.GetString2(-1202328195)] = ((DateTimeOffset)data.DateExpires).ToUnixTimeMilliseconds();
            }

            JObject product = new()
            {
                [StringTable.GetString2(-1202365700)] = productModelDetails.ProductName
            };

            // The product object is nested under root here, and the detailed path later adds the
            // limits array to this same object.
            JObject root = new()
            {
                [StringTable.GetString2(-1202328305)] = product
            };

            if (!detailed)
            {
                root[StringTable.GetString2(-1202328288)] = features;
                root[StringTable.GetString2(-1202328271)] = statusData;
            }
            else
            {
                root[StringTable.GetString2(-1202380655)] = BuildLicenseAttributes(data);
                root[StringTable.GetString2(-1202328122)] = BuildLicenseOptions(data);
                // Written as 1 when the active data source is a LicenseCode and 0 otherwise.
                root[StringTable.GetString2(-1202328108)] = data.ActiveDataSource is LicenseCode ? 1 : 0;
                LicenseUser user = data.User;
                root[StringTable.GetString2(-1202328088)] = new JObject()
                {
                    [StringTable.GetString2(-1202328071)] = user.CompanyName,
                    [StringTable.GetString2(-1202378601)] = user.FirstName,
                    [StringTable.GetString2(-1202378585)] = user.LastName,
                    [StringTable.GetString2(-1202328181)] = user.ContactFirstName,
                    [StringTable.GetString2(-1202328160)] = user.ContactLastName,
                    [StringTable.GetString2(-1202328138)] = user.RetailerName,
                    [StringTable.GetString2(-1202327989)] = user.StreetName,
                    [StringTable.GetString2(-1202327974)] = user.StreetNumber,
                    [StringTable.GetString2(-1202327953)] = user.ZipCode,
                    [StringTable.GetString2(-1202327939)] = user.CityName,
                    [StringTable.GetString2(-1202328054)] = user.CountryName,
                    [StringTable.GetString2(-1202328036)] = user.Email,
                    [StringTable.GetString2(-1202328024)] = data.SerialNumber
                };
                JArray limitsA = new();
                product[StringTable.GetString2(-1202328122)] = limitsA;

                // Each product-model item becomes one entry holding its formatted limit name, a
                // recurring flag, the limit and the remaining amount.
                foreach ((string fsa, long limit, long remaining) in productModelDetails.Items)
                {
                    (string limitName, bool recurring) = CodabixProductOptions.FormatLimitOption(fsa);

                    limitsA.Add(new JObject()
                    {
                        [StringTable.GetString2(-1202365700)] = limitName,
                        [StringTable.GetString2(-1202328003)] = recurring,
                        [StringTable.GetString2(-1202327858)] = limit,
                        [StringTable.GetString2(-1202327846)] = remaining
                    });
                }

                // The extension section exists only when this option key is present; its value is
                // cast to a string-keyed dictionary, so a value of any other type throws
                // InvalidCastException.
                if (data.Options.TryGetValue(StringTable.GetString2(-1202380585), out object? rawExtensions))
                {
                    EntityProperties extensionContext = new();
                    extensionContext.Options = (IReadOnlyDictionary<string, object>)rawExtensions;

                    JObject extensionsNode = new();
                    root[StringTable.GetString2(-1202380585)] = extensionsNode;

                    // First() throws InvalidOperationException if no HistoryServiceCatalog is
                    // among the host's services.
                    extensionContext.Provider = CodabixEngine.GetServiceHost().GetServices().OfType<HistoryServiceCatalog>().First();

                    // Entries come from two sources: option entries that are converted, filtered
                    // and mapped to tuples, followed by product-model detail entries that match
                    // IsKeyEntry.
                    foreach ((string extensionsName, LicenseCodeData licenseCodeData, string displayName) in
                             extensionContext.Options
                                 .Select(extensionContext.ToExtensionEntry)
                                 .Where(CachedDelegates.Instance.ConvertToken)
                                 .Select(CachedDelegates.Instance.ToExtensionTuple)
                                 .Concat(productModelDetails.Details
                                     .Where(extensionContext.IsKeyEntry)
                                     .Select(extensionContext.ToKeyEntry)))
                    {
                        // Each extension gets its own License with a single LicenseCode source, so
                        // the attribute and option builders below see only that extension's data.
                        LicenseCode extensionCode = new LicenseCode();
                        extensionCode.Change(licenseCodeData);
                        var extensionLicense =
                            new License(new LicenseDataSource[] { extensionCode });

                        var extensionNode = new JObject()
                        {
                            [StringTable.GetString2(-1202369838)] = displayName ?? extensionsName,
                            [StringTable.GetString2(-1202380655)] = BuildLicenseAttributes(extensionLicense),
                            [StringTable.GetString2(-1202328122)] = BuildLicenseOptions(extensionLicense),
                        };
                        // The indexer overwrites, so a repeated extension name keeps only the last
                        // entry.
                        extensionsNode[extensionsName] = extensionNode;
                    }
                }
            }

            return root;
        }
    }

    /// <summary>
    /// Returns a single string value nested two levels deep: an outer key holding an object that
    /// holds the inner key.
    /// </summary>
    private static JObject WrapInJsonObject(string value)
    {
        string outerKey = StringTable.GetString2(-1202330552), innerKey = StringTable.GetString2(-1202327834);

        JObject root = new JObject()
        {
            [outerKey] = new JObject()
            {
                [innerKey] = value
            }
        };
        return root;
    }

    /// <summary>
    /// Writes a key only when the matching Has* flag is set, so absent properties are left out
    /// rather than written as null. The machine code is added only when the active source is a
    /// LicenseCode that has one.
    /// </summary>
    internal static JObject BuildLicenseAttributes(License license)
    {
        JObject data = new JObject();

        if (license.HasIsEvaluation)
            data[StringTable.GetString2(-1202327887)] = license.IsEvaluation;

        if (license.HasIsSubscription)
            data[StringTable.GetString2(-1202327742)] = license.IsSubscription;

        if (license.HasDateExpires)
            data[StringTable.GetString2(-1202328195)] = ((DateTimeOffset)license.DateExpires).ToUnixTimeMilliseconds();

        if (license.HasSupportExpiryDate)
            data[StringTable.GetString2(-1202327719)] = ((DateTimeOffset)license.SupportExpiryDate).ToUnixTimeMilliseconds();

        if (license.HasMaxInstances)
            data[StringTable.GetString2(-1202327695)] = license.MaxInstances;

        if (license.HasMaxRuntime)
            data[StringTable.GetString2(-1202327806)] = license.MaxRuntime;

        if (license.HasMaxUsageDays)
            data[StringTable.GetString2(-1202327787)] = license.MaxUsageDays;

        LicenseCode? licenseCode = license.ActiveDataSource as LicenseCode;
        if (licenseCode != null && licenseCode.HasMachineCode)
            data[StringTable.GetString2(-1202327770)] = licenseCode.MachineCodeAsString;

        return data;
    }

    /// <summary>
    /// Copies the license options as JSON values, leaving out the extensions key used by the report
    /// and one more fixed key. Dictionary and array values are also skipped, so only the remaining
    /// single values are copied.
    /// </summary>
    internal static JObject BuildLicenseOptions(License license)
    {
        JObject data = new JObject();

        foreach (var item in license.Options)
        {
            if (item.Key == StringTable.GetString2(-1202380585)) continue;
            if (item.Key == StringTable.GetString2(-1202380571) ||
                item.Value is IReadOnlyDictionary<string, object> || item.Value is object[])
                continue;

            data.Add(item.Key, new JValue(item.Value));
        }

        return data;
    }

    /// <summary>
    /// Passes the default token, so waiting for the write lock cannot be cancelled.
    /// </summary>
    private Task<ICodabixNodeSession> LockRootNodeAsync() =>
        nodeManager.AcquireLockAsync(CodabixNodeLockMode.Write, default);

    private async Task<JObject?> ReadJsonMessageAsync(CancellationToken cancellationToken)
    {
        PayloadBuffer? payload = await ReceiveMessageAsync(cancellationToken);
        // Returns null when no payload arrived or when its flags are anything other than exactly
        // Text.
        if (!payload.HasValue || payload.Value.Flags != ChunkFlags.Text)
            return null;

        return JLinq.ParseJObject(payload.Value.Text);
    }

    /// <summary>
    /// When a new node goes under the same parent as its source, it needs a unique name. In every
    /// other case the input's name and display name are used unchanged.
    /// </summary>
    private TreeNode CreateOrUpdateNode(ICodabixNodeSession session, TreeNode input, TreeNode? parent, bool isNew)
    {
        string name;
        string? displayName;
        if (isNew && parent == input.Parent)
        {
            // Tries suffix numbers 1, 2, 3… until the suffixed name is free among the parent's
            // children; if "X" plus suffix 1 is taken, suffix 2 is tried. It gives up with
            // ArgumentException after short.MaxValue attempts.
            for (int i = 0; ; i++)
            {
                if (i >= short.MaxValue)
                    throw new ArgumentException(StringTable.GetString2(-1202327820));

                string suggestedName = string.Concat(input.Name, StringTable.GetString2(-1202380355), (i + 1).ToInvariantString(), StringTable.GetString2(-1202380220));
                // A null parent means the session's root node.
                if ((parent ?? session.GetRootNode()).GetNodes().Any((k) => k.Name == suggestedName)) continue;
                name = suggestedName;
                // A null or empty display name is kept as it is; otherwise it gets the same suffix
                // as the name.
                displayName = string.IsNullOrEmpty(input.DisplayName)
                    ? input.DisplayName
                    : string.Concat(input.DisplayName, StringTable.GetString2(-1202380355), (i + 1).ToInvariantString(), StringTable.GetString2(-1202380220));
                break;
            }
        }
        else
        {
            name = input.Name;
            displayName = input.DisplayName;
        }

        TreeNode? node;
        if (!isNew)
        {
            // Only updates look up an existing node, by name under the parent or root; new nodes
            // always go through the create branch below.
            node = (parent ?? session.GetRootNode()).QueryNode((CodabixNodeQueryIdentifier)new[] { name }, false);
        }
        else
        {
            node = null;
        }

        CodabixNodeStructure data = new()
        {
            DisplayName = displayName,
            Description = input.Description,
            Location = input.Location,

            HistoryOptions = input.HistoryOptions,
            HistoryInterval = input.HistoryInterval,
            HistoryResolution = input.HistoryResolution,
            IsReadOnly = input.IsReadOnly,
            MinValue = input.MinValue,
            MaxValue = input.MaxValue,
            Hysteresis = input.Hysteresis,
            MaxValueAge = input.MaxValueAge,
            Format = input.Format,
            ParentIdentifier = parent?.Identifier
        };
        data.ScalingFactor = input.ScalingFactor;
        data.ScalingOffset = input.ScalingOffset;
        data.Unit = input.Unit;

        // The name is set only on creation, so this method never renames an existing node. On an
        // existing node, Path, PathType, Type and ValueType are overwritten only if that node
        // already has them assigned.
        if (node == null) data.Name = name;
        if (node == null || node.AssignedProperties.IsSet(CodabixNodePropertyAccess.Path)) data.Path = input.Path;
        if (node == null || node.AssignedProperties.IsSet(CodabixNodePropertyAccess.PathType)) data.PathType = input.PathType;
        if (node == null || node.AssignedProperties.IsSet(CodabixNodePropertyAccess.Type)) data.Type = input.Type;
        if (node == null || node.AssignedProperties.IsSet(CodabixNodePropertyAccess.ValueType)) data.ValueType = input.ValueType;

        // Existing nodes are updated in place; otherwise the structure is prepared (only for new
        // nodes) and then resolved into a node.
        if (node != null) session.Assign((CodabixNodeQueryIdentifier)node.Identifier, data, false);
        else
        {
            if (isNew) nodeManager.PrepareNode(data);

            node = (TreeNode)session.Resolve(data, false);
        }

        // A value is written only when the input carries one, the node allows writing and no write
        // is already in progress. It is scheduled in buffered mode rather than written at once.
        if (input.Value != null && node.AccessLevel.IsSet(CodabixNodeOperationAccess.Write) && !node.IsWritingValue)
            session.WriteNodeValuesScheduled(new[]
            {
                new CodabixWriteNodeValueTuple(node, input.Value)
            }, CodabixWriteNodeValueMode.Buffered);

        // Children are copied recursively with isNew false, so each child is matched by name under
        // the resulting node. ToArray takes a snapshot of the input's children first.
        foreach (TreeNode childNode in input.GetNodes().ToArray()) CreateOrUpdateNode(session, childNode, node, false);

        // The template link is made after the node and all its children exist.
        if (input.Template != null) session.LinkNode((CodabixNodeQueryIdentifier)node.Identifier, (CodabixNodeQueryIdentifier)input.Template.Identifier);

        return node;
    }
}
