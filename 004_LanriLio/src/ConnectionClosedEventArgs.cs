/*
 * Holds a message and a CloseReason as event data; both are assigned only in the constructor,
 * because the property setters are private.
 */
using System;
using LanriLio.EdgeConnection;

internal sealed class ConnectionClosedEventArgs : EventArgs {
    private string _message;
    private CloseReason _reason;

    /// <summary>
    /// A null message is stored unchanged, with no check or default.
    /// </summary>
    public ConnectionClosedEventArgs(string message, CloseReason reason) {
        this.Message = message;
        this.Reason = reason;
    }

    public string Message {
        get {
            return this._message;
        }
        private set {
            this._message = value;
        }
    }

    public CloseReason Reason {
        get {
            return this._reason;
        }
        private set {
            this._reason = value;
        }
    }
}
