/*
 * Finds responders on the local network by multicasting a probe from every local address and
 * reporting each valid reply through the ResponseReceived event. SearchAsync binds one UdpClient
 * per address, starts a receive on each, then runs SendProbesAsync and ReceiveLoopAsync side by
 * side under one linked cancellation token. The receive loop keeps one outstanding receive per
 * ReceiveSlot, parses each datagram into a status code and headers, and then re-arms that slot.
 * When the deadline passes or the token is cancelled, SearchAsync stops the sender, closes every
 * client, waits for pending receives and only then rethrows any captured error.
 */
#define TALRATIX_LOG_VERBOSE

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;

// ReSharper disable once CheckNamespace
class MulticastDiscovery
{
    private static readonly Logger Log = Logger.GetInstance(ResourceStrings.Get(20404), ResourceStrings.Get(7670));

    internal class ResponseReceivedEventArgs : EventArgs
    {
        public HttpStatusCode StatusCode { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public IPEndPoint Endpoint { get; set; }
        public override string ToString()
        {
            // Joins every header as key, separator and value, then adds the sender's address and
            // port after the status code.
            return String.Format(ResourceStrings.Get(20412), StatusCode,
                String.Join(ResourceStrings.Get(11552), Headers.Select(t => t.Key + ResourceStrings.Get(20470) + t.Value)), Endpoint.Address, Endpoint.Port);
        }
    }

    public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;
        
    /// <summary>
    /// Returns null when the client has no socket left or its local endpoint is not an IPEndPoint,
    /// so log calls can pass a closed client.
    /// </summary>
    private static IPAddress GetLocalAddress(UdpClient client)
    {
        return client.Client?.LocalEndPoint is IPEndPoint endPoint ? endPoint.Address : null;
    }

    /// <summary>
    /// Pairs a client with its one pending receive; a null ReceiveTask marks the slot as retired,
    /// and the loop skips it from then on.
    /// </summary>
    private class ReceiveSlot
    {
        public UdpClient Client { get; set; }
        public Task<UdpReceiveResult> ReceiveTask { get; set; }
    }

    /// <summary>
    /// Runs until the deadline passes or the token is cancelled. A cancelled token completes the
    /// delay task, so the loop takes the same exit as a timeout.
    /// </summary>
    private async Task ReceiveLoopAsync(List<ReceiveSlot> slots, DateTime deadline, CancellationToken token)
    {
        while (DateTime.UtcNow < deadline)
        {
            TimeSpan remaining = deadline - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
                break;

            var receiveTasks = slots.Where(t => t.ReceiveTask != null)
                .Select(t => t.ReceiveTask).ToArray();

            // The remaining time is recomputed on every pass, so the wait always ends at the same
            // absolute deadline.
            var delay = Task.Delay((int) remaining.TotalMilliseconds, token);
            var anyReceive = Task.WhenAny(receiveTasks);
            if (await Task.WhenAny(anyReceive, delay) == delay)
                break;

            // WhenAny hands back the finished receive task itself, which is why slots are later
            // found by reference equality.
            var completed = await anyReceive;

            // A faulted receive retires only its own slot; the other clients keep listening.
            if (completed.IsFaulted)
            {
                var faultedSlot = slots.Where(t => ReferenceEquals(t.ReceiveTask, completed)).Single();
                Log.Warning(String.Format(ResourceStrings.Get(16594), GetLocalAddress(faultedSlot.Client), completed.Exception));
                faultedSlot.ReceiveTask = null;

                continue;
            }

            // A reply whose status line or headers fail to parse leaves args null and is dropped
            // silently.
            string text = null;
            ResponseReceivedEventArgs args = null;
            try
            {
                text = Encoding.UTF8.GetString(completed.Result.Buffer);
                args = new ResponseReceivedEventArgs
                {
                    StatusCode = ParseStatusCode(text),
                    Headers = ParseHeaders(text),
                    Endpoint = completed.Result.RemoteEndPoint
                };
            }
            catch (Exception)
            {
            }

            // The event fires only when both required headers are present; the header dictionary
            // ignores case, so their spelling in the reply does not matter.
            if (args != null && args.Headers.ContainsKey(ResourceStrings.Get(16612)) &&
                args.Headers.ContainsKey(ResourceStrings.Get(16619)))
            {
                ResponseReceived?.Invoke(this, args);
            }

            // The slot is re-armed even when the reply was dropped, so one bad datagram does not
            // stop that client from listening.
            var slot = slots.Where(t => ReferenceEquals(t.ReceiveTask, completed)).Single();
            try
            {
                slot.ReceiveTask = slot.Client.ReceiveAsync();
            }
            catch (Exception ex)
            {
                slot.ReceiveTask = null;
                // A disposed client ends quietly and a SocketException is only logged; any other
                // error leaves the loop and reaches SearchAsync's catch.
                if (!(ex is ObjectDisposedException))
                {
                    if (ex is SocketException)
                        Log.Warning(String.Format(ResourceStrings.Get(16400), GetLocalAddress(slot.Client), ex.Message));
                    else
                        throw;
                }
            }
        }
    }

