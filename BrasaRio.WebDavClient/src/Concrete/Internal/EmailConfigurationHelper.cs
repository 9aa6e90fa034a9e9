/*
 * Converts SMTP settings between EmailConfiguration objects and the server's SMTP-Config XML, and
 * reads the server's reply to an email test. The parse methods fill a result object supplied by
 * the caller, setting Success and, on failure, an error code. The builder returns an XML fragment
 * without a declaration. Encryption is mapped in both directions between the enum and the strings
 * none, ssl and default.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BrasaRio.WebDavClient.Models.Administration.Email;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
	public class EmailConfigurationHelper
	{
		private const string EncryptionNone = "none";
		private const string EncryptionSsl = "ssl";
		private const string EncryptionDefault = "default";

		internal void ParseGetEmailConfigurationResponse(string xmlResponseString, GetEmailConfigurationResult result)
		{
			XDocument response = XDocument.Parse(xmlResponseString);
			XElement smtpConfig = response.Element("SMTP-Config");
			if (smtpConfig != null)
			{
				var configuration = new EmailConfiguration
				{
					EnableEmailNotifications = smtpConfig.Element("enabled") != null,
					ShowAllRecipientsOfEmailAsCc = smtpConfig.Element("show-recipients") != null,
					SmtpServer = smtpConfig.Element("server")?.Value,
					Username = smtpConfig.Element("name")?.Value,
					Password = smtpConfig.Element("password")?.Value,
					TestEmailAddress = smtpConfig.Element("test")?.Value,
					Name = smtpConfig.Element("fromname")?.Value,
					EmailAddress = smtpConfig.Element("from")?.Value,
				};
				string encryption = smtpConfig.Element("encryption")?.Value;
				// A missing or empty encryption element means Default; an unrecognised value such
				// as "tls" throws NotSupportedException instead of setting an error code.
				configuration.Encryption = EncryptionType.Default;
				if (!string.IsNullOrEmpty(encryption))
				{
					switch (encryption)
					{
						case EncryptionNone:
							configuration.Encryption = EncryptionType.None;
							break;
						case EncryptionDefault:
							configuration.Encryption = EncryptionType.Default;
							break;
						case EncryptionSsl:
							configuration.Encryption = EncryptionType.Ssl;
							break;
						default:
							throw new NotSupportedException("Encryption not supported '" + encryption + "'!");
					}
				}
				int port;
				// A missing or non-numeric port leaves configuration.Port at the value the
				// EmailConfiguration object started with.
				if (int.TryParse(smtpConfig.Element("port")?.Value, out port))
				{
					configuration.Port = port;
				}
				result.Configuration = configuration;
				result.Success = true;
			}
			else
			{
				// Reached when the root element is absent or has another name; malformed XML makes
				// XDocument.Parse throw before this point.
				result.ErrorCode = GetEmailConfigurationErrorCode.ParserError;
				result.Success = false;
			}
		}

		internal string CreateEmailConfigurationRequest(EmailConfiguration configuration)
		{
			var sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Fragment,
			}))
			{
				writer.WriteStartElement("SMTP-Config");
				if (configuration.EnableEmailNotifications)
				{
					writer.WriteStartElement("enabled");
					writer.WriteEndElement();
				}
				if (configuration.ShowAllRecipientsOfEmailAsCc)
				{
					writer.WriteStartElement("show-recipients");
					writer.WriteEndElement();
				}
				// Port is always written, even when it is zero, whereas the two flags are written
				// only when set.
				writer.WriteElementString("port", configuration.Port.ToString());
				string encryption;
				switch (configuration.Encryption)
				{
					case EncryptionType.Default:
						encryption = EncryptionDefault;
						break;
					case EncryptionType.Ssl:
						encryption = EncryptionSsl;
						break;
					case EncryptionType.None:
						encryption = EncryptionNone;
						break;
					default:
						// Reached only for an enum value outside the three named members, such as
						// an integer cast to EncryptionType.
						throw new NotSupportedException(string.Format("Unsupported encryption type '{0}'!",
							configuration.Encryption));
				}
				writer.WriteElementString("encryption", encryption);
				writer.WriteElementString("server", configuration.SmtpServer);
				writer.WriteElementString("from", configuration.EmailAddress);
				writer.WriteElementString("fromname", configuration.Name);
				writer.WriteElementString("test", configuration.TestEmailAddress);
				writer.WriteElementString("name", configuration.Username);
				writer.WriteElementString("password", configuration.Password);
				writer.WriteEndElement(); // <SMTP-Config>
			}
			return sb.ToString();
		}

		internal void ParseTestEmailConfigurationResponse(string xmlResponseString, TestEmailConfigurationResult result)
		{
			XDocument response = XDocument.Parse(xmlResponseString);
			XElement smtpTestResponse = response.Element("SMTP-TestResponse");
			if (smtpTestResponse != null)
			{
				// Only the exact attribute value "1" counts as success; "true", "0" or a missing
				// attribute all count as failure, and the reason attribute, which may be null, is
				// copied to Message.
				if (smtpTestResponse.Attribute("success")?.Value == "1")
				{
					result.Success = true;
				}
				else
				{
					result.Message = smtpTestResponse.Attribute("reason")?.Value;
					result.Success = false;
					result.ErrorCode = TestEmailConfigurationErrorCode.OperationError;
				}
			}
			else
			{
				result.ErrorCode = TestEmailConfigurationErrorCode.ParserError;
				result.Success = false;
			}
		}
	}
}
