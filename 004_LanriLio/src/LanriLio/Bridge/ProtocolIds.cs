/*
 * Public constant protocol identifiers in reverse-domain form, all under one shared prefix. As
 * consts they are inlined into each use, so changing one requires recompiling callers in other
 * assemblies.
 */
namespace LanriLio.Bridge
{
  public static class ProtocolIds
  {
    public const string App = "com.dalvadex.app.android";
    public const string BluetoothGatt = "com.dalvadex.bluetoothgatt";
    public const string BluetoothSpp = "com.dalvadex.bluetoothspp";
    public const string BuiltIn = "com.dalvadex.builtin";
    public const string Connector = "com.dalvadex.connector";
    public const string Hue = "com.dalvadex.hue";
    public const string InsteonPLM = "com.dalvadex.insteonplm";
    public const string LAN = "com.dalvadex.lan";
    public const string Notification = "com.dalvadex.notification";
    public const string OpenZWave = "com.dalvadex.openzwave";
  }
}
