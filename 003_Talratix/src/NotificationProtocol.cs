/*
 * Configures a visible notification protocol that forbids ownership transfer and overrides no
 * editor. Its instructions hold empty title, body and setup texts with no action.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class NotificationProtocol : ProtocolConfig
	{
		public override string DisplayName => String(ProtocolNameNotification);
		public override string Description => String(ProtocolDescNotification);
		public override bool AllowOwnershipTransfer => false;

		private readonly ProtocolInstructionConfig instructions = 
				new ProtocolInstructionConfig("", "", "", InstructionAction.None);
		public override ProtocolInstructionConfig Instructions => instructions;

		public NotificationProtocol(string id) : base(id) { }
	}
}
