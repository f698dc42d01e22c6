/*
 * A UI connection and its transport each hold a settable reference to the other, so the pair is
 * linked after both exist.
 */
using System.Threading.Tasks;
using Serilog;
using Nito.AsyncEx;

namespace LanriLio.UiConnection
{
  public interface IUiConnection
  {
    IUiTransport UiTransport { get; set; }

    Task DispatchMessageAsync(Message msg);
    Task ReceiveHandlerAsync(Message msg);
  }

  public interface IUiTransport
  {
    IUiConnection LocalConnection { get; set; }

    Task SendAsync(Message msg);
  }
}
