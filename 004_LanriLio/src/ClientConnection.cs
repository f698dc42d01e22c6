using System;
using System.Threading;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Network;

/// <summary>
/// Base of the bridge's session transports to the cloud edge. A transport reports its start, its
/// close and each arriving message through the session callbacks that the host sets
/// (Reconnected, ClientClosed, MessageArrived). Messages go out only once the session is
/// encrypted, that is after the host has applied a configuration with a key.
/// </summary>
internal abstract class ClientConnection : IMessageSession
{
    protected readonly ServiceHost Host;

    protected ClientConnection(ServiceHost host)
    {
        Host = host;
    }

    public abstract string Name { get; }
    public abstract bool IsReconnectable { get; }
    public abstract bool IsPushCapable { get; }

    public bool IsStarted { get; protected set; }
    public bool IsReady => IsStarted;
    public bool IsEncrypted { get; protected set; }

    public Func<ClientClosedEventArgs, Task> ClientClosed { get; set; }
    public Func<Task> Reconnected { get; set; }
    public Func<MessageEnvelope, Task> MessageArrived { get; set; }

    public abstract Task RunAsync(CancellationToken ct);
    public abstract Task StopAsync();
    public abstract Task SendMessageAsync(Message message);

    public virtual Task ApplyConfigAsync(Config c)
    {
        IsEncrypted = c != null && !string.IsNullOrEmpty(c.AccessToken);
        return Task.CompletedTask;
    }

    protected Task StartSessionAsync(object sender, EventArgs e) => Reconnected?.Invoke() ?? Task.CompletedTask;

    protected Task CloseSessionAsync(object sender, ClientClosedEventArgs e) => ClientClosed?.Invoke(e) ?? Task.CompletedTask;

    protected Task HandleMessageAsync(object sender, MessageEnvelope e) => MessageArrived?.Invoke(e) ?? Task.CompletedTask;
}
