/*
 * Supplies byte transports backed by Java sockets; each Resolve call creates a new unconnected
 * socket from the wrapped factory, and the shared Instance uses the platform default factory.
 */
using Javax.Net;

class JavaSocketFactory : CertificateProviderBase
{
    private SocketFactory socketFactory;

    public JavaSocketFactory(SocketFactory socketFactory)
    {
        this.socketFactory = socketFactory;
    }

    public static CertificateProviderBase Instance = new JavaSocketFactory(SocketFactory.Default);

    public override IByteTransport Resolve()
    {
        return new JavaSocket(socketFactory);
    }
}
