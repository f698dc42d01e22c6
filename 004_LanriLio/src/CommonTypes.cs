/*
 * Shared contracts and small types: an access check on a catalog client, a float-sample source
 * with a push method and a received event, 33 slot indexes from 0 to 32, capability flags, an
 * on/off toggle and a Huffman code/length pair.
 */
using System;

internal interface IAccessPolicy
{
  bool IsAllowed(CatalogClient client);
}

internal interface ISampleSource
{
  event EventHandler<float[]> SamplesReceived;

  void PushSamples(float[] samples);
}

internal enum SlotIndex
{
  Slot0,
  Slot1,
  Slot2,
  Slot3,
  Slot4,
  Slot5,
  Slot6,
  Slot7,
  Slot8,
  Slot9,
  Slot10,
  Slot11,
  Slot12,
  Slot13,
  Slot14,
  Slot15,
  Slot16,
  Slot17,
  Slot18,
  Slot19,
  Slot20,
  Slot21,
  Slot22,
  Slot23,
  Slot24,
  Slot25,
  Slot26,
  Slot27,
  Slot28,
  Slot29,
  Slot30,
  Slot31,
  Slot32,
}

[Flags]
internal enum Capabilities : uint
{
  None = 0u,
  Flag1 = 1u,
  Flag2 = 2u,
  Flag3 = 4u,
  Flag4 = 8u,
  Flag5 = 16u,
  Flag6 = 32u,
  Flag7 = 64u,
  Flag8 = 128u,
  /// <summary>
  /// 255 is all eight flags ORed together.
  /// </summary>
  All = 255u,
}

internal enum ToggleState
{
  Off,
  On,
}

internal struct HuffmanCode
{
  public int Code;
  public int Length;
}
