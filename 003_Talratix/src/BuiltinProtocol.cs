/*
 * Configures the built-in protocol as a hidden entry that forbids ownership transfer and carries
 * localized help and instruction texts with no settings action.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class BuiltinProtocol : ProtocolConfig
	{
		public override string DisplayName => String(ProtocolNameBuiltIn);
		public override string Description => String(ProtocolDescBuiltIn);
		public override string HelpTopic => TopicBuiltIn.ToString();
		public override bool Hidden => true;
		public override bool AllowOwnershipTransfer => false;

		private readonly EditorConfig editor;
		public override EditorConfig Editor => editor;

		private readonly ProtocolInstructionConfig instructions =
				new ProtocolInstructionConfig(String(DdiBuiltInProtocolTitle),
						String(DdiBuiltInInstructions),
						String(DdiBuiltInSetupInstructions), InstructionAction.None);
		public override ProtocolInstructionConfig Instructions => instructions;

		public override string ConnectionHelpTopic => "topicBuiltinDeviceConnectionHelp";

		public BuiltinProtocol(string id) : base(id)
		{
			// Only SetCanEdit(false) is applied; HasApi and the hardware panel are left to
			// whatever the builder yields when unset, unlike DefaultProtocol, which sets
			// HasApi(false) explicitly.
			editor = new EditorConfig.Builder(this)
					.SetCanEdit(false)
					.Build();
		}
	}
}
