namespace Talratix
{
    /// <summary>
    /// The device-definition editor that owns the node tree; DdeContext passes the nodes'
    /// requests on to it. Nothing in the app opens the editor (no DdeContext is made), so it
    /// stands here as the contract the nodes call.
    /// </summary>
    internal abstract class DdeEditor : BaseObservable
    {
        public abstract bool HasConfigService { get; }
        public abstract bool ShowAdvanced { get; }

        public abstract void ServiceLeafSelectionChanged(DdeNodeService sender, DdeNodeLeaf leaf);
        public abstract DdeNodeLeaf CreateLeaf(string parentId, NodeLeafTarget target, bool isConfigService);
        public abstract DdeNodeLeaf CreateCommand(string parentId);
        public abstract DdeNodeLeaf CreateNodeChild(string parentId, NodeLeafTarget target, DdeCreationFlags flags);
        public abstract DdeNodeLeaf CreateCommandResult(string parentId);
        public abstract bool DiscardLeaf(string id);
        public abstract void ValidityChanged(string id);
        public abstract DdeNameValidator GetNameValidator(string targetId);
    }
}
