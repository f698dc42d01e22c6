/*
 * Provides ordered, acknowledged delivery with a sliding window on both sides. Inbound messages go
 * through HandleMessageAsync, which reads their acknowledgement in ProcessAck, delivers in-order
 * ones to sendMessageCallback, buffers early ones in rudpQueue and answers with acks. Outbound
 * messages queued by EnqueueAsync are moved into sendQueue by ProcessOutput while the window
 * allows, then SendInternal hands them to messageReceivedCallback stamped with the current
 * cumulative ack. A one-shot timer resends the oldest unacknowledged message and backs off before
 * reporting a fatal error. Callers run OpenAsync, then set LastRecvSequence and LastSendSequence
 * once each, before traffic flows.
 */
#define TALRATIX_LOG_VERBOSE

using LanriLio;
using LanriLio.Util;
using Nito.AsyncEx;
using Org.BouncyCastle.Crypto;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

class ReliableChannel
{
	static readonly Logger log = Logger.GetInstance(ResourceStrings.Lookup(13685), ResourceStrings.Lookup(7670));

	static readonly TimeSpan RealtimeTimeoutInitial = TimeSpan.FromSeconds(3.0);

	ServiceHost connectionInfo;

	const int MaxResendCount = 100;
	/// <summary>
	/// Send window size after OpenAsync and after every timeout or repeated duplicate ack.
	/// </summary>
	const int MaxInputUnitNum = 1;
	const int MaxWindowSize = 20; //  スライディングウィンドウ法と再送を行う際の最大ウィンドウサイズ
	const int AcknowledgeCountMax = 20;
	const int ResetWindowSizeCount = 2;
	const int ResendRetryCount = 2; // 再送指示を行ってから再送せずにResendRetryCountだけ再送指示が来たらもう一回再送を行う
	const int WindowSizeDistance = 100; // 受信キューで一時的に待機させるシーケンス番号の数
	const int RealtimeDisconnectCount = 3;

	/// <summary>
	/// Inbound messages that arrived ahead of the expected sequence, keyed by sequence;
	/// HandleMessageAsync stops adding once it holds MaxWindowSize entries.
	/// </summary>
	ConcurrentDictionary<ulong, Message> rudpQueue;
	Timer rudpSendTimer; // RUDP 再送指示確認タイマー
	TimeSpan rudpTimeout; // RUDP タイムアウト時間
	/// <summary>
	/// Sequence of the oldest outgoing message not yet acknowledged by the peer; it only moves
	/// forward, in ProcessAck and HandshakeAsync.
	/// </summary>
	ulong? lastRecvSequence = null;
	int resendRetryCount; // RUDP 再送指示のカウント数
	/// <summary>
	/// Consecutive send-timer expiries without ack progress; ProcessAck resets it when the ack
	/// advances.
	/// </summary>
	int retryFlag;
	int disconnectionCount; // RUDP 欠落した回数
	/// <summary>
	/// Outgoing messages waiting for room in the send window, bounded at WindowSizeDistance, so
	/// AddAsync waits while it is full.
	/// </summary>
	AsyncCollection<Message> receivedMessageQueue;
	CancellationToken cancelToken;
	/// <summary>
	/// Next inbound sequence expected in order; SendInternal sends it as the cumulative
	/// AckSequence.
	/// </summary>
	ulong? lastSendSequence = null;
	Timer acknowledgeTimer;
	bool isRealtimeStreaming; // RUDPによるリアルタイムストリーミングが開始されているか？
	/// <summary>
	/// While true, ProcessOutput and RetryHead send nothing; BeginCloseAsync sets it and a
	/// successful HandshakeAsync clears it.
	/// </summary>
	bool receiveMode;

	/// <summary>
	/// Sent but unacknowledged messages keyed by sequence; access goes through sendQueueMutex.
	/// </summary>
	Dictionary<ulong, PendingMessage> sendQueue;
	int sendWindowSize;

	Func<Message, Task<bool>> messageReceivedCallback;
	Func<Message, Task> sendMessageCallback;
	Func<string, EdgeConnection.CloseReason, Task> fatalErrorCallback;

	void ThrowExceptionIfNotStarted()
	{
		if (!isRealtimeStreaming)
		{
			throw new InvalidOperationException(ResourceStrings.Lookup(13590));
		}
	}

	/// <summary>
	/// Settable only after OpenAsync and only once per open, because OpenAsync resets it to null.
	/// </summary>
	public ulong LastRecvSequence
	{
		set
		{
			ThrowExceptionIfNotStarted();
			if (lastRecvSequence != null) throw new InvalidOperationException(ResourceStrings.Lookup(13570));
			lastRecvSequence = value;
		}
	}

