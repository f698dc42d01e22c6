/*
 * Configures the Bluetooth SPP protocol much like GATT, but it reports no known device identity,
 * supports templates and turns off discovery from home. Its editor is built without a hardware
 * panel configuration.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class BluetoothSppProtocol : ProtocolConfig
	{
		public override string DisplayName => String(ProtocolNameBluetoothSPP);

		/// <summary>
		/// Reevaluated on each read; the Windows text is chosen only when the platform string is
		/// exactly "PC/Win10".
		/// </summary>
		public override string Description => 
				AppContext.PlatformApp.GetPlatform() == "PC/Win10" 
				? String(ProtocolDescWindowsBluetoothSPP) 
				: String(ProtocolDescBluetoothSPP);

		public override string HelpTopic => TopicBluetoothSpp.ToString();
		public override bool KnowsDeviceIdentity => false;
		public override bool SupportsTemplate => true;
		public override bool DiscoveryFromHome => false;

		private readonly EditorConfig editor;
		public override EditorConfig Editor => editor;

		/// <summary>
		/// Uses the same setup text and settings action as the GATT protocol; only the title and
		/// the instructions differ.
		/// </summary>
		private readonly ProtocolInstructionConfig instructions = 
				new ProtocolInstructionConfig(String(DdiBluetoothSppProtocolTitle),
						String(DdiBluetoothSppInstructions), 
						String(DdiBluetoothSetupInstructions),
						InstructionAction.BluetoothSettings);
		public override ProtocolInstructionConfig Instructions => instructions;

		public override string ConnectionHelpTopic => "topicBluetoothSppDeviceConnectionHelp";

		public BluetoothSppProtocol(string id) : base(id)
		{
			editor = new EditorConfig.Builder(this)
					.SetCanEdit(true)
					.SetHasApi(true)
					.Build();
		}
	}
}
