/*
 * Converts share XML to and from Share objects. Parsing reads attributes of share elements by
 * local name, using GetBoolAttributeValue from the XmlHelper base for flags.
 * CreateUpdateShareQuery writes one share element back and, for password-protected shares, adds a
 * password salted by CryptographyHelper or the stored secure value.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BrasaRio.WebDavClient.Models;
using System;
using System.Linq;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
	public class SharesHelper : XmlHelper
	{
		private readonly CryptographyHelper cryptographyHelper;

		public SharesHelper(CryptographyHelper cryptographyHelper)
		{
			this.cryptographyHelper = cryptographyHelper;
		}

		/// <summary>
		/// Appends to listResult.Shares, which must already exist; existing entries stay, and only
		/// share elements whose parent is shares count.
		/// </summary>
		internal void ParseSharesListToResult(string xmlResponseString, ListSharesResult listResult)
		{
			var xDoc = XDocument.Parse(xmlResponseString);

			xDoc.Descendants()
				.Where(e => e.Name.LocalName == "share" && e.Parent?.Name.LocalName == "shares")
				.ToList().ForEach(shareElement =>
				{
					listResult.Shares.Add(FromElement(shareElement));
				});
		}

		/// <summary>
		/// Takes the first share element anywhere in the document and throws when there is none.
		/// </summary>
		internal Share GetShare(string xmlResponseString)
		{
			var xDoc = XDocument.Parse(xmlResponseString);

			var shareElement = xDoc.Descendants()
				.FirstOrDefault(e => e.Name.LocalName == "share");

			if (shareElement == null)
				throw new Exception("Response does not contain share");

			return FromElement(shareElement);
		}

		/// <summary>
		/// Missing string attributes become null.
		/// </summary>
		private Share FromElement(XElement shareElement)
		{
			return new Share
			{
				BrasarioId = shareElement.Attribute("id")?.Value,
				Title = shareElement.Attribute("title")?.Value,
				Path = shareElement.Attribute("path")?.Value,
				ExpiryDateString = shareElement.Attribute("expires")?.Value,
				Recipient = shareElement.Attribute("recipient")?.Value,

				Url = shareElement.Attribute("url")?.Value,
				User = shareElement.Attribute("user")?.Value,
				Hash = shareElement.Attribute("hash")?.Value,

				AddVersions = GetBoolAttributeValue(shareElement, "update"),
				AddDocuments = GetBoolAttributeValue(shareElement, "add"),
				ShowVersionHistory = GetBoolAttributeValue(shareElement, "history"),
				HasPassword = GetBoolAttributeValue(shareElement, "has-password"),

				SecurePassword = shareElement.Attribute("password")?.Value
			};
		}

		/// <summary>
		/// Identity, path, title, recipient, expiry and all four flags are always written; hash
		/// only when non-empty.
		/// </summary>
		internal string CreateUpdateShareQuery(Share share)
		{
			var builder = new StringBuilder();
			var settings = new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Fragment
			};

			using (XmlWriter xmlWriter = XmlWriter.Create(builder, settings))
			{
				xmlWriter.WriteStartElement("share");

				xmlWriter.WriteAttributeString("id", share.BrasarioId);
				xmlWriter.WriteAttributeString("path", share.Path);
				xmlWriter.WriteAttributeString("title", share.Title);
				xmlWriter.WriteAttributeString("recipient", share.Recipient);

				xmlWriter.WriteAttributeString("expires", share.ExpiryDateString);

				xmlWriter.WriteAttributeString("update", BoolToString(share.AddVersions));
				xmlWriter.WriteAttributeString("add", BoolToString(share.AddDocuments));
				xmlWriter.WriteAttributeString("history", BoolToString(share.ShowVersionHistory));
				xmlWriter.WriteAttributeString("has-password", BoolToString(share.HasPassword));

				if (!string.IsNullOrEmpty(share.Hash))
					xmlWriter.WriteAttributeString("hash", share.Hash);

				// Password appears only for protected shares. A new raw password is salted and
				// takes precedence over the existing secure value, and with neither, no password
				// attribute is sent.
				if (share.HasPassword)
					if (!string.IsNullOrEmpty(share.RawPassword))
						xmlWriter.WriteAttributeString("password", cryptographyHelper.SaltedPassword(share.RawPassword));
					else if (!string.IsNullOrEmpty(share.SecurePassword))
						xmlWriter.WriteAttributeString("password", share.SecurePassword);

				xmlWriter.WriteEndElement();
			}

			var xmlString = builder.ToString();
			return xmlString;
		}
	}
}
