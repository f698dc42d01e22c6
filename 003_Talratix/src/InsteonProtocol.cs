/*
 * Defines the Insteon protocol. It turns on pairing, interactive unpairing, COM port use,
 * disabling, unique signatures and letting the user pick a SoftDevice. Its controller page
 * supports remove and shows a warning in the remove dialog, but has no encryption. Its editor
 * allows editing and exposes an API, so GetTernUri gives a URI, but it has no hardware panel.
 */
namespace Talratix
{
    /// <summary>
    /// Example: Show how to inherit behaviors from base class and override needed behaviors only
    /// </summary>
    internal class InsteonProtocol : ProtocolConfig
    {
        public override string DisplayName => I18N.String(I18N.ProtocolNameInsteon);
        public override string Description => I18N.String(I18N.ProtocolDescInsteon);
        public override string HelpTopic => I18N.TopicInsteon.ToString();
        public override bool SupportsPairing => true;
        public override bool InteractiveUnpairing => true;
        public override bool UsesCOM => true;
        public override bool SupportsDisable => true;
        public override bool EnforceUniqueSignature => true;
        public override bool AllowUserSelectSoftDevice => true;
        public override ControllerConfig Controllers => controllers;
        public override EditorConfig Editor => editor;
        public override ProtocolInstructionConfig Instructions => instructions;
        public override string ConnectionHelpTopic => "topicInsteonDeviceConnectionHelp";

        /// <summary>
        /// Titles are localized here; the summary keys are the same link and unlink keys Hue uses,
        /// but the controller label is the generic one.
        /// </summary>
        private readonly ControllerConfig controllers = new ControllerConfig.Builder()
            .SetPageTitle(I18N.String(I18N.McdInsteonPageTitle))
            .SetTableTitle(I18N.String(I18N.McdInsteonTableTitle))
            .SetControllerTitle(I18N.String(I18N.McdControllerLabel))
            .SetPairedSummaryRes(I18N.McdLinkSuccess)
            .SetUnpairedSummaryRes(I18N.McdUnlinkSuccess)
            .SetUnpairedAndRemovedSummaryRes(I18N.McdUnlinkRemoveSuccess)
            .SetSupportsRemove(true)
            .SetRemoveDialogContent(I18N.McdInsteonRemoveConfirmWarningDialogContent)
            .Build();

        /// <summary>
        /// Strings are resolved once, when the protocol is built; the action tells the UI to follow
        /// with pairing.
        /// </summary>
        private readonly ProtocolInstructionConfig instructions = new ProtocolInstructionConfig(
            I18N.String(I18N.DdiInsteonProtocolTitle), I18N.String(I18N.DdiInsteonInstructions), I18N.String(I18N.DdiInsteonSetupInstructions), InstructionAction.Pairing);
        private readonly EditorConfig editor;

        /// <summary>
        /// This editor has an API and no hardware panel, the opposite of Hue and Z-Wave.
        /// </summary>
        public InsteonProtocol(string id) : base(id)
        {
            editor = new EditorConfig.Builder(this)
                .SetCanEdit(true)
                .SetHasApi(true)
                .Build();
        }
    }
}
