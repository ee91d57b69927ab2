// Stand-in for the IPLocation library (IPLocation.IPLocation.IPLocate) that useronline.aspx calls: looks the
// address up in a plain text file of address ranges, one "first-address last-address place" per line.
using System;
using System.IO;

namespace IPLocation
{
	public class IPLocation
	{
		private static uint ToNumber(string ip)
		{
			uint n = 0;
			foreach (string part in ip.Split('.')) n = n * 256 + uint.Parse(part);
			return n;
		}

		public static string IPLocate(string datFile, string ip)
		{
			uint address = ToNumber(ip);
			foreach (string line in File.ReadAllLines(datFile))
			{
				string[] f = line.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length == 3 && ToNumber(f[0]) <= address && address <= ToNumber(f[1]))
					return f[2].Trim();
			}
			return "未知";
		}
	}
}
