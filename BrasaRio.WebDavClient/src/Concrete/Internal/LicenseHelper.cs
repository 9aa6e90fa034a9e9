/*
 * Builds the admin XML requests that read and modify the server licence, and parses the replies
 * into License objects and result flags. Each request is a fragment without an XML declaration,
 * wrapped in a BRASARIOADMIN-2.0 element. Replies are read from an AdminResponse element whose
 * child names the operation. Missing attributes do not cause an error: strings become null, counts
 * become 0 and the expiry date keeps its default. A missing element path yields ParserError, and
 * malformed XML throws from XDocument.Parse.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BrasaRio.WebDavClient.Models.Administration.License;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
	public class LicenseHelper
	{
		internal string CreateGetLicenseRequest()
		{
			var sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Fragment,
			}))
			{
				// Produces the root element with an empty getLicence child and no attributes;
				// ParseGetLicenseResponse reads the answer from
				// AdminResponse/getLicence/LicenceInfo.
				writer.WriteStartElement("BRASARIOADMIN-2.0");
				writer.WriteStartElement("getLicence");
				writer.WriteEndElement(); // <getLicence>
				writer.WriteEndElement(); // <BRASARIOADMIN-2.0>
			}
			return sb.ToString();
		}

		internal string CreateSetLicenseRequest(License license)
		{
			var sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Fragment,
			}))
			{
				writer.WriteStartElement("BRASARIOADMIN-2.0");
				writer.WriteStartElement("modifyLicence");
				writer.WriteStartElement("LicenceInfo");
				writer.WriteAttributeString("application", license.Application);
				writer.WriteAttributeString("computerSerialNumber", license.ComputerSerialNumber);
				writer.WriteAttributeString("brasarioSerialNumber", license.BrasaRioSerialNumber);
				// The date uses the fixed invariant yyyy-MM-dd format, the exact format
				// ParseGetLicenseResponse accepts, so the expiry date survives a write and read
				// back with its time of day dropped.
				writer.WriteAttributeString("expiryDate", license.ExpiryDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo));
				writer.WriteAttributeString("floatingFullUsers", license.FullUsersFloating.ToString());
				writer.WriteAttributeString("floatingLevel2Users", license.Level2UsersFloating.ToString());
				writer.WriteAttributeString("key", license.Key);
				writer.WriteAttributeString("maximumDiskSpace", license.DiskSpace.ToString());
				writer.WriteAttributeString("maximumDocuments", license.MaximumDocuments.ToString());
				writer.WriteAttributeString("namedFullUsers", license.FullUsersNamed.ToString());
				writer.WriteAttributeString("namedLevel2Users", license.Level2UsersNamed.ToString());
				writer.WriteAttributeString("others", license.Others);
				writer.WriteAttributeString("ports", license.Ports);
				writer.WriteAttributeString("version", license.Version);
				writer.WriteEndElement(); // </LicenceInfo>
				writer.WriteEndElement(); // </modifyLicence>
				writer.WriteEndElement(); // </BRASARIOADMIN-2.0>
			}
			return sb.ToString();
		}

		internal void ParseGetLicenseResponse(string xmlResponseString, GetLicenseResult result)
		{
			XDocument response = XDocument.Parse(xmlResponseString);
			// Null-conditional chain: if any of AdminResponse, getLicence or LicenceInfo is
			// missing, the method takes the ParserError branch.
			XElement licenceInfo = response.Element("AdminResponse")?.Element("getLicence")?.Element("LicenceInfo");
			if (licenceInfo != null)
			{
				var license = new License
				{
					Application = licenceInfo.Attribute("application")?.Value,
					ComputerSerialNumber = licenceInfo.Attribute("computerSerialNumber")?.Value,
					BrasaRioSerialNumber = licenceInfo.Attribute("brasarioSerialNumber")?.Value
				};
				string expiryDate = licenceInfo.Attribute("expiryDate")?.Value;
				DateTime expiryDateDt;
				// A missing, empty or differently formatted date, such as one with a time part,
				// leaves license.ExpiryDate at its default value.
				if (!string.IsNullOrEmpty(expiryDate) && DateTime.TryParseExact(expiryDate, "yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out expiryDateDt))
				{
					license.ExpiryDate = expiryDateDt;
				}
				license.FullUsersFloating = ParseInt(licenceInfo, "floatingFullUsers");
				license.Level2UsersFloating = ParseInt(licenceInfo, "floatingLevel2Users");
				license.Key = licenceInfo.Attribute("key")?.Value;
				license.DiskSpace = ParseInt(licenceInfo, "maximumDiskSpace");
				license.MaximumDocuments = ParseInt(licenceInfo, "maximumDocuments");
				license.FullUsersNamed = ParseInt(licenceInfo, "namedFullUsers");
				license.Level2UsersNamed = ParseInt(licenceInfo, "namedLevel2Users");
				license.Others = licenceInfo.Attribute("others")?.Value;
				license.Ports = licenceInfo.Attribute("ports")?.Value;
				license.Version = licenceInfo.Attribute("version")?.Value;
				result.License = license;
				result.Success = true;
			}
			else
			{
				result.ErrorCode = GetLicenseErrorCode.ParserError;
				result.Success = false;
			}
		}

		internal void ParseSetLicenseResponse(string xmlResponseString, SetLicenseResult result)
		{
			XDocument response = XDocument.Parse(xmlResponseString);
			XElement simpleInfo = response.Element("AdminResponse")?.Element("modifyLicence")?.Element("SimpleInfo");
			if (simpleInfo != null)
			{
				// A non-empty Message attribute is taken as the server's error text; a SimpleInfo
				// with no Message, or an empty one, means the change succeeded.
				string message = simpleInfo.Attribute("Message")?.Value;
				if (!string.IsNullOrEmpty(message))
				{
					result.Message = message;
					result.ErrorCode = SetLicenseErrorCode.OperationError;
					result.Success = false;
				}
				else
				{
					result.Success = true;
				}
			}
			else
			{
				result.ErrorCode = SetLicenseErrorCode.ParserError;
				result.Success = false;
			}
		}

		private int ParseInt(XElement element, string attribute)
		{
			// A missing, empty or unparsable value gives 0, because TryParse sets result to 0 on
			// failure. For example, "12x" yields 0 and "-5" yields -5, and a number beyond the int
			// range also yields 0.
			int result = 0;
			string stringValue = element.Attribute(attribute)?.Value;
			if (!string.IsNullOrEmpty(stringValue))
			{
				int.TryParse(stringValue, out result);
			}
			return result;
		}
	}
}
