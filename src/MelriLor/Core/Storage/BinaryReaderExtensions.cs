/*
 * Encodes and decodes 32-bit integers as 7-bit groups, low group first, with the high bit set on
 * every byte except the last; for example, 300 becomes 0xAC 0x02 and the writer returns 2.
 */
using UnityEngine;
using System.IO;

namespace MelriLor.Core.Storage
{
	public static class BinaryReaderExtensions
	{
		public static int WriteCompressedInt32(this BinaryWriter writer, int value)
		{
			int steps = 1;

			uint v = (uint)value;
			while (v >= 128) {
				writer.Write((byte)(v | 128));
				v >>= 7;
				steps++;
			}
			writer.Write((byte)v);
			return steps;
		}

		public static int ReadCompressedInt32(this BinaryReader reader)
		{
			int result = 0;
			int s = 0;
			try {
				while (s != 35) {
					byte data = reader.ReadByte();
					result |= (data & 0x7f) << s;
					s += 7;
					if ((data & 0x80) == 0) {
						return result;
					}
				}
			} catch (EndOfStreamException) {
			}
			// Reached after five bytes that all have the high bit set, or at end of stream; both
			// yield 0, which callers cannot tell from an encoded zero.
			return 0;
		}
	}

}
