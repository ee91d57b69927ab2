// Stand-in for the COM mail objects CDO.Message / CDO.Configuration (cdosys) and ADODB.Fields / ADODB.Field
// that Mailing.cs uses: only the members it calls. Send() really sends over SMTP with System.Net.Mail to the
// server in the configuration field "smtpserver" (written "host" or "host:port").
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace ADODB
{
	public class Field
	{
		public object Value;
	}

	public class Fields
	{
		private readonly Dictionary<string, Field> items = new Dictionary<string, Field>(StringComparer.OrdinalIgnoreCase);

		public Field this[string name]
		{
			get
			{
				Field f;
				if (!items.TryGetValue(name, out f)) items[name] = f = new Field();
				return f;
			}
		}

		public void Update()
		{
		}
	}
}

namespace CDO
{
	public class Configuration
	{
		private readonly ADODB.Fields fields = new ADODB.Fields();
		public ADODB.Fields Fields { get { return fields; } }
	}

	public class Message
	{
		private const string Schema = "http://schemas.microsoft.com/cdo/configuration/";
		private readonly Configuration configuration = new Configuration();
		private readonly List<string> attachments = new List<string>();

		public string From;
		public string To;
		public string Subject;
		public string HTMLBody;
		public string TextBody;
		public string CC;
		public string BCC;

		public Configuration Configuration { get { return configuration; } }

		/// <summary>
		/// In this stub the method returns null and ignores userName and password; CDO's
		/// AddAttachment returns the new body part.
		/// </summary>
		public object AddAttachment(string url, string userName, string password)
		{
			attachments.Add(url);
			return null;
		}

		private string Setting(string name)
		{
			return Convert.ToString(configuration.Fields[Schema + name].Value);
		}

		public void Send()
		{
			using (MailMessage mail = new MailMessage())
			{
				mail.From = new MailAddress(From);
				mail.To.Add(To);
				if (!string.IsNullOrEmpty(CC)) mail.CC.Add(CC);
				if (!string.IsNullOrEmpty(BCC)) mail.Bcc.Add(BCC);
				mail.Subject = Subject;
				mail.IsBodyHtml = HTMLBody != null;
				mail.Body = HTMLBody ?? TextBody;
				foreach (string path in attachments) mail.Attachments.Add(new Attachment(path));

				// Here the port comes only from a host:port smtpserver value; CDO takes it from
				// its separate smtpserverport field.
				string[] server = Setting("smtpserver").Split(':');
				using (SmtpClient client = new SmtpClient(server[0], server.Length > 1 ? int.Parse(server[1]) : 25))
				{
					if (Setting("smtpauthenticate") == "1" && Setting("sendusername") != "")
						client.Credentials = new NetworkCredential(Setting("sendusername"), Setting("sendpassword"));
					client.Send(mail);
				}
			}
		}
	}
}
