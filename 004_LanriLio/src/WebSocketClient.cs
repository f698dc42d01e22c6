/*
 * Keeps one WebSocket connection to the server and feeds its text frames into the base client's
 * session as parsed messages. RunAsync connects under stateLock, then marks the client started and
 * opens the session. The socket's open, close and error events settle a pending connect through
 * connectSource, and a close or error on the current socket ends the session. stateLock orders
 * connects, closes and incoming message handling against each other, and sendLock lets only one
 * send run at a time.
 */
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanriLio.Util;
using WebSocketSharp;

using CloseEventArgs = WebSocketSharp.CloseEventArgs;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using Logger = LanriLio.Util.Logger;
using LanriLio.Network;
using Message = LanriLio.Message;
using WebSocket = WebSocketSharp.WebSocket;

sealed class WebSocketClient : ClientConnection, IMessageSession
{
	static readonly Logger log = Logger.GetInstance("WebSocketTransport", "Network");
	WebSocket socket;
	/// <summary>
	/// Settled by whichever comes first of open, close, error or cancellation; later attempts to
	/// settle it are ignored.
	/// </summary>
	TaskCompletionSource<WebSocket> connectSource;
	LanriLio.Config config;
	Func<bool, CancellationToken, Task<Uri>> uriResolver;
	/// <summary>
	/// Counts connects since the last successful open; it picks which connects pass true to the URI
	/// resolver.
	/// </summary>
	int connectAttempts;

	readonly AsyncLock stateLock = new AsyncLock();
	readonly AsyncLock sendLock = new AsyncLock();

	public override string Name => "ws";
	public override bool IsReconnectable => true;
	public override bool IsPushCapable => true;

	public WebSocketClient(ServiceHost host) : base(host)
	{
		uriResolver = host.ResolveUriAsync;
		config = host.Config;
	}

	/// <summary>Takes the configuration the next connect reads its token and certificate from.</summary>
	public override Task ApplyConfigAsync(LanriLio.Config c)
	{
		config = c;
		return base.ApplyConfigAsync(c);
	}

	public override async Task RunAsync(CancellationToken cancellationToken)
	{
		// Holding stateLock here means a close or message event cannot act until IsStarted is set;
		// a second call while started does nothing.
		using (await stateLock.LockAsync())
		{
			if (!IsStarted)
			{
				await ConnectAsync(cancellationToken);
				IsStarted = true;
				await StartSessionAsync(this, EventArgs.Empty);
			}
		}
	}

	public override async Task StopAsync()
	{
		using (await stateLock.LockAsync())
		{
			// Clears socket and IsStarted, so close events that arrive later from this socket are
			// ignored.
			CloseSocket(socket);
		}
	}

	async Task ConnectAsync(CancellationToken cancellationToken)
	{
		if (socket == null)
		{
			// The counter is read before it is incremented: calls with values 0, 5, 10 and so on
			// pass true. Once OnOpen resets it, the next connect passes true again.
			var loss = connectAttempts++ % 5 == 0;
			var url = await uriResolver(loss, cancellationToken);

			// The extra arguments are the subprotocols requested in the handshake.
			socket = new WebSocket(url.ToString(), "access_token", config.AccessToken);

			if (socket.IsSecure)
			{
				// A client certificate is set up only when both the Pfx and the access token are
				// present; otherwise only the server chain is checked.
				if (!string.IsNullOrEmpty(config.Pfx) && !string.IsNullOrEmpty(config.AccessToken))
				{
					var validator = new CertificateValidator(config.Pfx, config.AccessToken, false);

					socket.SslConfiguration.ClientCertificates = validator.Certificates;
					socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
					socket.SslConfiguration.ClientCertificateSelectionCallback = validator.SelectClientCertificate;
					socket.SslConfiguration.ServerCertificateValidationCallback = validator.ValidateServerCertificate;
				}
				else
				{
					socket.SslConfiguration.ServerCertificateValidationCallback = ChainTrustValidator.Validate;
				}
			}

			socket.OnOpen += OnOpen;
			socket.OnClose += OnClose;
			socket.OnError += OnError;
			socket.OnMessage += OnMessage;

			if (cancellationToken.IsCancellationRequested)
			{
				CloseSocket(socket);
				cancellationToken.ThrowIfCancellationRequested();
			}

			// Asynchronous continuations keep the event thread that settles this task from
			// resuming ConnectAsync inline while it still holds stateLock.
			connectSource = new TaskCompletionSource<WebSocket>(TaskCreationOptions.RunContinuationsAsynchronously);

			cancellationToken.Register(OnConnectCanceled);

			try
			{
				socket.Connect();
				// Waits for OnOpen; close, error or cancellation make this throw instead.
				await connectSource.Task;
				log.Debug("WebSocket connected.");
			}
			catch (Exception)
			{
				// Marks the faulted task's exception as observed before the socket is torn down
				// and the error is rethrown.
				TaskExtensions2.ObserveExceptions(connectSource.Task, false);
				CloseSocket(socket);

				throw;
			}
		}
	}

