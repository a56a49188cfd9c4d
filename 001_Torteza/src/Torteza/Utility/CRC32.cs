namespace Torteza.Utility
{
	/// <summary>
	/// CRC-32 checksum (polynomial 0x04C11DB7 taken bit-reversed, 0xEDB88320, as zip and PNG use
	/// it). Update adds bytes, GetValue gives the checksum of every byte added since Initialize;
	/// "123456789" gives 0xCBF43926.
	/// </summary>
	public class CRC32
	{
		/// <summary>
		/// The checksum step of every byte value, built once for all instances.
		/// </summary>
		private static readonly uint[] table = CreateTable();

		/// <summary>
		/// The running value, kept inverted between updates.
		/// </summary>
		private uint crc;

		public CRC32()
		{
			Initialize();
		}

		/// <summary>
		/// Starts again with no bytes added.
		/// </summary>
		public void Initialize()
		{
			crc = 0xFFFFFFFF;
		}

		public CRC32 Update(byte[] data)
		{
			return Update(data, 0, data.Length);
		}

		/// <summary>
		/// Adds count bytes of data from offset.
		/// </summary>
		public CRC32 Update(byte[] data, int offset, int count)
		{
			uint value = crc;
			int end = offset + count;
			for (int i = offset; i < end; i++)
			{
				value = table[(value ^ data[i]) & 0xFF] ^ (value >> 8);
			}
			crc = value;
			return this;
		}

		/// <summary>
		/// The checksum, from 0 to 0xFFFFFFFF.
		/// </summary>
		public long GetValue()
		{
			return (long)(crc ^ 0xFFFFFFFF);
		}

		private static uint[] CreateTable()
		{
			uint[] result = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					if ((c & 1) != 0)
					{
						c = 0xEDB88320 ^ (c >> 1);
					}
					else
					{
						c = c >> 1;
					}
				}
				result[n] = c;
			}
			return result;
		}
	}
}