	public ulong LastSendSequence
	{
		set
		{
			ThrowExceptionIfNotStarted();
			if (lastSendSequence != null) throw new InvalidOperationException(ResourceStrings.Lookup(13570));
			lastSendSequence = value;
		}
	}

	readonly TimeSpan SendResolution = TimeSpan.FromSeconds(1.0);
	readonly Stopwatch SendStopwatch = new Stopwatch();

	readonly Queue<Message> streamingQueue = new Queue<Message>();
	readonly AsyncLock initMutex = new AsyncLock();
	readonly AsyncLock sendQueueMutex = new AsyncLock();

	public ReliableChannel(ServiceHost info, Func<Message, Task<bool>> messageReceivedCallback, Func<Message, Task> sendMessageCallback, Func<string, EdgeConnection.CloseReason, Task> fatalErrorCallback)
	{
		connectionInfo = info;
		this.messageReceivedCallback = messageReceivedCallback;
		this.sendMessageCallback = sendMessageCallback;
		this.fatalErrorCallback = fatalErrorCallback;

		SendStopwatch.Start();
		// The source is cancelled before disposal, so cancelToken stays cancelled. TakeAsync with
		// it returns a queued item or fails at once instead of waiting for one.
		using (var cs = new CancellationTokenSource())
		{
			cs.Cancel();
			this.cancelToken = cs.Token;
		}
	}

	public async Task OpenAsync()
	{
		using (await initMutex.LockAsync())
		{
			if (isRealtimeStreaming)
			{
				return;
			}

			log.Info(ResourceStrings.Lookup(4436));
			using (await sendQueueMutex.LockAsync())
			{
				// Reset under the send lock so an output pass still holding it cannot see
				// half-reset window state.
				sendQueue = new Dictionary<ulong, PendingMessage>();
				sendWindowSize = MaxInputUnitNum;
				receiveMode = false;
			}
			rudpQueue = new ConcurrentDictionary<ulong, Message>();
			rudpTimeout = RealtimeTimeoutInitial;
			receivedMessageQueue = new AsyncCollection<Message>(
				new ConcurrentQueue<Message>(), WindowSizeDistance);
			lastRecvSequence = null;
			lastSendSequence = null;
			resendRetryCount = 0;
			retryFlag = 0;
			disconnectionCount = 0;
			// フラグを立てる
			isRealtimeStreaming = true;
			log.Info(ResourceStrings.Lookup(4445));
		}
	}

	public async Task CloseAsync()
	{
		using (await initMutex.LockAsync())
		{
			if (!isRealtimeStreaming)
			{
				return;
			}

			log.Info(ResourceStrings.Lookup(4454));
			// The field is cleared before disposal so a later in-order message sees no timer and
			// can start a fresh one.
			var timer = acknowledgeTimer;
			acknowledgeTimer = null;
			timer?.Dispose();
			using (await sendQueueMutex.LockAsync())
			{
				// Waits until any running timeout callback has finished, so no resend fires after
				// close.
				await CancelSendTimer();
			}
			// 終わり
			receivedMessageQueue?.CompleteAdding();
			receivedMessageQueue = null;
			isRealtimeStreaming = false;
			log.Info(ResourceStrings.Lookup(4460));
		}
	}

	public async Task DrainPendingAsync()
	{
		ThrowExceptionIfNotStarted();
		// Delivers buffered messages while they continue the sequence without a gap; e.g.
		// expecting 7 with 7 and 8 buffered but not 9, it delivers 7 and 8 and stops expecting 9.
		while (rudpQueue.TryRemove(lastSendSequence.Value, out var message))
		{
			lastSendSequence++;
			await sendMessageCallback(message);
		}
	}

