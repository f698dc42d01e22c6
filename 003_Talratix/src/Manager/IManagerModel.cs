/*
 * Manager lifecycle: connect and initialize, tear down, read or set whether the bridge is enabled,
 * and exit all, with an ErrorContext exposed alongside.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.Manager
{
    internal interface IManagerModel
    {
        ErrorContext Error { get; }

        Task<bool> ConnectAndInitializeAsync(CancellationToken ctoken);
        Task TearDownAsync();

        Task<bool> GetBridgeEnableAsync(CancellationToken ctoken);
        Task<bool> EnableBridgeAsync(bool enable, CancellationToken ctoken);
        Task ExitAllAsync();
    }
}
