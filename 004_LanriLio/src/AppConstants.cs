/*
 * Collects the fixed counts, sizes, delays and timeouts shared across the program in one static
 * class. Integer, string and bool values are compile-time constants; TimeSpan, array and one bool
 * value are static readonly fields, set once when the class is first used. Several limits come in
 * both forms, such as a millisecond int beside a TimeSpan, so a caller must use the unit its field
 * carries.
 */
using System;
using System.Threading;

internal static class AppConstants {
    public const string LanriLioFileName = "LanriLio.txt";
    public const string AdaptersFileName = "Adapters.txt";
    public const string OzwConfigFolder = "ozw_config";
    internal const int MaxRetryCount = 3;
    public const string HttpParserName = "HttpParser";
    internal const int WorkerCount = 10;
    internal const int ThreadPoolMinimum = 10;
    internal const int RetryAttempts = 10;
    internal const int BufferCount = 10;
    internal const int MaxPendingRequests = 50;
    internal const int MaxQueuedMessages = 50;
    internal const int MaxMessageBacklog = 200;
    internal const int LargeBatchSize = 500;
    internal const int SmallBatchSize = 10;
    internal const int PollBatchSize = 10;
    internal const int MinimumPriority = 1;
    internal const string DalvaDexPath = "/dalvadex";
    public const bool EnableLogging = true;
    internal static readonly TimeSpan StartupDelay = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Timeout.InfiniteTimeSpan is -1 millisecond, the value System.Threading waits and timers read
    /// as waiting without limit.
    /// </summary>
    internal static readonly TimeSpan InfiniteWait = Timeout.InfiniteTimeSpan;
    internal static readonly TimeSpan ShortRetryDelay = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(60);
    internal static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan SessionTimeout = TimeSpan.FromSeconds(75);
    internal static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(10);
    internal static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(90);
    internal static readonly TimeSpan ShortTimeout = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(5);
    internal const int ResponseBatchSize = 100;
    /// <summary>
    /// 60000 ms is 60 seconds, given as an int rather than a TimeSpan.
    /// </summary>
    internal const int NetworkPollMilliseconds = 60000;
    internal const int MaxLoginAttempts = 5;
    internal static readonly TimeSpan AckTimeout = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan ResyncInterval = TimeSpan.FromSeconds(15);
    internal const int ThrottleMilliseconds = 250;
    internal const int SmallPayloadLimit = 10000;
    /// <summary>
    /// 262144 bytes is 256 KiB (2^18); DefaultBufferBytes holds the same number.
    /// </summary>
    internal const int MaxPayloadBytes = 262144;
    internal static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// 1000 ms is one second; StatusRefreshDelay below is two.
    /// </summary>
    internal static readonly TimeSpan TickInterval = TimeSpan.FromMilliseconds(1000);
    internal static readonly TimeSpan StatusRefreshDelay = TimeSpan.FromMilliseconds(2000);
    internal static readonly bool UseSecureConnection = true;
    /// <summary>
    /// Shares its 2000 ms value with StatusRefreshDelay, but as an int rather than a TimeSpan.
    /// </summary>
    internal const int InitialBackoffMilliseconds = 2000;
    /// <summary>
    /// 2000000 bytes is a decimal 2 MB, not a power of two.
    /// </summary>
    internal const int LargeBufferBytes = 2000000;
    internal const int DefaultBufferBytes = 262144;
    /// <summary>
    /// 131072 bytes is 128 KiB, half of DefaultBufferBytes.
    /// </summary>
    internal const int SmallBufferBytes = 131072;
    internal const int MaxConcurrentRequests = 3;
    internal const int MinReconnectAttempts = 2;
    internal static readonly TimeSpan SettleDelay = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan AuthenticationTimeout = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan PairingTimeout = TimeSpan.FromSeconds(6);
    internal static readonly TimeSpan DiscoveryInterval = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan LogRetention = TimeSpan.FromHours(2);
    internal static readonly TimeSpan ListenerTimeout = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan ShutdownGrace = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan CacheExpiry = TimeSpan.FromDays(30);
    /// <summary>
    /// 65535 is the highest number a 16-bit port field can hold, and also ushort.MaxValue.
    /// </summary>
    internal const ushort MaxPortNumber = 65535;
    /// <summary>
    /// readonly fixes only the array reference; its two elements can still be written, and any
    /// write is seen by every reader of this field.
    /// </summary>
    internal static readonly byte[] MagicBytes = new byte[] { 217, 17 };
    /// <summary>
    /// Signal readings are negative numbers, so -50 is stronger than -90; a reading of -70 lies
    /// between the strong and weak bounds.
    /// </summary>
    internal const short MinRssiStrong = -50;
    internal const short MinRssiWeak = -90;
    internal const short SignalStrongThreshold = -50;
    internal const short SignalWeakThreshold = -90;
    /// <summary>
    /// 15 minutes, the same span ActiveState returns as its PrimaryInterval.
    /// </summary>
    internal static readonly TimeSpan ActiveIdleTimeout = TimeSpan.FromMinutes(15);
    internal static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan DebounceDelay = TimeSpan.FromMilliseconds(100);
    internal static readonly TimeSpan WriteTimeout = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(1);
    internal static readonly TimeSpan ConnectWaitTimeout = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan BackoffStep = TimeSpan.FromSeconds(1);
    internal static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan HandshakeTimeout = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan StartDelay = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan RecoveryDelay = TimeSpan.FromSeconds(15);
    internal static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan ResponseWindow = TimeSpan.FromSeconds(13);
    /// <summary>
    /// Same count as MaxRetryCount but typed uint; comparing it with an int promotes both sides to
    /// long.
    /// </summary>
    internal const uint MaxRetries = 3u;
    internal static readonly TimeSpan SaveInterval = TimeSpan.FromSeconds(5);
    internal static readonly TimeSpan UploadTimeout = TimeSpan.FromSeconds(15);
    internal static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan TinyDelay = TimeSpan.FromSeconds(1);
    internal const int PageSize = 100;
    internal static readonly TimeSpan MonitorInterval = TimeSpan.FromSeconds(30);
    internal static readonly TimeSpan DeferredTimeout = TimeSpan.FromSeconds(25);
    /// <summary>
    /// Ports 50000 through 51000 form a span of 1000 above the start, well below MaxPortNumber.
    /// </summary>
    internal const int ListenPortStart = 50000;
    internal const int ListenPortEnd = 51000;
}
