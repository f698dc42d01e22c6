/*
 * Defines the connector protocol: localized name, description and help topic, unique signatures, a
 * fixed connection help topic, instructions with no follow-up action, and an editor that allows
 * editing but has no API.
 */
namespace Talratix
{
    /// <summary>
    /// Example: Show how to inherit behaviors from base class and override needed behaviors only
    /// </summary>
    internal class ConnectorProtocol : ProtocolConfig
    {
        public override string DisplayName => I18N.String(I18N.ProtocolNameConnector);
        public override string Description => I18N.String(I18N.ProtocolDescConnector);
        public override string HelpTopic => I18N.TopicConnector.ToString();
        public override bool EnforceUniqueSignature => true;
        public override EditorConfig Editor => editor;
        public override ProtocolInstructionConfig Instructions => instructions;
        public override string ConnectionHelpTopic => "topicConnectorDeviceConnectionHelp";

        /// <summary>
        /// These instruction strings are resolved once, when the instance is built, while
        /// DisplayName and Description are looked up on every read.
        /// </summary>
        private readonly ProtocolInstructionConfig instructions = new ProtocolInstructionConfig(
            I18N.String(I18N.DdiConnectorProtocolTitle), I18N.String(I18N.DdiConnectorInstructions), I18N.String(I18N.DdiConnectorSetupInstructions), InstructionAction.None);
        private readonly EditorConfig editor;

        /// <summary>
        /// The editor is built here rather than in a field initializer because the builder needs
        /// this, which initializers cannot use. With HasApi false, GetTernUri returns null.
        /// </summary>
        public ConnectorProtocol(string id) : base(id)
        {
            editor = new EditorConfig.Builder(this)
                .SetCanEdit(true)
                .SetHasApi(false)
                .Build();
        }
    }
}
