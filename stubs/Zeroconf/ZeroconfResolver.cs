// Replacement for the Zeroconf library (namespace Zeroconf): browses one service type over
// multicast DNS through Makaretu.Dns.Multicast and hands each resolved instance to the callback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        /// <summary>How often the query is sent again when AllowOverlappedQueries is set.</summary>
        private static readonly TimeSpan QueryInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Listens for ScanTime (until cancelled when infinite) and returns every host resolved.
        /// An instance counts as resolved once its SRV record and its target's address are known;
        /// the callback runs each time that result changes. Cancelling throws
        /// OperationCanceledException.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(
            ResolveOptions options, Action<IZeroconfHost> callback = null, CancellationToken cancellationToken = default)
        {
            DomainName service = options.Protocol;
            var records = new List<ResourceRecord>();
            var resolved = new Dictionary<DomainName, Host>();

            void OnAnswer(object sender, MessageEventArgs e)
            {
                var changed = new List<Host>();
                lock (records)
                {
                    foreach (var r in e.Message.Answers.Concat(e.Message.AdditionalRecords))
                    {
                        // The latest record of a name and type replaces the one before (PTRs: per target).
                        records.RemoveAll(o => o.Name == r.Name && o.Type == r.Type
                            && (!(r is PTRRecord p) || ((PTRRecord)o).DomainName == p.DomainName));
                        records.Add(r);
                    }
                    foreach (var ptr in records.OfType<PTRRecord>().Where(r => r.Name == service).ToList())
                    {
                        var host = Resolve(options.Protocol, ptr.DomainName, records);
                        if (host != null && (!resolved.TryGetValue(ptr.DomainName, out var old) || !old.SameAs(host)))
                        {
                            resolved[ptr.DomainName] = host;
                            changed.Add(host);
                        }
                    }
                }
                foreach (var host in changed)
                {
                    callback?.Invoke(host);
                }
            }

            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += OnAnswer;
                mdns.Start();
                try
                {
                    bool infinite = options.ScanTime == Timeout.InfiniteTimeSpan;
                    var end = infinite ? DateTime.MaxValue : DateTime.UtcNow + options.ScanTime;
                    while (DateTime.UtcNow < end)
                    {
                        mdns.SendQuery(service, type: DnsType.PTR);
                        var left = infinite ? Timeout.InfiniteTimeSpan : end - DateTime.UtcNow;
                        var wait = options.AllowOverlappedQueries && (infinite || left > QueryInterval) ? QueryInterval : left;
                        if (wait > TimeSpan.Zero || wait == Timeout.InfiniteTimeSpan)
                        {
                            await Task.Delay(wait, cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
                finally
                {
                    mdns.AnswerReceived -= OnAnswer;
                    mdns.Stop();
                }
            }
            lock (records)
            {
                return resolved.Values.ToList<IZeroconfHost>();
            }
        }

        private static Host Resolve(string service, DomainName instance, List<ResourceRecord> records)
        {
            var srv = records.OfType<SRVRecord>().LastOrDefault(r => r.Name == instance);
            // IPv4 first, as the callers parse one address.
            var address = srv == null ? null : records.OfType<AddressRecord>().Where(r => r.Name == srv.Target)
                .OrderBy(r => r is ARecord ? 0 : 1).FirstOrDefault();
            if (address == null)
            {
                return null;
            }
            var txt = records.OfType<TXTRecord>().Where(r => r.Name == instance).Select(r =>
                (IReadOnlyDictionary<string, TxtValue>)r.Strings.Select(s => s.Split(new[] { '=' }, 2)).GroupBy(kv => kv[0]).ToDictionary(
                    g => g.Key, g => new TxtValue(g.Last().Length > 1 ? Encoding.UTF8.GetBytes(g.Last()[1]) : null))).ToList();
            var name = instance.Labels[0];
            var svc = new Service { Name = service, InstanceName = name, Port = srv.Port, RawProperties = txt };
            return new Host
            {
                DisplayName = name,
                IPAddress = address.Address.ToString(),
                Services = new Dictionary<string, IService> { { svc.Name, svc } },
            };
        }

        private class Host : IZeroconfHost
        {
            public string DisplayName { get; set; }
            public string IPAddress { get; set; }
            public IReadOnlyDictionary<string, IService> Services { get; set; }

            public bool SameAs(Host other)
            {
                var a = (Service)Services.Values.First();
                var b = (Service)other.Services.Values.First();
                return IPAddress == other.IPAddress && a.Port == b.Port && a.RawProperties.Count == b.RawProperties.Count;
            }
        }

        private class Service : IService
        {
            public string Name { get; set; }
            public string InstanceName { get; set; }
            public int Port { get; set; }
            public IReadOnlyList<IReadOnlyDictionary<string, TxtValue>> RawProperties { get; set; }
        }
    }
}
