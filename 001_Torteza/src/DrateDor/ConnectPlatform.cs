/*
 * Supplies the connect server URLs for each build target, picks an app id from the runtime
 * platform, and generates account names and passwords for automatic accounts. The ACCOUNT_TARGET
 * constants index both domain arrays, so the arrays must keep the same order and length as those
 * constants.
 */
using UnityEngine;
using System;

namespace DrateDor
{
	public static class ConnectPlatform
	{
		// LoginSeek.LoginTargetType
		public const int ACCOUNT_TARGET_DEVELOP = 0;
		public const int ACCOUNT_TARGET_STAGING = 1;
		public const int ACCOUNT_TARGET_RELEASE = 2;

		private readonly static string[] DomainList = {
			"http://connect-dev.example/connect",
			"http://connect-dev.example/connect",
			"https://connect.example",
		};
		private readonly static string[] ApiDomainList = {
			"http://connect-dev.example/connect_api",
			"http://connect-dev.example/connect_api",
			"https://api1.connect.example",
		};

		/// <summary>
		/// No bounds check is made, so a buildTarget outside 0 to 2 throws
		/// IndexOutOfRangeException; GetApiConnectDomain behaves the same way.
		/// </summary>
		public static string GetConnectDomain(int buildTarget)
		{
			return DomainList [buildTarget];
		}
		public static string GetApiConnectDomain(int buildTarget)
		{
			return ApiDomainList [buildTarget];
		}

		public static string MakeAutoAccount()
		{
			// The seed is the clock's tick count truncated to int.
			System.Random rand = new System.Random( (int)DateTime.Now.Ticks);
			// eaの生成とACアカウントとの識別のためeaTortezaを使用
			string account = "eaTorteza" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + rand.Next(1048576).ToString("D8");
			// The result is the prefix, a 17-digit timestamp down to milliseconds, and
			// rand.Next(1048576) padded to 8 digits; for example, 5 becomes 00000005.
			return account;
		}
		public static string MakeAutoPassword()
		{
			int second = NextSecureInt(10000);
			int milesec = NextSecureInt(1000000000);
			// The password is the prefix followed by three zero-padded draws of 10, 4 and 8
			// digits, making 22 digits in all.
			string account = "eaConnect" + milesec.ToString("D10") + second.ToString("D4") + NextSecureInt(100000000).ToString("D8");
			return account;
		}

		private static int NextSecureInt(int maxValue)
		{
			byte[] bytes = new byte[4];
			System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
			rng.GetBytes(bytes);
			// Four random bytes form a uint, and the modulo maps it into 0 to maxValue-1; maxValue
			// must be positive, since zero makes the modulo throw.
			return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
		}

		public static int GetConnectAppId()
		{
			int appid = 0;
			// AppId
			if (Application.platform == RuntimePlatform.Android)
			{
				appid = 65;
			}
			else
			{
				appid = 47;
			}
			return appid;
		}
	}
}
