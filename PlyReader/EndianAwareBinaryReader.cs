/*
 * Reads multi-byte numbers in a chosen byte order, whatever the host's order. The constructor
 * decides once whether bytes must be flipped. Each override then reads the type's exact byte
 * count, reverses it when needed, and decodes it with BitConverter in host order.
 */
using System;
using System.IO;

/** A binary reader that can handle either big (0 as MSB) or little endian (0 as LSB) data. */
internal class EndianAwareBinaryReader : BinaryReader
{
  private bool needReverse;

  public EndianAwareBinaryReader(Stream stream, bool wantBigEndian) : base(stream)
  {
    // Bytes are reversed when the file's order differs from the host's. For example, big-endian
    // data on a little-endian host gives true == true, so bytes are flipped.
    needReverse = wantBigEndian == BitConverter.IsLittleEndian;
  }


  public override Int32 ReadInt32()
  {
    // Near the end of the stream, ReadBytes can return fewer bytes than asked, and BitConverter
    // then throws ArgumentException.
    byte[] data = base.ReadBytes(4);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToInt32(data, 0);
  }


  public override Int16 ReadInt16()
  {
    byte[] data = base.ReadBytes(2);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToInt16(data, 0);
  }

  public override Int64 ReadInt64()
  {
    byte[] data = base.ReadBytes(8);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToInt64(data, 0);
  }


  public override Single ReadSingle()
  {
    byte[] data = base.ReadBytes(4);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToSingle(data, 0);
  }


  public override Double ReadDouble()
  {
    byte[] data = base.ReadBytes(8);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToDouble(data, 0);
  }


  public override UInt32 ReadUInt32()
  {
    byte[] data = base.ReadBytes(4);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToUInt32(data, 0);
  }


  public override UInt16 ReadUInt16()
  {
    byte[] data = base.ReadBytes(2);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToUInt16(data, 0);
  }


  public override UInt64 ReadUInt64()
  {
    byte[] data = base.ReadBytes(8);
    if (needReverse) Array.Reverse(data);
    return BitConverter.ToUInt64(data, 0);
  }
}
