/*
 * Data for the login debug file; it holds only a central URI.
 */
namespace Talratix
{
	internal class LoginDebugData
	{
		public string CentralUri { get; set; }
	}
}
