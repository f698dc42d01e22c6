/*
 * Configures the Bluetooth GATT protocol with localized names and help topics, user selection of a
 * soft device, and instructions that open Bluetooth settings. Its editor's hardware panel is
 * limited to the "object" and "bytearray" types.
 */
using static Talratix.I18N;

namespace Talratix
{
	internal class BluetoothGattProtocol : ProtocolConfig
	{
		public override string DisplayName => String(ProtocolNameBluetoothGATT);

		/// <summary>
		/// Expression-bodied, so the platform check runs on every read, unlike the instruction
		/// texts, which are fixed at construction.
		/// </summary>
		public override string Description => 
				AppContext.PlatformApp.GetPlatform() == "PC/Win10" 
				? String(ProtocolDescWindowsBluetoothGATT) 
				: String(ProtocolDescBluetoothGATT);

		public override string HelpTopic => TopicBluetoothGatt.ToString();
		public override bool AllowUserSelectSoftDevice => true;

		private readonly EditorConfig editor;
		public override EditorConfig Editor => editor;

		private readonly ProtocolInstructionConfig instructions =
				new ProtocolInstructionConfig(String(DdiBluetoothGattProtocolTitle),
						String(DdiBluetoothGattInstructions),
						String(DdiBluetoothSetupInstructions),
						InstructionAction.BluetoothSettings);
		public override ProtocolInstructionConfig Instructions => instructions;

		public override string ConnectionHelpTopic => "topicBluetoothGattDeviceConnectionHelp";

		public BluetoothGattProtocol(string id) : base(id)
		{
			editor = new EditorConfig.Builder(this)
					.SetCanEdit(true)
					.SetHasApi(true)
					.SetHwPanelConfig(new HwPanelConfig(new string[] { "object", "bytearray" }))
					.Build();
		}
	}
}
