/*
 * Exits the process after giving the logger up to one second to flush. The finally block makes
 * exit happen even if the wait throws or times out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace LanriLio.Util {
public class Terminator {
  public static void Exit (int exitCode) {
    using (var cancellationTokenSource = new CancellationTokenSource(1000)) {
      try {
        Task.Run(() => Logger.CloseAndFlush()).Wait(cancellationTokenSource.Token);
      } finally {
        Environment.Exit(exitCode);
      }
    }
  }
}
}
