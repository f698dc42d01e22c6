/*
 * Defines the Z-Wave protocol. It turns on pairing, interactive unpairing, COM port use, disabling
 * and unique signatures, but does not let the user pick a SoftDevice. Its controller page supports
 * both remove and encryption, with inclusion and exclusion summary keys. Its editor allows editing
 * and shows a hardware panel with every property type, but has no API.
 */
namespace Talratix
{
    /// <summary>
    /// Example: Show how to inherit behaviors from base class and override needed behaviors only
    /// </summary>
    internal class ZwaveProtocol : ProtocolConfig
    {
        public override string DisplayName => I18N.String(I18N.ProtocolNameZWave);
        public override string Description => I18N.String(I18N.ProtocolDescZWave);
        public override string HelpTopic => I18N.TopicZwave.ToString();
        public override bool SupportsPairing => true;
        public override bool InteractiveUnpairing => true;
        public override bool UsesCOM => true;
        public override bool SupportsDisable => true;
        public override bool EnforceUniqueSignature => true;
        /// <summary>
        /// Z-Wave is the only protocol here whose controller config turns encryption on.
        /// </summary>
        public override ControllerConfig Controllers => controllers;

        public override EditorConfig Editor => editor;
        public override ProtocolInstructionConfig Instructions => instructions;
        public override string ConnectionHelpTopic => "topicZWaveDeviceConnectionHelp";

        /// <summary>
        /// The summary keys describe inclusion and exclusion, where Hue and Insteon use link and
        /// unlink keys. The controller label is shared with Insteon.
        /// </summary>
        private readonly ControllerConfig controllers = new ControllerConfig.Builder()
            .SetPageTitle(I18N.String(I18N.McdZWavePageTitle))
            .SetTableTitle(I18N.String(I18N.McdZWaveTableTitle))
            .SetControllerTitle(I18N.String(I18N.McdControllerLabel))
            .SetPairedSummaryRes(I18N.McdIncludedSuccess)
            .SetUnpairedSummaryRes(I18N.McdExcludedSuccess)
            .SetUnpairedAndRemovedSummaryRes(I18N.McdExcludedRemoveSuccess)
            .SetSupportsRemove(true)
            .SetSupportsEncryption(true)
            .SetRemoveDialogContent(I18N.McdZWaveRemoveConfirmWarningDialogContent)
            .Build();

        /// <summary>
        /// Resolved once, when the protocol is built; the Pairing action sends the UI into the
        /// pairing flow after the instructions.
        /// </summary>
        private readonly ProtocolInstructionConfig instructions = new ProtocolInstructionConfig(
            I18N.String(I18N.DdiZWaveProtocolTitle), I18N.String(I18N.DdiZWaveInstructions), I18N.String(I18N.DdiZWaveSetupInstructions), InstructionAction.Pairing);

        private readonly EditorConfig editor;

        /// <summary>
        /// Same editor shape as Hue: editing and a panel with all property types, with HasApi left
        /// false, so GetTernUri returns null.
        /// </summary>
        public ZwaveProtocol(string id) : base(id)
        {
            editor = new EditorConfig.Builder(this)
                .SetCanEdit(true)
                .SetHwPanelConfig(new HwPanelConfig(HwPanelConfig.AllPvarTypes))
                .Build();
        }
    }
}
