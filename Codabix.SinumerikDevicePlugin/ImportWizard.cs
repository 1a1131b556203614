/*
 * Runs a three-step wizard that builds a device's node tree from an uploaded LDF file.
 * ContinueWizardAsync reads the file name, decodes the Base64 content and reads the replace
 * checkbox. ParseNodeEntries turns the file into a list of folder paths, each with its variables,
 * and ImportNodesAsync writes that list under the channel's Variables node. All writes happen
 * inside one write lock and one transaction.
 */
using Codabix;
using Codabix.NodeConfiguration.ContextMenu;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Lorvirix;

internal sealed partial class ImportWizard : CodabixContextMenuWizardResult
{
    /// <summary>
    /// The order of these entries matters. ContinueWizardAsync reads result index 1 as the file
    /// upload and index 2 as the checkbox, so reordering them breaks the casts.
    /// </summary>
    private static readonly IEnumerable<CodabixContextMenuWizardUIEntry> UIEntriesOptions = new List<CodabixContextMenuWizardUIEntry>()
    {
        {
            new CodabixContextMenuWizardUIEntry()
            {
                Title = "Select the file that describes the nodes to import.",
                TitleIsHtml = true,
                Control = CodabixContextMenuWizardUILabelControl.Instance
            }
        },
        {
            new CodabixContextMenuWizardUIEntry()
            {
                Title = "LDF File",
                Control = new CodabixContextMenuWizardUIFileUploadControl(".ldf")
            }
        },
        {
            new CodabixContextMenuWizardUIEntry()
            {
                // When checked, this becomes trackExisting. Children of each target folder that
                // the file does not list are then deleted.
                Title = "<span style=\"color: red;\"><b>Replace Existing Structure</b>. This will discard any existing nodes in this device, including specified formats</span>",
                Control = new CodabixContextMenuWizardUICheckboxControl(false)
            }
        }
    };


    private readonly ICodabixNodeService _Service;
    private readonly SinumerikChannel _SinumerikChannel;


    public ImportWizard(ICodabixNodeService service, SinumerikChannel sinumerikChannel)
    {
        _Service = service;
        _SinumerikChannel = sinumerikChannel;
    }


    public override string WizardTitle => "Generate Configuration";

    public override IEnumerable<CodabixContextMenuWizardUIEntry> UIEntries => UIEntriesOptions;

    public override async ValueTask<CodabixContextMenuResult> ContinueWizardAsync(IReadOnlyList<object> nextUIEntryResults)
    {
        ICodabixNode node = _SinumerikChannel.Variables.Binding.Node;
        List<(string Path, List<(string Name, string Path, CodabixType Type)> Variables)> nodeEntries = new List<(string Path, List<(string Name, string Path, CodabixType Type)> Variables)>();
        
        // The upload result is an array holding the file name, then the Base64 text. These casts
        // run outside the try, so a failure here is not wrapped in the ArgumentException below.
        object[] ldfUploadResult = (object[])nextUIEntryResults[1];
        string name = (string)ldfUploadResult[0];
        byte[] content = Convert.FromBase64String((string)ldfUploadResult[1]);

        bool replaceExisting = (bool)nextUIEntryResults[2];

        try
        {
            ParseNodeEntries(name, content, nodeEntries);
            await ImportNodesAsync(_Service, node, nodeEntries, replaceExisting);
            return new CodabixContextMenuVoidResult(true);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Joins the messages of the whole inner-exception chain. For example, outer "A" with
            // inner "B" yields "...configuration: A; B".
            StringBuilder sb = new StringBuilder(ex.Message);
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                sb.Append("; ").Append(ex.Message);
            }
            throw new ArgumentException("An error occurred while generating configuration: " + sb);
        }
    }

    /// <summary>
    /// Commit runs only after every entry has been processed. An exception leaves the loop before
    /// Commit, and the transaction is disposed.
    /// </summary>
    private static async ValueTask ImportNodesAsync(ICodabixNodeService nodeService, ICodabixNode parentNode, List<(string Path, List<(string Name, string Path, CodabixType Type)> Variables)> nodeEntries, bool trackExisting)
    {
        using ICodabixNodeLock nodeLock = await nodeService.EnterLockAsync(CodabixNodeLockMode.Write);
        using ICodabixNodeLockTransaction transaction = nodeLock.BeginTransaction();
        foreach ((string Path, List<(string Name, string Path, CodabixType Type)> Variables) pathRequests in nodeEntries)
        {
            // A null Path gives no folders, so the variables go directly under parentNode. For
            // "a/b", the loop finds or creates "a", then "b" inside it.
            string[] folders = pathRequests.Path?.Split('/') ?? Array.Empty<string>();
            ICodabixNode? node = parentNode;
            foreach (string folder in folders)
            {
                CodabixNodeStructure folderStructure = new CodabixNodeStructure
                {
                    Name = folder,
                    ParentIdentifier = node.Identifier,
                    Type = CodabixNodeType.Unknown
                };
                nodeService.PrepareNode(folderStructure);
                // The lookup uses the name as it stands after PrepareNode.
                node = node.FindNode(new string[] { folderStructure.Name });
                // An existing node of the other kind (folder versus non-folder) is deleted and
                // recreated. A matching folder is reused, so its existing children stay.
                if (node is not null && node.Type.IsFolderNode() != folderStructure.Type.IsFolderNode())
                {
                    nodeLock.DeleteNode(node.Identifier);
                    node = null;
                }
                if (node is null)
                    node = nodeLock.CreateNode(folderStructure);
            }
            HashSet<ICodabixNode>? unusedChildNodes = null;
            // Snapshots the final folder's current children. Each variable that is matched or
            // created is removed from the set, and whatever remains is deleted. Intermediate
            // folders on the path are not pruned.
            if (trackExisting)
                unusedChildNodes = new HashSet<ICodabixNode>(node.Children);
            foreach ((string Name, string Path, CodabixType Type) in pathRequests.Variables)
            {
                CodabixNodeStructure variableStructure = new CodabixNodeStructure
                {
                    Name = Name,
                    ParentIdentifier = node.Identifier,
                    Type = CodabixNodeType.Variable,
                    ValueType = Type,
                    Path = Path
                };
                nodeService.PrepareNode(variableStructure);
                ICodabixNode? childNode = node.FindNode(new string[] { variableStructure.Name });
                if (childNode is not null && childNode.Type.IsFolderNode() != variableStructure.Type.IsFolderNode())
                {
                    nodeLock.DeleteNode(childNode.Identifier);
                    childNode = null;
                }
                if (childNode is null)
                    childNode = nodeLock.CreateNode(variableStructure);
                else
                    nodeLock.UpdateNode(childNode.Identifier, variableStructure);
                unusedChildNodes?.Remove(childNode);
            }
            if (unusedChildNodes is not null)
            {
                foreach (ICodabixNode nodeToDelete in unusedChildNodes)
                    nodeLock.DeleteNode(nodeToDelete.Identifier);
            }
        }
        transaction.Commit();
    }
}