	public async Task HandleMessageAsync(Message message)
	{
		ThrowExceptionIfNotStarted();
		try
		{
			// Every inbound message is checked for an acknowledgement first, whatever its type; a
			// message with no AckSequence leaves the send side untouched.
			await ProcessAck(message);
			// Messages of this type are consumed by ProcessAck alone and are never delivered or
			// acknowledged.
			if (message.Type == ResourceStrings.Lookup(13665))
			{
				return;
			}

			if (!message.Sequence.HasValue)
			{
				await sendMessageCallback(new SessionMessage(message));
				return;
			}

			// A message carrying a session cookie is delivered at once, outside the sequence
			// check, and acknowledged.
			if (message.SessionCookie.HasValue)
			{
				await sendMessageCallback(message);
				TaskExtensions2.ObserveExceptions(SendAcknowledge(), true);
				return;
			}

			if (message.Sequence == lastSendSequence)
			{
				disconnectionCount = 0;
				lastSendSequence++;
				await sendMessageCallback(message);
				await DrainPendingAsync();
				// With a secure connection the ack is delayed by SendResolution, so a burst of
				// in-order messages shares one ack, or none if an outgoing message carries it
				// first.
				if (AppConstants.UseSecureConnection)
				{
					if (acknowledgeTimer == null)
					{
						acknowledgeTimer = new Timer(AcknowledgeTimeoutCallback, this, SendResolution, Timeout.InfiniteTimeSpan);
					}
				}
				else
				{
					TaskExtensions2.ObserveExceptions(SendAcknowledge(), true);
				}
				return;
			}

			// When the buffer is full, the message is dropped without an ack or a disconnection
			// count; the sender resends it later.
			if (rudpQueue.Count >= MaxWindowSize)
			{
				return;
			}

			ulong sequence = message.Sequence.Value;
			// The subtraction wraps for sequences behind the expected one and the cast makes them
			// negative. Expecting 10: sequence 12 gives 1 and is buffered, 9 gives -2 and is only
			// re-acknowledged, 5000 gives 4989 and is counted. Distances 20 to 100 fall through
			// every branch and are ignored.
			long distance = (long)(sequence - lastSendSequence - 1).Value;
			if (distance >= 0 && distance < MaxWindowSize)
			{
				disconnectionCount = 0;
				rudpQueue[sequence] = message;
				TaskExtensions2.ObserveExceptions(SendAcknowledge(), true);
			}
			else if (distance + WindowSizeDistance < 0)
			{
				log.Debug(ResourceStrings.Lookup(13669), sequence, lastSendSequence, message);
				disconnectionCount++;
			}
			else if (distance > WindowSizeDistance)
			{
				log.Debug(ResourceStrings.Lookup(13990), sequence, lastSendSequence, message);
				disconnectionCount++;
			}
			else if (distance < 0)
			{
				TaskExtensions2.ObserveExceptions(SendAcknowledge(), true);
			}

			// Only far-out sequences raise the count, and any in-order or buffered message resets
			// it, so the fourth consecutive one closes the connection.
			if (disconnectionCount > RealtimeDisconnectCount)
			{
				string error = string.Format(ResourceStrings.Lookup(14054), RealtimeDisconnectCount);
				log.Error(error);
				TaskExtensions2.ObserveExceptions(fatalErrorCallback(error, EdgeConnection.CloseReason.Fatal), true);
			}
		}
		catch (Exception ex)
		{
			// Any failure here closes the connection; a failed decryption is reported with its own
			// close reason.
			string error = string.Format(ResourceStrings.Lookup(13884) + ex.Message);
			log.Error(error);
			TaskExtensions2.ObserveExceptions(fatalErrorCallback(error, ex is InvalidCipherTextException ? EdgeConnection.CloseReason.DecryptionFailed : EdgeConnection.CloseReason.Error), true);
		}
	}

	async Task<bool> SendInternal(Message m)
	{
		m.AckSequence = lastSendSequence;
		// Advertises the free buffer slots; e.g. 5 buffered messages give 15.
		m.ReceiveWindow = MaxWindowSize - rudpQueue?.Count;
		bool result = await messageReceivedCallback(m);
		if (result)
		{
			// The outgoing message already carries the cumulative ack, so the pending delayed ack
			// is dropped.
			acknowledgeTimer?.Dispose();
			acknowledgeTimer = null;
		}
		return result;
	}

	/// <summary>
	/// Sends directly, bypassing the window and sendQueue, so these messages are never
	/// retransmitted.
	/// </summary>
	public Task<bool> SendAsync(SessionMessage m)
	{
		m.Src = connectionInfo.AndroidId;
		m.Dst = connectionInfo.ServerId;
		ThrowExceptionIfNotStarted();
		return SendInternal(m);
	}

	async Task ProcessOutput()
	{
		using (await sendQueueMutex.LockAsync())
		{
			if (receiveMode)
			{
				return;
			}

			bool sent = false;
			// Fills the window only as far as sendWindowSize; each message is recorded with its
			// send time before it goes out, so the timeout can be measured from it.
			while (sendQueue.Count < sendWindowSize)
			{
				Message m;
				try
				{
					m = await receivedMessageQueue.TakeAsync(cancelToken);
				}
				catch (Exception)
				{
					break;
				}

				sendQueue[m.Sequence.Value] = new PendingMessage(m, SendStopwatch.Elapsed);
				await SendInternal(m);
				sent = true;
			}

			if (sent)
			{
				StartSendTimer();
			}
		}
	}

