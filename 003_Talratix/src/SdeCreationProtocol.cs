
/*
 * Pairs a protocol id with its display name, which is looked up once from ProtocolConfig when the
 * object is built.
 */
namespace Talratix
{
    class SdeCreationProtocol
    {
        public string Name { get; }
        public string ProtocolId { get; }

        public SdeCreationProtocol(string protocolId)
        {
            ProtocolId = protocolId;
            Name = ProtocolConfig.For(protocolId).DisplayName;
        }
    }
}
