/*
 * Exposes node commands and a context-menu download for XML documents built from nodes.
 * FileExportNode wires two command objects to itself. PrepareExportCommand reads a plugin name and
 * an array flag, calls CreateNode and reports the resulting type name. ExportCommand reads a path,
 * a file name and three flags, then runs ExportAsync, which takes an exclusive node lock and
 * passes the resolved node to NodeListImporter.ImportDocument. DownloadContextMenuAction answers a
 * context-menu request with a DownloadWizardResult, whose checkbox choice controls how
 * NodeListDocument serializes the node under a shared read lock before it is offered as an .xml
 * download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.HttpHandler;
using Codabix.NodeConfiguration.ContextMenu;
using Lorvirix;

internal sealed partial class FileExportNode : CodabixEntityObject
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixNodeService _nodeService;
    /// <summary>
    /// Holds the PrepareExportCommand, which does all of its work in Prepare.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PrepareExportCommand _createCommand;
    /// <summary>
    /// Holds the ExportCommand, whose ExecuteAsync forwards to ExportAsync.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ExportCommand _importCommand;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixNode? _xmlDocumentNode;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixNode? _ownerNode;
    public FileExportNode(Guid id) : base(id)
    {
        // Create the command helpers and install the handlers for when
        // the node gets bound or unbound.
        _createCommand = new(this);
        _importCommand = new(this);
        Binding.Bound += OnBinding;
        Binding.Unbound += OnUnbinding;
    }
    /// <summary>
    /// Describes each exposed method as a name, a description and its ordered arguments, each a
    /// tuple of an optional flag, a name and a type. The first method takes five required
    /// arguments. The second takes three, and only the last of them is optional.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly (string MethodName, string Description, (bool Optional, string Name, CodabixType Type)[] Arguments)[] _methods =
        {
            (
                Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Name,
                Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Description,
                new (bool, string, CodabixType)[]
                {
                    (false, Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_PluginName_Name, CodabixTypes.String),
                    (false, Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_TypeName_Name, CodabixTypes.String),
                    (false, Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_IgnoreArray_Name, CodabixTypes.Boolean),
                    (false, Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_IgnoreDuplicates_Name, CodabixTypes.Boolean),
                    (false, Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_GenerateStubs_Name, CodabixTypes.Boolean),
                }
            ),
            (
                Strings.Metadata_Extension_XmlPlugin_Methods_ImportDocument_Name,
                Strings.Metadata_Extension_XmlPlugin_Methods_ImportDocument_Description,
                new (bool, string, CodabixType)[]
                {
                    (false, Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_PluginName_Name, CodabixTypes.String),
                    (false, Strings.Metadata_Extension_XmlPlugin_Methods_ImportDocument_Arguments_PluginName_Name, CodabixTypes.Boolean),
                    (true, Strings.Metadata_Extension_XmlPlugin_Methods_CreateNode_Arguments_TypeName_Name, CodabixTypes.String),
                }
            )
        };
    #region Command Handlers
    /// <summary>
    /// Both commands keep a back reference to the owning node so that they can call its private
    /// members.
    /// </summary>
    private sealed class PrepareExportCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FileExportNode _handler;
        public PrepareExportCommand(FileExportNode handler)
        {
            _handler = handler;
        }
        public void Prepare(CodabixNodeCommandContext context)
        {
            // An absent argument and an argument whose value is null both yield null here.
            // Conversion uses the invariant culture, so a boolean given as the string "True" or
            // "false" parses, while "yes" throws a FormatException.
            var pluginName = context.InputArguments.FirstOrDefault(x => string.Equals(x.Name, "PluginName"))?.Value is {} pluginNameValue ? Convert.ToString(pluginNameValue, CultureInfo.InvariantCulture) : null;
            var ignoreArray = context.InputArguments.FirstOrDefault(x => string.Equals(x.Name, "IgnoreArray"))?.Value is {} ignoreArrayValue ? Convert.ToBoolean(ignoreArrayValue, CultureInfo.InvariantCulture) : default(bool?);
            // A missing plugin name throws before CreateNode is called. A missing IgnoreArray
            // falls back to false.
            _handler.CreateNode(pluginName ?? throw new ArgumentNullException("PluginName"), ignoreArray ?? false, out var typeName);
            // The type name is written back only when the caller supplied a TypeName output slot;
            // otherwise the value from CreateNode is dropped.
            var typeNameArgument = context.OutputArguments.FirstOrDefault(x => string.Equals(x.Name, "TypeName"));
            if (typeNameArgument != null)
            {
                typeNameArgument.Value = typeName;
            }
        }
        /// <summary>
        /// Nothing remains to do at execution time because Prepare already produced the result.
        /// </summary>
        public Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            return Task.CompletedTask;
        }
    }
    private sealed class ExportCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FileExportNode _handler;
        public ExportCommand(FileExportNode handler)
        {
            _handler = handler;
        }
        public Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            // Input arguments are matched by these exact names, so this command reads IgnoreArray
            // as its write-access flag, IgnoreDuplicates as its overwrite flag and GenerateStubs
            // as its create-directories flag.
            var nodePath = context.InputArguments.FirstOrDefault(x => string.Equals(x.Name, "PluginName"))?.Value is {} nodePathValue ? Convert.ToString(nodePathValue, CultureInfo.InvariantCulture) : null;
            var fileName = context.InputArguments.FirstOrDefault(x => string.Equals(x.Name, "TypeName"))?.Value is {} fileNameValue ? Convert.ToString(fileNameValue, CultureInfo.InvariantCulture) : null;
            var writeAccess = context.InputArguments.FirstOrDefault(x => string.Equals(x.Name, "IgnoreArray"))?.Value is {} writeAccessValue ? Convert.ToBoolean(writeAccessValue, CultureInfo.InvariantCulture) : default(bool?);
            var overwrite = context.InputArguments.FirstOrDefault(x => string.Equals(x.Name, "IgnoreDuplicates"))?.Value is {} overwriteValue ? Convert.ToBoolean(overwriteValue, CultureInfo.InvariantCulture) : default(bool?);
            var createDirectories = context.InputArguments.FirstOrDefault(x => string.Equals(x.Name, "GenerateStubs"))?.Value is {} createDirectoriesValue ? Convert.ToBoolean(createDirectoriesValue, CultureInfo.InvariantCulture) : default(bool?);
            // Defaults apply when an argument is absent: write access is true, while overwrite and
            // directory creation are false. For example, if only PluginName and TypeName are
            // given, the lock is entered at Full access and nothing is overwritten.
            return _handler.ExportAsync(
                nodePath ?? throw new ArgumentNullException("PluginName"),
                fileName ?? throw new ArgumentNullException("TypeName"),
                writeAccess ?? true,
                overwrite ?? false,
                createDirectories ?? false).AsTask();
        }
    }
    #endregion
    /// <summary>
    /// Holds the exclusive lock for the whole import. The using declarations dispose the access
    /// level first and the lock second when the method ends, including when it ends with an
    /// exception.
    /// </summary>
    private async ValueTask ExportAsync(string nodePath, string fileName, bool writeAccess, bool overwrite, bool createDirectories)
    {
        var request = _nodeService.EnterLockAsync(CodabixNodeLockMode.Exclusive);
        using var @lock = await request;
        // A false writeAccess limits the lock to Read access, even though the lock mode is
        // exclusive.
        using var accessLevel = @lock.EnterAccessLevel(writeAccess ? CodabixNodeLockAccessLevel.Full : CodabixNodeLockAccessLevel.Read);
        var node = GetNode(@lock, nodePath);
        // The fifth argument is passed as null. The node resolved from nodePath under this lock is
        // the target of the import.
        NodeListImporter.ImportDocument(
            _nodeService,
            @lock,
            node,
            fileName,
            null,
            overwrite,
            createDirectories);
    }
}

// The context menu action that appears when the node is selected in the
// tree and a context menu requested. Offers the node as an XML document download.
internal sealed class DownloadContextMenuAction : CodabixContextMenuAction
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ICodabixNodeService _nodeService;
    public DownloadContextMenuAction(ICodabixNodeService nodeService) :
        base(Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_CreateNode_Dialog_Title, CodabixContextMenuActionInheritanceFilter.NodeAndSubtree)
    {
        _nodeService = nodeService;
    }
    public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
    {
        var result = new DownloadWizardResult(_nodeService, node);
        return Task.FromResult<CodabixContextMenuResult>(result);
    }
}

/// <summary>
/// Built per context-menu request for a single node. It keeps the node service and the node so that
/// the document can be generated once the user confirms.
/// </summary>
internal sealed class DownloadWizardResult : CodabixContextMenuWizardResult
{
    /// <summary>
    /// The entry order fixes the layout of userChoices: index 0 is the checkbox, and the label at
    /// index 1 carries no input.
    /// </summary>
    static DownloadWizardResult()
    {
        var entries = new List<CodabixContextMenuWizardUIEntry>();
        entries.Add(
            new()
            {
                Title = Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_CreateNode_Dialog_IgnoreArray_Name,
                Control = new CodabixContextMenuWizardUICheckboxControl(false)}
        );
        // The title of this entry is rendered as HTML instead of plain text.
        entries.Add(
            new()
            {
                Title = Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_CreateNode_Dialog_PluginName_Message,
                TitleIsHtml = true,
                Control = CodabixContextMenuWizardUILabelControl.Instance
            }
        );
        _uiEntries = entries;
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly IEnumerable<CodabixContextMenuWizardUIEntry> _uiEntries;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ICodabixNodeService _nodeService;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ICodabixNode _node;
    public DownloadWizardResult(ICodabixNodeService nodeService, ICodabixNode node)
    {
        _nodeService = nodeService;
        _node = node;
    }
    public override string WizardTitle => Strings.Metadata_Extension_XmlPlugin_ContextMenu_Actions_CreateNode_Dialog_Title;
    public override IEnumerable<CodabixContextMenuWizardUIEntry> UIEntries => _uiEntries;
    /// <summary>
    /// Only a shared lock with Read access is taken, because the document is generated without
    /// modifying nodes.
    /// </summary>
    public override async ValueTask<CodabixContextMenuResult?> ContinueWizardAsync(IReadOnlyList<object?> userChoices)
    {
        var request = _nodeService.EnterLockAsync(CodabixNodeLockMode.Shared);
        using var @lock = await request;
        using var accessLevel = @lock.EnterAccessLevel(CodabixNodeLockAccessLevel.Read);
        try
        {
            // This relies on the checkbox being the first UI entry and yielding a boxed bool.
            var ignoreArray = (bool)userChoices[0]!;
            var result = NodeListDocument.CreateXmlDocumentString(_node, ignoreArray);
            // The file name comes from the node name; a node named "Line1" downloads as
            // "Line1.xml", with the MIME type looked up for the ".xml" extension.
            return new CodabixContextMenuDownloadResult(null, result, CodabixHttpUtilities.GetMimeType(".xml"), $"{_node.Name}.xml");
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Flattens the exception chain into one message. An outer "A" with inner "B" becomes
            // "A ---> B".
            var message = new StringBuilder(ex.Message);
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                message.Append(" ---> ").Append(ex.Message);
            }
            // Any exception that passes the CanCatch filter is reported as an ArgumentException
            // carrying only the flattened text, without the original exception attached.
            throw new ArgumentException("The XML document could not be created: " + message.ToString());
        }
    }
}