	public async Task EnqueueAsync(Message m)
	{
		ThrowExceptionIfNotStarted();
		var queue = receivedMessageQueue;
		try
		{
			if (queue == null)
			{
				return;
			}

			await queue.AddAsync(m);
			TaskExtensions2.ObserveExceptions(ProcessOutput(), true);
		}
		catch (InvalidOperationException)
		{
		}
	}

	/// <summary>
	/// Resends the unbroken run of pending messages starting at the oldest unacknowledged one and
	/// refreshes their send times. It stops at the first gap and returns false as soon as one send
	/// fails. Callers must hold sendQueueMutex.
	/// </summary>
	async Task<bool> ResendAll()
	{
		bool sent = false;
		ulong i = lastRecvSequence.Value;
		while (sendQueue.TryGetValue(i, out var record))
		{
			record.ReceivedAt = SendStopwatch.Elapsed;
			if (!await SendInternal(record.Message))
			{
				return false;
			}

			sent = true;
			i++;
		}

		if (sent)
		{
			StartSendTimer();
		}
		return sent;
	}

	/// <summary>
	/// Resends only the oldest unacknowledged message. StartSendTimer does not replace an existing
	/// timer, so the timer keeps its current schedule.
	/// </summary>
	async Task<bool> RetryHead()
	{
		bool sent = false;
		using (await sendQueueMutex.LockAsync())
		{
			if (!receiveMode && lastRecvSequence.HasValue && sendQueue.TryGetValue(lastRecvSequence.Value, out var record))
			{
				record.ReceivedAt = SendStopwatch.Elapsed;
				sent = await SendInternal(record.Message);
				StartSendTimer();
			}
		}
		return sent;
	}

	async Task ProcessAck(Message m)
	{
		if (!lastRecvSequence.HasValue)
		{
			return;
		}

		if (m.Type == ResourceStrings.Lookup(13665) && m.AckSequence == lastRecvSequence)
		{
			// The counter is reset only when the ack advances, so from the third identical ack
			// onward every further one shrinks the window and resends the head.
			resendRetryCount++;
			if (resendRetryCount > ResendRetryCount)
			{
				sendWindowSize = MaxInputUnitNum;
				TaskExtensions2.ObserveExceptions(RetryHead(), true);
			}
			return;
		}

		// A lifted comparison with a null AckSequence is false, so messages without an ack return
		// here.
		if (!(m.AckSequence > lastRecvSequence))
		{
			return;
		}

		ulong previous = lastRecvSequence.Value;
		lastRecvSequence = m.AckSequence;
		resendRetryCount = 0;
		retryFlag = 0;
		using (await sendQueueMutex.LockAsync())
		{
			for (ulong i = previous; i < lastRecvSequence; i++)
			{
				sendQueue.Remove(i);
			}
			// The window grows by one per advancing ack, capped by the peer's advertised window
			// and MaxWindowSize; a message that advances the ack without ReceiveWindow throws
			// here.
			sendWindowSize = Math.Min(Math.Min(sendWindowSize + 1, m.ReceiveWindow.Value), MaxWindowSize);
			// Halving undoes earlier backoff but never goes below the initial 3 seconds.
			rudpTimeout = TimeSpan.FromTicks(Math.Max(rudpTimeout.Ticks / 2, RealtimeTimeoutInitial.Ticks));
			sendQueue.TryGetValue(lastRecvSequence.Value, out var record);
			if (record != null)
			{
				// Rearms for what remains of the new head's timeout; e.g. sent at 10 s, timeout 3
				// s, now 11.5 s gives 1.5 s, and an overdue head gives 0.
				var ticks = record.ReceivedAt.Ticks + rudpTimeout.Ticks;
				var elapsed = SendStopwatch.Elapsed;
				var dur = Math.Max(ticks - elapsed.Ticks, 0);
				SetSendTimer(TimeSpan.FromTicks(dur));
			}
			else
			{
				await CancelSendTimer();
			}
		}
		TaskExtensions2.ObserveExceptions(ProcessOutput(), true);
	}

	async Task SendAcknowledge()
	{
		await SendAsync(new AckMessage());
	}

	void StartSendTimer()
	{
		if (rudpSendTimer == null)
		{
			rudpSendTimer = new Timer(StreamingTimeout, this, rudpTimeout, Timeout.InfiniteTimeSpan);
		}
	}

	async Task CancelSendTimer()
	{
		if (rudpSendTimer == null)
		{
			return;
		}

		using (var disposed = new ManualResetEvent(false))
		{
			rudpSendTimer.Dispose(disposed);
			await disposed.WaitOneAsync();
			rudpSendTimer = null;
		}
	}

