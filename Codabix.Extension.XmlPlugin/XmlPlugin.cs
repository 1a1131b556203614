/*
 * A Codabix plugin that contributes the XmlExtension entity type and adds a download action and a
 * wizard action to the context menus of the system node and the main node. StartCore creates both
 * actions once and registers them under a read-write node lock. StopCore unregisters those same
 * instances under a new lock. The fields carry the instances from start to stop, so StopCore
 * depends on StartCore having run first.
 */
namespace Codabix.Extension.XmlPlugin {
    using Codabix.EntityModel;
    using Codabix.EntityModel.Modules;
    using Codabix.EntityModel.Modules.Extension;
    using Codabix.NodeConfiguration;
    using Codabix.Plugin;
    using System.Collections.Generic;
    using System.Linq;
    using Lorvirix.Licensing;

    [CodabixPlugin("bee6f0d9-0729-4a76-9412-db61add3cc07")]
    public class XmlPlugin : CodabixPlugin, ICodabixExtensionProvider {
        /// <summary>
        /// Set in StartCore and read in StopCore. Unregistering uses these same instances, so they
        /// must not be replaced between the two calls.
        /// </summary>
        private DownloadContextMenuAction downloadAction = default!;
        private WizardLaunchAction wizardAction = default!;

        /// <summary>
        /// Explicit interface implementation that yields XmlExtension as its single type.
        /// </summary>
        IEnumerable<System.Type> ICodabixEntityTypeProvider.GetTypes() {
            yield return typeof(XmlExtension);
        }

        protected override void StartCore() {
            base.StartCore();

            // First() throws if the host offers no node service, so startup fails before anything
            // is registered.
            var nodeService = Host.GetServices<ICodabixNodeService>().First();
            this.downloadAction = new DownloadContextMenuAction(nodeService);
            this.wizardAction = new WizardLaunchAction(nodeService);

            // The read-write lock is held across all four registrations and released when the
            // using block ends.
            using(var @lock = nodeService.EnterLock(CodabixNodeLockMode.ReadWrite)) {
                // Throws if a system node is missing, which stops the start partway.
                var systemNode = @lock.FindNode(CodabixSystemNodeIdentifiers.SystemNode, CodabixFindNodeOptions.ThrowOnNotFound);
                var mainNode = @lock.FindNode(CodabixSystemNodeIdentifiers.MainNode, CodabixFindNodeOptions.ThrowOnNotFound);

                systemNode.RegisterContextMenuAction(nodeService, this.downloadAction);
                systemNode.RegisterContextMenuAction(nodeService, this.wizardAction);
                mainNode.RegisterContextMenuAction(nodeService, this.downloadAction);
                mainNode.RegisterContextMenuAction(nodeService, this.wizardAction);
            }
        }

        /// <summary>
        /// Runs in the reverse order of StartCore: the actions are unregistered first, and the base
        /// stop runs last.
        /// </summary>
        protected override void StopCore() {
            var nodeService = Host.GetServices<ICodabixNodeService>().First();

            using(var @lock = nodeService.EnterLock(CodabixNodeLockMode.ReadWrite)) {
                var systemNode = @lock.FindNode(CodabixSystemNodeIdentifiers.SystemNode, CodabixFindNodeOptions.ThrowOnNotFound);
                var mainNode = @lock.FindNode(CodabixSystemNodeIdentifiers.MainNode, CodabixFindNodeOptions.ThrowOnNotFound);

                systemNode.UnregisterContextMenuAction(nodeService, this.downloadAction);
                systemNode.UnregisterContextMenuAction(nodeService, this.wizardAction);
                mainNode.UnregisterContextMenuAction(nodeService, this.downloadAction);
                mainNode.UnregisterContextMenuAction(nodeService, this.wizardAction);
            }

            base.StopCore();
        }

        /// <summary>
        /// Returns default parameters whatever canUseEvaluationParameters is.
        /// </summary>
        protected override LicenseCodeParameters GetFallbackLicenseParameters(bool canUseEvaluationParameters) =>
            new();
    }
}
