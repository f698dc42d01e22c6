/*
 * Delegate that takes an action and returns a Task, so callers can await it.
 */
using System.Threading.Tasks;
using System;

namespace Talratix.ViewModel
{
	internal delegate Task MarshalPropertyChange(Action action);
}