	void SetSendTimer(TimeSpan dueTime)
	{
		if (rudpSendTimer != null)
		{
			rudpSendTimer.Change(dueTime, Timeout.InfiniteTimeSpan);
		}
	}

	/// <summary>
	/// Each expiry shrinks the window and resends the head. The first two double the timeout
	/// through BackOff, e.g. 3 s, then 6 s, then 12 s. A third expiry with no ack progress in
	/// between reports a fatal error.
	/// </summary>
	void StreamingTimeout(object nil)
	{
		sendWindowSize = MaxInputUnitNum;
		TaskExtensions2.ObserveExceptions(RetryHead(), true);
		if (Interlocked.Increment(ref retryFlag) <= 2)
		{
			TaskExtensions2.ObserveExceptions(Task.Run(() => BackOff()), true);
			return;
		}

		TaskExtensions2.ObserveExceptions(fatalErrorCallback(string.Format(ResourceStrings.Lookup(13582), 2, lastRecvSequence - 1), EdgeConnection.CloseReason.Fatal), true);
	}

	/// <summary>
	/// Pauses sending and resends until HandshakeAsync succeeds; messages enqueued meanwhile stay
	/// in receivedMessageQueue.
	/// </summary>
	public async Task BeginCloseAsync()
	{
		using (await sendQueueMutex.LockAsync())
		{
			receiveMode = true;
			await CancelSendTimer();
		}
	}

	/// <summary>
	/// The sequence passed in is taken as the peer's acknowledged position: everything before it is
	/// dropped from sendQueue. The head then gets the session cookie and the rest of the pending
	/// run is resent. LastRecvSequence must already be set.
	/// </summary>
	public async Task<bool> HandshakeAsync(string src, string dst, ulong sequence, uint sessionCookie, Func<Message, Task> sendCallback)
	{
		ThrowExceptionIfNotStarted();
		using (await sendQueueMutex.LockAsync())
		{
			ulong previous = lastRecvSequence.Value;
			lastRecvSequence = sequence;
			for (ulong i = previous; i < lastRecvSequence; i++)
			{
				sendQueue.Remove(i);
			}

			if (sendQueue.Count == 0)
			{
				bool empty = false;
				try
				{
					var m = await receivedMessageQueue.TakeAsync(cancelToken);
					sendQueue[m.Sequence.Value] = new PendingMessage(m, SendStopwatch.Elapsed);
				}
				catch (Exception)
				{
					empty = true;
				}

				// When nothing is queued, the begin-session message is sent first and the take is retried. If
				// nothing arrives even then, the handshake fails.
				if (empty)
				{
					await sendCallback(new BeginSessionMessage(src, dst, sessionCookie, true, ServiceHost.ProtocolVersion, 3));
					try
					{
						var m = await receivedMessageQueue.TakeAsync(cancelToken);
						sendQueue[m.Sequence.Value] = new PendingMessage(m, SendStopwatch.Elapsed);
					}
					catch
					{
						log.Error(ResourceStrings.Lookup(13903));
						return false;
					}
				}
			}

			sendQueue[lastRecvSequence.Value].Message.SessionCookie = sessionCookie;
			bool result = await ResendAll();
			if (result)
			{
				receiveMode = false;
				TaskExtensions2.ObserveExceptions(ProcessOutput(), true);
			}
			return result;
		}
	}

	void AcknowledgeTimeoutCallback(object nil)
	{
		// The exchange takes the timer once and clears the field before the ack is sent.
		var timer = Interlocked.Exchange(ref acknowledgeTimer, null);
		timer?.Dispose();
		TaskExtensions2.ObserveExceptions(SendAcknowledge(), true);
	}

	/// <summary>
	/// Runs under the send lock so the doubled timeout and the timer rearm do not interleave with
	/// an ack that halves the timeout.
	/// </summary>
	async Task BackOff()
	{
		using (await sendQueueMutex.LockAsync())
		{
			rudpTimeout = TimeSpan.FromTicks(rudpTimeout.Ticks * 2);
			SetSendTimer(rudpTimeout);
		}
	}

	/// <summary>
	/// A pending outgoing message and the stopwatch time it was last sent; resends update
	/// ReceivedAt so the timeout restarts from the latest send.
	/// </summary>
	class PendingMessage
	{
		public Message Message;
		public TimeSpan ReceivedAt;

		public PendingMessage(Message message, TimeSpan receivedAt)
		{
			this.Message = message;
			this.ReceivedAt = receivedAt;
		}
	}
}
