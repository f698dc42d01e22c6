/*
 * Event handler delegate receiving the sender and ShareNameConflictEventArgs.
 */
namespace Talratix.ViewModel
{
	internal delegate void ShareNameConflictEventHandler( object sender, ShareNameConflictEventArgs args );
}
