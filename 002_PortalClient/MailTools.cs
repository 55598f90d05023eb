/*
 * Sends one plain-text email through the EasyMail SMTP library, with the server settings read from
 * ProxySettings.INI. The static constructor sets the library's license key before the first send.
 * Any failure is logged and reported as false.
 */
using System;

namespace cydavia.PortalClient
{
	public static class MailTools
	{
		static MailTools() { Quiksoft.EasyMail.SMTP.License.Key = "<EASYMAIL_LICENSE_KEY>"; }

		public static bool SendMail(string from, string to, string subject, string message)
		{
			try
			{
				Quiksoft.EasyMail.SMTP.EmailMessage mail = new Quiksoft.EasyMail.SMTP.EmailMessage();
				mail.From = new Quiksoft.EasyMail.SMTP.Address(from);
				mail.Recipients.Add(to);
				mail.Subject = subject;
				mail.BodyParts.Add(message, Quiksoft.EasyMail.SMTP.BodyPartFormat.Plain);
				Quiksoft.EasyMail.SMTP.SMTPServer server = new Quiksoft.EasyMail.SMTP.SMTPServer();
				// An empty setting falls back to localhost; the port below likewise defaults to
				// 25.
				server.Name = (ProxySettings.INI["SMTPServer"] != "") ? ProxySettings.INI["SMTPServer"] : "localhost";
				// Only the exact strings "Auth", "Cram" and "SASL" enable authentication; any
				// other value, including empty, sends without credentials.
				switch (ProxySettings.INI["SMTPAuth"])
				{
					case "Auth": server.AuthMode = Quiksoft.EasyMail.SMTP.SMTPAuthMode.Auth; break;
					case "Cram": server.AuthMode = Quiksoft.EasyMail.SMTP.SMTPAuthMode.Cram; break;
					case "SASL": server.AuthMode = Quiksoft.EasyMail.SMTP.SMTPAuthMode.SASL; break;
					default: server.AuthMode = Quiksoft.EasyMail.SMTP.SMTPAuthMode.None; break;
				}
				if (server.AuthMode != Quiksoft.EasyMail.SMTP.SMTPAuthMode.None)
				{
					server.Account = ProxySettings.INI["SMTPUser"];
					// The stored password is passed through Crypting.DESDecrypt before use.
					server.Password = Crypting.DESDecrypt(ProxySettings.INI["SMTPPassword"], "<DES_KEY>");
				}
				// A non-numeric port throws FormatException, which the catch below turns into
				// false.
				server.Port = (ProxySettings.INI["SMTPPort"] != "") ? int.Parse(ProxySettings.INI["SMTPPort"]) : 25;
				Quiksoft.EasyMail.SMTP.SMTP smtp = new Quiksoft.EasyMail.SMTP.SMTP();
				smtp.SMTPServers.Add(server);
				smtp.Send(mail);
				return true;
			}
			catch (Exception e)
			{
				// Exceptions never reach the caller; they are logged in full through Logging.Write
				// instead.
				Logging.Write(e.ToString());
				return false;
			}
		}
	}
}
