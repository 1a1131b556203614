/*
 * Propagates this object binding's lifecycle to the bindings of its entity's members. On bind,
 * each member gets a target node: value members marked as node properties bind to this binding's
 * own node. Other value members, and non-value members when this node is a folder, bind to a node
 * found through the member's query identifier. Unbinding reaches every member, while suspend and
 * resume reach members only when recursive.
 */
using System;
using Codabix.Threading;

namespace Codabix.EntityModel {
    public partial class CodabixEntityObjectBinding : CodabixEntityBinding {

        protected override void OnBound(EventArgs e) {
            if (TryGetEntity(out ICodabixEntityObject entity)) {

                var service = Service;
                var node = Node;

                var members = entity.Members;
                for (int i = 0, n = members.Count; i < n; i++) {
                    var member = members[i];

                    if (member is ICodabixEntityValueMember value) {
                        if (value.IsNodeProperty) {
                            // Bind to ourselves
                            member.Binding.Bind(service, node);
                        } else {
                            var query = CodabixNodeQueryIdentifier.Of(member);
                            // When no node matches the member's query, the member is simply left
                            // unbound. Virtual links are followed during the lookup.
                            var targetNode = node.FindNode(query, CodabixFindNodeOptions.FollowVirtualLinks);

                            if (targetNode != null) {
                                // Bind to found node
                                member.Binding.Bind(service, targetNode);
                            }
                        }
                    } else if (node.Type.IsFolderNode()) {
                        // Non-value members are resolved only under folder nodes. Under any other
                        // node type they stay unbound.
                        var query = CodabixNodeQueryIdentifier.Of(member);
                        var targetNode = node.FindNode(query, CodabixFindNodeOptions.FollowVirtualLinks);

                        if (targetNode != null) {
                            // Bind to found node
                            member.Binding.Bind(service, targetNode);
                        }
                    }
                }
            }
            // Member bindings are established before the base handler runs.
            base.OnBound(e);
        }

        protected override void OnUnbound(EventArgs e) {
            if (TryGetEntity(out ICodabixEntityObject entity)) {
                var members = entity.Members;
                for (int i = 0, n = members.Count; i < n; i++) {
                    var member = members[i];
                    // Unbind is called for every member, including those that found no target node
                    // when bound.
                    member.Binding.Unbind();
                }
            }
            base.OnUnbound(e);
        }

        protected override void ResumeCore(bool recursive) {
            // A non-recursive resume changes only this binding and leaves member bindings as they
            // are.
            if (recursive && TryGetEntity(out ICodabixEntityObject entity)) {
                var members = entity.Members;
                for (int i = 0, n = members.Count; i < n; i++) {
                    var member = members[i];
                    member.Binding.Resume(recursive);
                }
            }
            base.ResumeCore(recursive);
        }

        protected override void SuspendCore(bool recursive) {
            if (recursive && TryGetEntity(out ICodabixEntityObject entity)) {
                var members = entity.Members;
                for (int i = 0, n = members.Count; i < n; i++) {
                    var member = members[i];
                    member.Binding.Suspend(recursive);
                }
            }
            base.SuspendCore(recursive);
        }
    }
}
