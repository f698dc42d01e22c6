/*
 * Four app health levels, from ready and running to error.
 */
namespace Talratix.Model
{
	internal enum AppHealth
	{
		READY,
		RUNNING,
		ATTENTION,
		ERROR
	}
}
