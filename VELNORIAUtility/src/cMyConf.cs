/*
 * Reads named appSettings values through a static NameValueCollection, which OnApplicationStart
 * fills or ReadSetting fills on first use. Each property reads one fixed key and defaults to an
 * empty string. EnableSsl passes its text, which defaults to false, to cMyString.ToBoolean.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace VELNORIA.Utility
{
	/// <summary>
	/// web.config (appSettings) 配置
	/// </summary>
	public sealed class cMyConf
	{
		private static NameValueCollection settings;

		private cMyConf()
		{
		}

		/// <summary>
		/// 初始化各种web.config配置
		/// </summary>
		public static void OnApplicationStart(string physicalAppPath)
		{
			settings = ConfigurationManager.AppSettings;
		}

		public static string ReadSetting(string key,string defaultValue)
		{
			// The null check lets settings be read even if OnApplicationStart never ran.
			if(settings==null) settings = ConfigurationManager.AppSettings;
			string value = settings[key];
			// Only a missing key gives defaultValue; a key set to an empty string returns that
			// empty string.
			if(value==null) return defaultValue;
			return value;
		}

		public static string TNamePrefix
		{
			get{ return ReadSetting("TNamePrefix",""); }
		}

		public static string ConnectionString
		{
			get{ return ReadSetting("ConnectionString",""); }
		}

		public static string WebmasterEmail
		{
			get{ return ReadSetting("webmasteremail",""); }
		}

		public static string WebDomain
		{
			get{ return ReadSetting("WebDomain",""); }
		}

		public static string MailSmtpServer
		{
			get{ return ReadSetting("MailSmtpServer",""); }
		}

		public static bool EnableSsl
		{
			get{ return cMyString.ToBoolean(ReadSetting("EnableSsl","false"),false); }
		}
	}
}
