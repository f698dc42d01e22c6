/*
 * Contract for a disposable runtime. It has ready, running, paused and disposed flags, named
 * syscalls and JSON variables. It calls functions by name, returns a token for each callback
 * subscription, and can be reset.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio.Adapters;

internal interface IAdapterRuntime : IDisposable
{
  bool IsReady { get; }
  bool IsRunning { get; }
  bool IsPaused { get; }
  bool IsDisposed { get; }

  Task StartAsync();
  Task StopAsync();
  void RegisterSyscall(string name, SyscallHandler handler);
  void SetVariable(string name, JToken value);
  void RemoveVariable(string name);
  Task<JToken> InvokeAsync(string functionName, params JToken[] args);
  CallbackToken Subscribe(Action<JToken[]> callback);
  void Reset();
}
