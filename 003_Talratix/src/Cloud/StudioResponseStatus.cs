/*
 * Outcome of a studio call: success, error, or force required.
 */
namespace Talratix.Cloud
{
	internal enum StudioResponseStatus
	{
		Success,
		Error,
		ForceRequired
	}
}
