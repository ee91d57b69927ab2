using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using VELNORIA.Commons;
using VELNORIA.Utility;

// the tests share one running site and its database: one at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestFramework("VELNORIA.Tests.SettingsFirst", "VELNORIA.Tests")]

namespace VELNORIA.Tests
{
	// Under Mono, once anything in System.Web has run (HttpUtility, a request), ConfigurationManager in the tests'
	// AppDomain answers no settings: cMyConf reads and keeps them here, before any test, whichever runs first.
	public class SettingsFirst : Xunit.Sdk.XunitTestFramework
	{
		public SettingsFirst(Xunit.Abstractions.IMessageSink messageSink) : base(messageSink)
		{
			cMyConf.ReadSetting("ConnectionString", "");
		}
	}

	// A visitor of the running site: GET a page, then post its form back as the browser does
	// (hidden fields such as __VIEWSTATE/__EVENTVALIDATION, the inputs' current values, the button), cookies kept.
	public class SiteClient
	{
		static readonly string TNamePrefix = cMyConf.TNamePrefix;
		public const string GateAnswer = "晨光中学";
		public const string Password = "secret1";

		readonly CookieContainer cookies = new CookieContainer();
		public string Url;
		public string Html;

		static readonly string Root = FindRoot();
		public static readonly string BaseUrl = ReadBaseUrl();

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "site.conf"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}

		// the copy of the site that ./site.sh test serves
		public static readonly string SiteDir = Path.Combine(Root, "run-test", "site");

		// the site's folder of uploaded pictures (member, msgboard, whoami)
		public static string ImagesDir(string folder)
		{
			return Path.Combine(SiteDir, "images", folder);
		}

		// a real PNG image of the given size
		public static byte[] Png(int width, int height)
		{
			return Picture(width, height, System.Drawing.Imaging.ImageFormat.Png);
		}

		// a real image of the given size and format
		public static byte[] Picture(int width, int height, System.Drawing.Imaging.ImageFormat format)
		{
			using (var bmp = new System.Drawing.Bitmap(width, height))
			using (var ms = new MemoryStream())
			{
				bmp.Save(ms, format);
				return ms.ToArray();
			}
		}

