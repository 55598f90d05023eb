// Stand-in for Quiksoft EasyMail SMTP, a commercial component that no package registry serves.
// It holds only the members that cydavia.PortalClient.MailTools calls and hands the message on to
// System.Net.Mail.SmtpClient. License.Key is a plain property: no key is made and nothing checks it.
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Quiksoft.EasyMail.SMTP
{
	public static class License
	{
		public static string Key { get; set; }
	}

	public enum BodyPartFormat { Plain }

	public enum SMTPAuthMode { None, Auth, Cram, SASL }

	public class Address
	{
		public Address(string email) { Email = email; }
		public string Email { get; private set; }
	}

	public class BodyParts
	{
		internal readonly StringBuilder Text = new StringBuilder();
		public void Add(string text, BodyPartFormat format) { Text.Append(text); }
	}

	public class EmailMessage
	{
		public Address From { get; set; }
		public List<string> Recipients { get; } = new List<string>();
		public string Subject { get; set; }
		public BodyParts BodyParts { get; } = new BodyParts();
	}

	public class SMTPServer
	{
		public string Name { get; set; }
		public int Port { get; set; } = 25;
		public SMTPAuthMode AuthMode { get; set; }
		public string Account { get; set; }
		public string Password { get; set; }
	}

	public class SMTP
	{
		public List<SMTPServer> SMTPServers { get; } = new List<SMTPServer>();

		public void Send(EmailMessage message)
		{
			SMTPServer server = SMTPServers[0];
			using (SmtpClient client = new SmtpClient(server.Name, server.Port))
			using (MailMessage mail = new MailMessage())
			{
				if (server.AuthMode != SMTPAuthMode.None)
					client.Credentials = new NetworkCredential(server.Account, server.Password);
				mail.From = new MailAddress(message.From.Email);
				foreach (string recipient in message.Recipients)
					mail.To.Add(recipient);
				mail.Subject = message.Subject;
				mail.Body = message.BodyParts.Text.ToString();
				client.Send(mail);
			}
		}
	}
}
