/*
 * Gives node view models a narrow handle on a DdeEditor: every member either forwards to the
 * editor or reads a value from it. Node models create, discard and validate leaves through this
 * context, so the editor stays the single owner of the tree.
 */
using System;

namespace Talratix
{
    /// <summary>
    /// Communicates with DDE on behalf of node models
    /// </summary>
    class DdeContext
    {
        /// <summary>
        /// Set once in the constructor. Every member dereferences it, so a null editor fails on
        /// first use.
        /// </summary>
        private DdeEditor rootViewModel;
        
        public string ProtocolId { get; private set; }
        /// <summary>
        /// Looked up through I18N on every read, so it follows the current language.
        /// </summary>
        public string InterfaceName { get { return I18N.String(I18N.DdeSoftPanelName); } }
        /// <summary>
        /// Negated so that adding a config service is allowed only while the editor has none.
        /// </summary>
        public bool CanAddConfigService { get { return !rootViewModel.HasConfigService; } }

        public bool ShowAdvanced { get { return rootViewModel.ShowAdvanced; } }

        public DdeContext(DdeEditor vm, string protocolId)
        {
            rootViewModel = vm;
            ProtocolId = protocolId;
        }

        public void ServiceLeafSelectionChanged(DdeNodeService sender, DdeNodeLeaf leaf)
        {
            rootViewModel.ServiceLeafSelectionChanged(sender, leaf);
        }
        public DdeEditor GetEditor()
        {
            return rootViewModel;
        }
        /// <summary>
        /// The isConfigService flag is passed through unchanged; the editor decides how the leaf is
        /// built.
        /// </summary>
        public DdeNodeLeaf CreateLeaf(string parentId, NodeLeafTarget target, bool isConfigService)
        {
            return rootViewModel.CreateLeaf(parentId, target, isConfigService);
        }

        public DdeNodeLeaf CreateCommand(string parentId)
        {
            return rootViewModel.CreateCommand(parentId);
        }

        public DdeNodeLeaf CreateNodeChild(string parentId, NodeLeafTarget target, DdeCreationFlags flags)
        {
            return rootViewModel.CreateNodeChild(parentId, target, flags);
        }

        public DdeNodeLeaf CreateCommandResult(string parentId)
        {
            return rootViewModel.CreateCommandResult(parentId);
        }

        public bool DiscardLeaf(string id)
        {
            return rootViewModel.DiscardLeaf(id);
        }

        /// <summary>
        /// Forwards to the editor's ValidityChanged, which has a different name from this method.
        /// </summary>
        public void NodeValidityChanged(string id)
        {
            rootViewModel.ValidityChanged(id);
        }

        public DdeNameValidator GetNameValidator(string targetId)
        {
            return rootViewModel.GetNameValidator(targetId);
        }
    }
}