		static string ReadBaseUrl()
		{
			var conf = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(Path.Combine(Root, "site.conf")))
				if (line.Contains("=") && !line.StartsWith("#")) conf[line.Split('=')[0]] = line.Split('=')[1];
			return "http://" + conf["HOST"] + ":" + conf["WEB_PORT"] + "/";
		}

		public string Get(string path)
		{
			return Send((HttpWebRequest)WebRequest.Create(new Uri(new Uri(Url ?? BaseUrl), path)), null);
		}

		// Posts the current page's form with the named button (or the __EVENTTARGET of a LinkButton /
		// AutoPostBack control when button starts with "target:"), overriding fields given as name, value pairs.
		public string PostBack(string button, params string[] fields)
		{
			return PostBackWithFile(button, null, null, null, fields);
		}

		public string PostBackWithFile(string button, string fileField, string fileName, byte[] file, params string[] fields)
		{
			var form = FormFields();
			if (button.StartsWith("target:")) { form["__EVENTTARGET"] = button.Substring(7); form["__EVENTARGUMENT"] = ""; }
			else form[button] = "x";
			for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
			string action = HttpUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
			var req = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Url), action));
			req.Method = "POST";
			string boundary = "----velnoria" + Guid.NewGuid().ToString("N");
			var body = new MemoryStream();
			Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
			if (fileField == null)
			{
				req.ContentType = "application/x-www-form-urlencoded";
				var parts = new List<string>();
				foreach (var kv in form) parts.Add(HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value));
				write(string.Join("&", parts));
			}
			else
			{
				req.ContentType = "multipart/form-data; boundary=" + boundary;
				foreach (var kv in form)
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
				write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName
					+ "\"\r\nContent-Type: " + ContentType(fileName) + "\r\n\r\n");
				body.Write(file, 0, file.Length);
				write("\r\n--" + boundary + "--\r\n");
			}
			return Send(req, body.ToArray());
		}

		// follows the link of the current page that matches the pattern (its query string may go on), as a click would
		public string Follow(string pattern)
		{
			var m = Regex.Match(Html, "href='(" + pattern + "(?:&[^']*)?)'");
			if (!m.Success) throw new Exception("no link " + pattern + " on " + Url);
			return Get(HttpUtility.HtmlDecode(m.Groups[1].Value));
		}

		// the values a browser would submit from the current page's form
		Dictionary<string, string> FormFields()
		{
			var form = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
			{
				string type = Attr(m.Value, "type") ?? "text", name = Attr(m.Value, "name");
				if (name == null || type == "submit" || type == "button" || type == "image" || type == "file") continue;
				if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, "checked", RegexOptions.IgnoreCase)) continue;
				form[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
			}
			foreach (Match m in Regex.Matches(Html, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
				if (Attr(m.Value, "name") != null) form[Attr(m.Value, "name")] = HttpUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
			foreach (Match m in Regex.Matches(Html, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
			{
				var opt = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*>", RegexOptions.IgnoreCase);
				if (!opt.Success) opt = Regex.Match(m.Groups[2].Value, "<option[^>]*>", RegexOptions.IgnoreCase);
				if (opt.Success && Attr(m.Value, "name") != null) form[Attr(m.Value, "name")] = Attr(opt.Value, "value");
			}
			return form;
		}

		// the type a browser sends with a file
		static string ContentType(string fileName)
		{
			switch (Path.GetExtension(fileName).ToLower())
			{
				case ".png": return "image/png";
				case ".gif": return "image/gif";
				case ".jpg": case ".jpeg": return "image/jpeg";
				default: return "application/octet-stream";
			}
		}

		static string Attr(string tag, string name)
		{
			var m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		string Send(HttpWebRequest req, byte[] body)
		{
			req.CookieContainer = cookies;
			req.UserAgent = "Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0";
			req.AllowAutoRedirect = true;
			req.Timeout = 120000;
			if (body != null)
				using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
			HttpWebResponse resp;
			try { resp = (HttpWebResponse)req.GetResponse(); }
			catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
			using (resp)
			using (var r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
			{
				Url = resp.ResponseUri.ToString();
				Html = r.ReadToEnd();
				if (resp.StatusCode != HttpStatusCode.OK)
					throw new Exception(resp.StatusCode + " " + Url + "\n" + Html);
			}
			return Html;
		}

		// a visitor who answered the gate question (rank 1)
		public static SiteClient Guest()
		{
			var c = new SiteClient();
			c.Get("login.aspx");
			c.PostBack("btnGo", "txtAnswer", GateAnswer);
			return c;
		}

		// a newly registered member, logged in (rank 2); the e-mail and nickname are unique
		public static SiteClient Member(string nick = null)
		{
			var c = Guest();
			nick = nick ?? Unique("m");
			c.Email = nick + "@example.com";
			c.Nick = nick;
			c.Get("regist.aspx");
			c.PostBack("txtReg", "txtEmail", c.Email, "txtNickName", nick, "txtUsername", nick, "txtPwd", Password,
				"txtPwdConfirm", Password, "txtLocation", "北京", "txtTel", "123", "txtImaccount", "qq1");
			c.Login(Password);
			return c;
		}

		// the prefix and 8 random hex digits, so that each test's names and texts stand apart
		public static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

		public string Email, Nick;
		public int UserId;

		public string Login(string password)
		{
			Get("enable.aspx");
			PostBack("btnLogin", "txtEmail", Email, "txtPwd", password);
			UserId = new Account().MyExecuteScalar("select userid from " + TNamePrefix + "_user where email='" + Email + "'");
			return Html;
		}

		// writes a message on newmsg.aspx and returns its msgid
		public int PostMessage(string text)
		{
			Get("newmsg.aspx");
			PostBack("txtReg", "txtContent", text);
			return new Account().MyExecuteScalar("select top 1 msgid from " + TNamePrefix + "_msgboard where postuid=" + UserId + " order by msgid desc");
		}

		// makes this member the only one with votes (two), so the header and the pages count them a moderator
		public SiteClient MakeModerator()
		{
			string election = TNamePrefix + "_election";
			new Account().MyExecuteNonQuery("delete " + election + " insert into " + election + " (candiuid,voteuid,votetime) values ("
				+ UserId + ",-1,getdate()) insert into " + election + " (candiuid,voteuid,votetime) values (" + UserId + ",-2,getdate())");
			return this;
		}
	}
}
