/*
 * Abstracts a WebSocket client. Connect returns no task and takes a URI, subprotocols, headers and
 * a cancellation token. Sending is async and carries text or binary bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

internal interface IWebSocketConnection
{
  string Address { get; }

  event EventHandler Connected;
  event EventHandler<FrameEventArgs> MessageReceived;
  event EventHandler<SessionEventArgs> ErrorOccurred;
  event EventHandler Closed;
  event EventHandler Reconnecting;

  void Connect(Uri uri, IEnumerable<string> protocols, IDictionary<string, string> headers, CancellationToken cancellationToken);
  Task SendAsync(PayloadKind kind, byte[] payload, CancellationToken cancellationToken);
  void Close(WebSocketCloseCode code, string reason, CancellationToken cancellationToken);
}

internal enum WebSocketCloseCode
{
  /// <summary>
  /// The numbers match the WebSocket close status codes. 1004 is absent, and the protocol never
  /// sends 1005 or 1006 in a close frame.
  /// </summary>
  NormalClosure = 1000,
  GoingAway = 1001,
  ProtocolError = 1002,
  UnsupportedData = 1003,
  NoStatusReceived = 1005,
  AbnormalClosure = 1006,
  InvalidPayload = 1007,
  PolicyViolation = 1008,
  MessageTooBig = 1009,
  ExtensionRequired = 1010,
  InternalError = 1011,
  TlsHandshakeFailure = 1015,
}

internal enum PayloadKind
{
  Text,
  Binary,
}
