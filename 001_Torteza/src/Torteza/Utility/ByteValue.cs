/*
 * Reads integers of 1, 2 or 4 bytes from a byte array at an offset, in little- or big-endian
 * order. ToLEInt and ToBEInt assemble the raw unsigned value, and the 8- and 16-bit signed
 * wrappers then sign-extend it by subtracting 2^8 or 2^16 when the top bit is set. The 32-bit
 * reads need no extension, because shifting a byte into bits 24 to 31 already sets the int sign
 * bit.
 */
using System;

namespace Torteza.Utility {
	public static class ByteValue {
		/// <summary>配列の指定したオフセットからint(little endian, signed32bit)を取得する。</summary>
		public static int ToLEInt32(byte[] data, int ofs) { 
            return Torteza.Utility.ByteValue.ToLEInt(data, ofs, 4);
        }
		/// <summary>配列の指定したオフセットからint(little endian, signed16bit)を取得する。</summary>
		public static int ToLEInt16(byte[] data, int ofs) { 
            int a = Torteza.Utility.ByteValue.ToLEInt(data, ofs, 2); 
            // Example: little-endian bytes 0xFE, 0xFF give 0xFFFE, which is 65534; bit 15 is set,
            // so the result is 65534 - 65536 = -2.
            if ((a & 0x8000) != 0) { a -= 0x10000; }
            return a;
        }
		/// <summary>配列の指定したオフセットからint(little endian, signed8bit)を取得する。</summary>
		public static int ToLEInt8(byte[] data, int ofs) { 
            int a = Torteza.Utility.ByteValue.ToLEInt(data, ofs, 1); 
            // Example: a byte 0xFF reads as 255, and with bit 7 set it becomes 255 - 256 = -1.
            if ((a & 0x80) != 0) { a -= 0x100; }
            return a;
        }
		/// <summary>配列の指定したオフセットからint(little endian, unsigned32bit)を取得する。</summary>
		public static int ToLEUInt32(byte[] data, int ofs) { return Torteza.Utility.ByteValue.ToLEInt(data, ofs, 4); }
		/// <summary>配列の指定したオフセットからint(little endian, unsigned16bit)を取得する。</summary>
		public static int ToLEUInt16(byte[] data, int ofs) { return Torteza.Utility.ByteValue.ToLEInt(data, ofs, 2); }
		/// <summary>配列の指定したオフセットからint(little endian, unsigned8bit)を取得する。</summary>
		public static int ToLEUInt8(byte[] data, int ofs) { return Torteza.Utility.ByteValue.ToLEInt(data, ofs, 1); }

		/// <summary>配列の指定したオフセットからint(big endian, signed32bit)を取得する。</summary>
		public static int ToBEInt32(byte[] data, int ofs) { 
            return Torteza.Utility.ByteValue.ToBEInt(data, ofs, 4);
        }
		/// <summary>配列の指定したオフセットからint(big endian, signed16bit)を取得する。</summary>
		public static int ToBEInt16(byte[] data, int ofs) {
            int a = Torteza.Utility.ByteValue.ToBEInt(data, ofs, 2);
            if ((a & 0x8000) != 0) { a -= 0x10000; }
            return a;
        }
		/// <summary>配列の指定したオフセットからint(big endian, signed8bit)を取得する。</summary>
		public static int ToBEInt8(byte[] data, int ofs) { 
            int a = Torteza.Utility.ByteValue.ToBEInt(data, ofs, 1);
            if ((a & 0x80) != 0) { a -= 0x100; }
            return a;
        }
		/// <summary>配列の指定したオフセットからint(big endian, unsigned32bit)を取得する。</summary>
		public static int ToBEUInt32(byte[] data, int ofs) { return Torteza.Utility.ByteValue.ToBEInt(data, ofs, 4); }
		/// <summary>配列の指定したオフセットからint(big endian, unsigned16bit)を取得する。</summary>
		public static int ToBEUInt16(byte[] data, int ofs) { return Torteza.Utility.ByteValue.ToBEInt(data, ofs, 2); }
		/// <summary>配列の指定したオフセットからint(big endian, unsigned8bit)を取得する。</summary>
		public static int ToBEUInt8(byte[] data, int ofs) { return Torteza.Utility.ByteValue.ToBEInt(data, ofs, 1); }

		/// <summary>配列の指定したオフセットからint(little endian, size byte)を取得する。</summary>
		/// <param name="data">数値を取り出したいバイト配列。</param>
		/// <param name="ofs">取り出したい場所のオフセット。</param>
		/// <param name="size">int値を取り出す時のサイズ。</param>
		/// <returns>取得した値。</returns>
		/// <remarks>オフセットから指定サイズまで</remarks>
		public static int ToLEInt(byte[] data, int ofs, int size) {
			// The only upfront check is that the array holds at least size bytes; an offset too
			// close to the end surfaces as IndexOutOfRangeException from data[ofs]. A size of 0
			// returns 0 without reading.
			if(data.Length < size) { throw new Exception(); }

			int val = 0;
			for(int i = 0; i < size; ) {
				// Byte i lands i*8 bits up. Example: bytes 0x34, 0x12 give 0x34 | 0x12 << 8 =
				// 0x1234 = 4660. The & 31 keeps the shift within the int width, so for sizes above
				// 4 the extra bytes fold back onto the low bits.
				val |= ((int)data[ofs] & 0xff) << ((i*8) & 31);
				i++;
				ofs++;
			}
			return val;
		}

		/// <summary>配列の指定したオフセットからint(big endian, size byte)を取得する。</summary>
		/// <param name="data">数値を取り出したいバイト配列。</param>
		/// <param name="ofs">取り出したい場所のオフセット。</param>
		/// <param name="size">int値を取り出す時のサイズ。</param>
		/// <returns>取得した値。</returns>
		/// <remarks>オフセットから指定サイズまで</remarks>
		public static int ToBEInt(byte[] data, int ofs, int size) {
			if(data.Length < size) { throw new Exception(); }

			int val = 0;
			for(int i = 0; i < size; ) {
				// The first byte takes the highest position, (size-1)*8 bits up. Example with size
				// 2: bytes 0x12, 0x34 give 0x12 << 8 | 0x34 = 0x1234.
				val |= ((int)data[ofs] & 0xff) << (((size-i-1)*8) & 31);
				i++;
				ofs++;
			}
			return val;
		}
	}
}
