/*
 * Models the result of GATT service discovery: a ServiceContainer holds GattService objects, and
 * each GattService carries its characteristics and included services. Both classes can find a
 * child by UUID plus instance handle and can build an indented text report. Serialization is
 * opt-in through Newtonsoft.Json, and included services go through BaseTypeJsonConverter, which
 * writes only their UUID and instance, not their characteristics or nested services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Write-only converter: CanRead is false, so the serializer does not call ReadJson, which would
/// throw NotSupportedException.
/// </summary>
internal class BaseTypeJsonConverter : JsonConverter
{
	public override bool CanRead => false;
	public override bool CanWrite => true;
	public override bool CanConvert(Type objectType) => objectType.IsSubclassOf(typeof(ServiceIdentity)) || objectType == typeof(ServiceIdentity);

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) { throw new NotSupportedException(); }

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		if (value is null) { writer.WriteNull(); return; }
		ServiceIdentity sg = (ServiceIdentity)value;
		writer.WriteStartObject();
		writer.WritePropertyName(nameof(sg.ServiceUuid));
		UpperCaseJsonConverter.Instance.WriteJson(writer, sg.ServiceUuid, serializer);
		writer.WritePropertyName(nameof(sg.Instance));
		writer.WriteValue(sg.Instance);
		writer.WriteEndObject();
	}
}

[JsonObject(MemberSerialization.OptIn)]
internal class GattService : ServiceIdentity
{
	public static readonly Guid ServiceUuid = new Guid(ResourceStrings.Get(35001));
	public static readonly Guid SecondaryServiceUuid = new Guid(ResourceStrings.Get(35010));

	private IReadOnlyList<DescriptorSet> _characteristics;
	private IReadOnlyList<GattService> _includedServices;

	public GattService(Guid serviceUuid, int serviceHandle) : base(serviceUuid, serviceHandle) { }

	[JsonProperty(PropertyName = "characteristics")]
	public IReadOnlyList<DescriptorSet> Characteristics { get => this._characteristics; set => this._characteristics = value; }

	[JsonProperty(PropertyName = "includedServices", ItemConverterType = typeof(BaseTypeJsonConverter))]
	public IReadOnlyList<GattService> IncludedServices { get => this._includedServices; set => this._includedServices = value; }

	/// <summary>
	/// Returns null when no characteristic matches both UUID and handle, and throws if
	/// Characteristics was never assigned.
	/// </summary>
	public DescriptorSet FormatKey(Guid characteristicUuid, int characteristicHandle) => this.Characteristics.FirstOrDefault(ch => ch.ServiceUuid == characteristicUuid && ch.Instance == characteristicHandle);

	public string BuildReport()
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendLine($"Service: {this}");
		builder.AppendLine($"> characteristics: {(this.IncludedServices == null ? "" : String.Join(", ", this.IncludedServices))}{ResourceStrings.Get(12016)}");
		builder.AppendLine(ResourceStrings.Get(34955));
		if (this.Characteristics is null || this.Characteristics.Count == 0) { builder.AppendLine($">   <none>"); return builder.ToString(); }
		foreach (var ch in this.Characteristics) builder.AppendLine(ch.Describe());
		return builder.ToString();
	}
}

[JsonObject(MemberSerialization.OptIn)]
internal class ServiceContainer
{
	[JsonProperty(PropertyName = "services")]
	public IReadOnlyCollection<GattService> Services;
	public ServiceContainer(IReadOnlyCollection<GattService> services) => this.Services = services;

	/// <summary>
	/// The cast is needed because inside GattService the name ServiceUuid resolves to the static
	/// field, and the cast reaches the inherited instance value instead. Returns null when nothing
	/// matches.
	/// </summary>
	public GattService FindService(Guid serviceUuid, int serviceHandle) => Services.FirstOrDefault(s => ((ServiceIdentity)s).ServiceUuid == serviceUuid && s.Instance == serviceHandle);
	public string BuildReport()
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendLine("Services response:");
		if (this.Services is null || this.Services.Count == 0) { builder.AppendLine($">   <none>"); return builder.ToString(); }
		foreach (var s in this.Services) builder.AppendLine(s.BuildReport());
		return builder.ToString();
	}
}
