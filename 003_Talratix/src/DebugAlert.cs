/*
 * Logs an error message together with the current stack trace through Serilog.
 */
using System.Diagnostics;

namespace Talratix {
	static class DebugAlert {
		public static void Fail(string msg, string details) {
			Fail(msg + "\n" + details);
		}

		public static void Fail(string msg) {
			StackTrace stackTrace = new StackTrace(true);
			Serilog.Log.Error("ERROR: "+msg+"\n\n"+stackTrace);
		}
	}
}
