/*
 * Defines the Hue protocol. It turns on pairing, automatic unpairing, disabling, unique signatures
 * and letting the user pick a SoftDevice. Its controller page supports remove but not encryption,
 * with link and unlink summary keys. Its editor allows editing and shows a hardware panel with
 * every property type, but has no API, so GetTernUri returns null.
 */
namespace Talratix
{
    /// <summary>
    /// Example: Show how to inherit behaviors from base class and override needed behaviors only
    /// </summary>
    internal class HueProtocol : ProtocolConfig
    {
        public override string DisplayName => I18N.String(I18N.ProtocolNameHue);
        public override string Description => I18N.String(I18N.ProtocolDescHue);
        public override string HelpTopic => I18N.TopicPhilipsHue.ToString();
        public override bool SupportsPairing => true;
        public override bool AutomaticUnpairing => true;
        public override bool SupportsDisable => true;
        public override bool EnforceUniqueSignature => true;
        public override bool AllowUserSelectSoftDevice => true;
        public override ControllerConfig Controllers => controllers;

        public override EditorConfig Editor => editor;
        public override ProtocolInstructionConfig Instructions => instructions;
        public override string ConnectionHelpTopic => "topicHueDeviceConnectionHelp";

        /// <summary>
        /// Built when the instance is created; the titles are resolved through I18N at that point,
        /// while the summary and dialog entries stay as keys.
        /// </summary>
        private readonly ControllerConfig controllers = new ControllerConfig.Builder()
            .SetPageTitle(I18N.String(I18N.McdHuePageTitle))
            .SetTableTitle(I18N.String(I18N.McdHueTableTitle))
            .SetControllerTitle(I18N.String(I18N.McdHueBridgeLabel))
            .SetPairedSummaryRes(I18N.McdLinkSuccess)
            .SetUnpairedSummaryRes(I18N.McdUnlinkSuccess)
            .SetUnpairedAndRemovedSummaryRes(I18N.McdUnlinkRemoveSuccess)
            .SetSupportsRemove(true)
            .SetRemoveDialogContent(I18N.McdHueRemoveConfirmDialogContent)
            .Build();

        private readonly ProtocolInstructionConfig instructions = new ProtocolInstructionConfig(
            I18N.String(I18N.DdiHueProtocolTitle), I18N.String(I18N.DdiHueInstructions), I18N.String(I18N.DdiHueSetupInstructions),InstructionAction.Pairing);

        private readonly EditorConfig editor;

        /// <summary>
        /// Replaces the base editor, which has editing and the panel turned off; SetHasApi is not
        /// called, so HasApi stays false.
        /// </summary>
        public HueProtocol(string id) : base(id)
        {
            editor = new EditorConfig.Builder(this)
                .SetCanEdit(true)
                .SetHwPanelConfig(new HwPanelConfig(HwPanelConfig.AllPvarTypes))
                .Build();
        }
    }
}
