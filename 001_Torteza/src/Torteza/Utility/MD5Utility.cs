/*
 * Hashes bytes with MD5 and returns the digest as lowercase hex, reusing one provider that is
 * created on the first call and kept in a static field.
 */
using System.Security.Cryptography;
using System;

namespace Torteza.Utility
{
	class MD5Utility
	{
        private static MD5CryptoServiceProvider md5 = null;
		public static string ToHex(byte[] bytes)
		{
			if(md5 == null) {
				md5 = new MD5CryptoServiceProvider();
			}
			byte[] delta = md5.ComputeHash(bytes);
			string hex = string.Empty;
			for (int i = 0; i < delta.Length; i++)
			{
				hex += Convert.ToString(delta[i], 16).PadLeft(2, '0');
			}
			return hex.PadLeft(32, '0');

		}
	}
}
