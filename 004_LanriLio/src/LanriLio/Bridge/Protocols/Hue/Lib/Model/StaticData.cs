using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model
{
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "urn:schemas-upnp-org:device-1-0", IsNullable = false, ElementName = "root")]
    [XmlType(AnonymousType = true, Namespace = "urn:schemas-upnp-org:device-1-0")]
    internal class HueDescription
    {
        public string URLBase { get; set; }

        [XmlElement("specVersion")]
        public SpecVersion[] specVersion { get; set; }

        [XmlElement("device")]
        public Device[] device { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:schemas-upnp-org:device-1-0", TypeName="specVersion")]
    internal class SpecVersion
    {
        public string major { get; set; }
        public string minor { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:schemas-upnp-org:device-1-0", TypeName="device")]
    internal class Device
    {
        public string deviceType { get; set; }
        public string friendlyName { get; set; }
        public string manufacturer { get; set; }
        public string manufacturerURL { get; set; }
        public string modelDescription { get; set; }
        public string modelName { get; set; }
        public string modelNumber { get; set; }
        public string modelURL { get; set; }
        public string serialNumber { get; set; }
        public string UDN { get; set; }
        public string presentationURL { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "urn:schemas-upnp-org:device-1-0", IsNullable = false)]
    [XmlType(AnonymousType = true, Namespace = "urn:schemas-upnp-org:device-1-0")]
    internal class NewDataSet
    {
        [XmlElement("root")]
        public HueDescription[] Items { get; set; }
    }
}
