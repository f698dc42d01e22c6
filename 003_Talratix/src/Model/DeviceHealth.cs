/*
 * Device health states, ranging from unknown and available to error and fatal.
 */
namespace Talratix.Model
{
	internal enum DeviceHealth
	{
		UNKNOWN,
		AVAILABLE,
		CONNECTING,
		IN_USE,
		ATTENTION,
		ERROR,
		FATAL
	}
}
