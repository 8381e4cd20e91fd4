// Stand-in for EB's BitStream: one method both writes values (when writing) and reads them back in order (when reading).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace EB
{
	public class BitStream
	{
		readonly List<byte> _data;
		int _pos;

		public readonly bool isReading;
		public bool isWriting { get { return !isReading; } }
		public bool DataAvailable { get { return isReading && _pos < _data.Count; } }

		// A stream to write into.
		public BitStream()
		{
			_data = new List<byte>();
		}

		// A stream that reads what another one wrote.
		public BitStream(byte[] data)
		{
			_data = new List<byte>(data);
			isReading = true;
		}

		public byte[] ToArray()
		{
			return _data.ToArray();
		}

		byte[] Bytes(byte[] write, int n)
		{
			if (!isReading)
			{
				_data.AddRange(write);
				return write;
			}
			byte[] r = _data.GetRange(_pos, n).ToArray();
			_pos += n;
			return r;
		}

		public void Serialize(ref bool v) { v = Bytes(new byte[] { (byte)(v ? 1 : 0) }, 1)[0] != 0; }
		public void Serialize(ref int v) { v = BitConverter.ToInt32(Bytes(BitConverter.GetBytes(v), 4), 0); }
		public void Serialize(ref uint v) { v = BitConverter.ToUInt32(Bytes(BitConverter.GetBytes(v), 4), 0); }
		public void Serialize(ref short v) { v = BitConverter.ToInt16(Bytes(BitConverter.GetBytes(v), 2), 0); }
		public void Serialize(ref ushort v) { v = BitConverter.ToUInt16(Bytes(BitConverter.GetBytes(v), 2), 0); }
		public void Serialize(ref float v) { v = BitConverter.ToSingle(Bytes(BitConverter.GetBytes(v), 4), 0); }

		public void Serialize(ref SafeInt v)
		{
			int i = v;
			Serialize(ref i);
			v = i;
		}

		public void Serialize(ref FVector2 v)
		{
			Serialize(ref v.X);
			Serialize(ref v.Y);
		}

		public void Serialize<T>(ref T v) where T : Replication.ISerializable
		{
			v.Serialize(this);
		}

		// v in 16 bits with fracBits bits after the binary point.
		public void SerializeFixed16(ref float v, int fracBits)
		{
			short s = (short)Math.Clamp(Math.Round(v * (1 << fracBits)), short.MinValue, short.MaxValue);
			Serialize(ref s);
			if (isReading) v = (float)s / (1 << fracBits);
		}

		// v in 8 bits with fracBits bits after the binary point.
		public void SerializeFixed8(ref float v, int fracBits)
		{
			byte b = (byte)(sbyte)Math.Clamp(Math.Round(v * (1 << fracBits)), sbyte.MinValue, sbyte.MaxValue);
			b = Bytes(new byte[] { b }, 1)[0];
			if (isReading) v = (float)(sbyte)b / (1 << fracBits);
		}
	}
}
