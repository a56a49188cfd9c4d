// Stand-in for the Unity engine: SystemInfo, answered with the facts of this machine.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		const string ProductNameFile = "/sys/class/dmi/id/product_name";

		// The machine's model name as its firmware gives it, else the machine's name.
		public static string deviceModel
		{
			get
			{
				try
				{
					if (File.Exists(ProductNameFile))
					{
						string model = File.ReadAllText(ProductNameFile).Trim();
						if (model.Length > 0)
						{
							return model;
						}
					}
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				return Environment.MachineName;
			}
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}
	}
}