	void OnOpen(object sender, EventArgs e)
	{
		connectAttempts = 0;
		connectSource.TrySetResult(socket);
	}

	void OnConnectCanceled()
	{
		connectSource.TrySetException(new OperationCanceledException("WebSocket connect canceled."));
	}

	void OnClose(object sender, CloseEventArgs e)
	{
		log.Warning($"WebSocket closed; Code=[{e.Code}] Reason=[{e.Reason}]");
		connectSource.TrySetException(new TransportException($"Unable to connect to server reason=[{e.Reason}]"));

		// While connecting, IsStarted is false, so this does nothing and ConnectAsync's catch
		// handles the failure.
		TaskExtensions2.ObserveExceptions(HandleClosedAsync((WebSocket)sender, e.Reason, e.Code), true);
	}

	void OnError(object sender, ErrorEventArgs e)
	{
		log.Info($"WebSocket cause=[{e.Message}] error=[{e.Exception.Message}]");
		connectSource.TrySetException(new TransportException($"Unable to connect to server. message=[{e.Message}]"));

		TaskExtensions2.ObserveExceptions(HandleClosedAsync((WebSocket)sender, e.Message, 0), true);
	}

	async Task HandleClosedAsync(WebSocket closedSocket, string reason, int code = 0)
	{
		using (await stateLock.LockAsync())
		{
			if (IsStarted == true)
			{
				// Events from a socket that has already been replaced are ignored.
				if (closedSocket == socket)
				{
					CloseSocket(closedSocket);

					// Close code 4000 is reported as a logout; any other code, and every error, is
					// reported as unexpected.
					if (code == 4000)
						await CloseSessionAsync(this, new ClientClosedEventArgs(reason, ReasonCode.Logout));
					else
						await CloseSessionAsync(this, new ClientClosedEventArgs(reason, ReasonCode.Unexpected));
				}
			}
		}
	}

	void CloseSocket(WebSocket closing)
	{
		if (closing == socket)
		{
			IsStarted = false;
			socket = null;
		}

		if (closing != null)
		{
			try
			{
				closing.Close(1000, ResourceStrings.Lookup(12470));
			}
			catch (Exception ex)
			{
				log.Warning(ResourceStrings.Lookup(12455) + ex.Message);
			}
			finally
			{
				((IDisposable)closing).Dispose();
			}
		}
	}

	/// <summary>
	/// Every exception is caught and logged here, because nothing awaits this handler.
	/// </summary>
	async void OnMessage(object sender, MessageEventArgs e)
	{
		try
		{
			if (e.IsText == false)
			{
				log.Warning(ResourceStrings.Lookup(12297));
				return;
			}

			var data = e.Data;

			if (data.Length > 0)
			{
				Message message;
				try
				{
					message = new Message(data);
				}
				catch
				{
					log.Warning(ResourceStrings.Lookup(12335), data);
					return;
				}

				// Messages are dispatched under stateLock, so none is handled during a connect or
				// close or after the session has ended.
				using (await stateLock.LockAsync())
				{
					if (IsStarted == true)
					{
						await HandleMessageAsync(this, new MessageEnvelope(message));
					}
				}
			}
		}
		catch (Exception ex)
		{
			log.Error(string.Format(ResourceStrings.Lookup(12361), ex));
		}
	}

	public override async Task SendMessageAsync(Message message)
	{
		var json = message.GetJson().ToString(Formatting.None);

		using (await sendLock.LockAsync())
		{
			try
			{
				// Sends only while IsEncrypted is true; otherwise the call returns without
				// sending.
				if (IsEncrypted == true)
				{
					// The blocking Send runs on a thread-pool thread while sendLock keeps sends in
					// order.
					await Task.Run(() => socket.Send(json));
				}
			}
			catch (Exception ex)
			{
				throw new TransportException(socket == null ? ResourceStrings.Lookup(12386) : ResourceStrings.Lookup(12677) + ex);
			}
		}
	}
}