    private HttpStatusCode ParseStatusCode(string response)
    {
        // With no match this throws, and int.Parse reads capture group 1; both failures are
        // absorbed by the receive loop's catch.
        var match = Regex.Match(response, ResourceStrings.Get(20091));
        if (!match.Success)
            throw new InvalidOperationException(ResourceStrings.Get(20076));

        return (HttpStatusCode) int.Parse(match.Groups[1].Value);
    }

    private Dictionary<string, string> ParseHeaders(string response)
    {
        // Keys are lowercased and also compared without case; when a header repeats, the last
        // value wins.
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match match in Regex.Matches(response, ResourceStrings.Get(20381)))
        {
            headers[match.Groups[1].Value.ToLower()] = match.Groups[2].Value.Trim();
        }

        return headers;
    }

    public async Task SearchAsync(string target, int interval, TimeSpan timeout, CancellationToken token)
    {
        var addresses = NetworkAddresses.GetLocalAddresses();
        int addressCount = addresses.Length;
        if (addressCount == 0)
            return;

        // Integer division sets the number of send rounds. Timeout 10 s with interval 3 gives 3
        // rounds and a deadline 9 s away; timeout 2 s with interval 3 gives 0, raised to 1 round
        // and a 3 s deadline.
        int repeats = Math.Max(1, (int) timeout.TotalSeconds / interval);
        var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(interval * repeats);

        Task sendTask = null, receiveTask = null;

        // Cancelling stopSource later stops the sender through the linked token even when the
        // caller's token is never cancelled.
        var stopSource = new CancellationTokenSource();

        try
        {
            using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(stopSource.Token, token))
            {
                var linkedToken = linkedSource.Token;
                var slots = new List<ReceiveSlot>();
                for (int i = 0; i < addressCount; i++)
                {
                    var client = new UdpClient();
                    // Loopback is off so a client does not receive its own probes, and the TTL of
                    // 4 limits how many router hops they travel.
                    client.MulticastLoopback = false;
                    client.Ttl = 4;
                    try
                    {
                        // Port 0 lets the system choose a free port on each address; an address
                        // that fails to bind is logged and left out.
                        client.Client.Bind(new IPEndPoint(addresses[i], 0));

                        slots.Add(new ReceiveSlot {Client = client});
                    }
                    catch (SocketException e)
                    {
                        Log.Debug(String.Format(ResourceStrings.Get(16470), GetLocalAddress(client), e.Message));
                    }
                }

                Exception error = null;
                try
                {
                    for (int i = 0; i < slots.Count; i++)
                    {
                        var slot = slots[i];
                        try
                        {
                            slot.ReceiveTask = slot.Client.ReceiveAsync();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (SocketException e)
                        {
                            var failedClient = slots[i].Client;
                            Log.Warning(String.Format(ResourceStrings.Get(16488), GetLocalAddress(failedClient), e.Message));
                        }
                    }

                    // Probes go out only from clients whose receive started, so every client that
                    // sends can also hear the replies.
                    var clients =
                        slots.Where(t => t.ReceiveTask != null)
                            .Select(t => t.Client)
                            .ToArray();
                    sendTask = SendProbesAsync(clients, target, interval, repeats, linkedToken);
                    receiveTask = ReceiveLoopAsync(slots, deadline, linkedToken);

                    await receiveTask;
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                // This cancels the sender's delay between rounds, ending SendProbesAsync with an
                // OperationCanceledException that is caught below.
                stopSource.Cancel();

                // If the receive loop threw, its exception is already held in error and is
                // rethrown only after the cleanup below.
                if (receiveTask != null && error == null)
                    await receiveTask;

                // The send task is awaited only after cancellation, so its unfinished rounds do
                // not delay the return.
                if (sendTask != null)
                {
                    try
                    {
                        await sendTask;
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (SocketException e)
                    {
                        Log.Error(ResourceStrings.Get(16854) + e.Message);
                    }
                }

                // Closing each client makes its pending receive complete, which lets the following
                // loop wait for all of them.
                foreach (var slot in slots)
                {
                    try
                    {
                        slot.Client.Close();
                    }
                    catch (SocketException e)
                    {
                        Log.Warning(string.Format(ResourceStrings.Get(16885), GetLocalAddress(slot.Client), e));
                    }
                }

                // Whatever these last receives end with is discarded; they are awaited only so
                // that no task is left running.
                foreach (var slot in slots)
                {
                    try
                    {
                        if (slot.ReceiveTask != null)
                           await slot.ReceiveTask;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace, and it
                // happens only after all cleanup is done.
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
        finally
        {
            // The linked source has already been disposed by its using block, so only stopSource
            // is left to dispose here.
            stopSource?.Dispose();
        }
    }

    private async Task SendProbesAsync(UdpClient[] clients, string target, int interval, int repeats, CancellationToken token)
    {
        var sendTasks = new List<Task<int>>();

        Exception error = null;

        // Sending a multicast message over a mobile connection or LAN drops
        // a random number of packets over UDPv6. Multiple packets improve
        // the chances that they get through.
        List<byte[]> packets = null;
        try
        {
            packets = new List<byte[]>();
            // The probe text is built from fixed parts, with the multicast endpoint, the interval
            // and the search target inserted.
            var message = ResourceStrings.Get(20468) +
                     string.Format(ResourceStrings.Get(20462), SsdpConstants.MulticastEndPoint) + ResourceStrings.Get(20250) +
                     string.Format(ResourceStrings.Get(20237), interval) +
                     ResourceStrings.Get(20283) + target +
                     ResourceStrings.Get(20284);

            packets.Add(Encoding.UTF8.GetBytes(message));

            // Each round sends from every client and then waits one interval. A cancellation ends
            // only the inner loop, and the delay that follows throws to end the rounds.
            for (int round = 0; round < repeats; round++)
            {
                foreach (var client in clients)
                {
                    if (token.IsCancellationRequested)
                        break;

                    try
                    {
                        foreach (var packet in packets)
                        {
                            // Sends are started and collected, not awaited one by one, so a slow
                            // interface does not hold up the others.
                            sendTasks.Add(client.SendAsync(packet, packet.Length, SsdpConstants.MulticastEndPoint));
                        }
                    }
                    catch (SocketException e)
                    {
                        Log.Warning(String.Format(ResourceStrings.Get(20257), GetLocalAddress(client), e.Message));
                    }
                }

                await Task.Delay(TimeSpan.FromSeconds(interval), token);
            }

            packets = null;
        }
        catch (Exception e)
        {
            // The error, including a cancellation, is held until every started send has finished.
            error = e;
        }

        try
        {
            // Failed sends are only logged at debug level; SearchAsync sees only the error stored
            // above.
            await Task.WhenAll(sendTasks);
        }
        catch (Exception e)
        {
            Log.Debug(ResourceStrings.Get(20324) + e.Message);
        }

        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }
}
