/*
 * Describes one discovered service by name, type, domain, optional endpoint and TXT attributes.
 */
using System;
using System.Net;

class ServiceRecord : ICloneable
{
    public IPEndPoint Endpoint { get; set; }

    /// <summary>
    /// Joins the three name parts with dots; "printer", "_ipp._tcp" and "local" give
    /// "printer._ipp._tcp.local".
    /// </summary>
    public string Host => ServiceName + '.' + ServiceType + '.' + Domain;

    public string ServiceName { get; set; }

    public string ServiceType { get; set; }

    public string Domain { get; set; }

    public TxtAttributes Txt { get; set; } = new TxtAttributes();

    public object Clone()
    {
        // MemberwiseClone shares references, so Txt and Endpoint are replaced with new copies; a
        // null Endpoint stays null.
        var clone = MemberwiseClone() as ServiceRecord;
        clone.Txt = Txt.Clone() as TxtAttributes;
        if (Endpoint != null)
            clone.Endpoint = new IPEndPoint(Endpoint.Address, Endpoint.Port);
        return clone;
    }

    public override string ToString()
    {
        return $"{ServiceName}.{ServiceType}.{Domain} IPEndPoint={Endpoint?.Address}:{Endpoint?.Port}  TXT={Txt.ToString()}";
    }
}
