using System;
using System.Xml.Serialization;

namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Entity for respons generation.
    /// </summary>
    [Serializable, XmlRoot("data")]
    public class WebServiceResponse
    {
        /// <summary>
        /// Gets or sets the settings for adfs authentication.
        /// </summary>
        [XmlElement]
        public OKTAADFSResponse adfs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether response is error.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Gets or sets the error message (if error).
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Read by XmlSerializer from the attributes of the "adfs" element inside the "data" root.
    /// Property names are lowercase so that they sit next to their attribute names, and each
    /// XmlAttribute name must match the server text exactly or the value stays null. Every value is
    /// kept as a string, width and height included, so callers must parse those themselves and
    /// handle missing or non-numeric text.
    /// </summary>
    public class OKTAADFSResponse
    {
        /// <summary>
        /// Gets or sets the okta ADFS authority.
        /// </summary>
        [XmlAttribute(AttributeName = "authority")]
        public string authority { get; set; }

        /// <summary>
        /// Gets or sets the authentication resource.
        /// </summary>
        [XmlAttribute(AttributeName = "resource")]
        public string resource { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        [XmlAttribute(AttributeName = "clientid")]
        public string clientid { get; set; }

        /// <summary>
        /// Gets or sets the reirect uri.
        /// </summary>
        /// <example>http://127.0.0.1:8090/callback</example>
        [XmlAttribute(AttributeName = "redirectURI")]
        public string redirectURI { get; set; }

        /// <summary>
        /// Gets or sets the login url.
        /// </summary>
        [XmlAttribute(AttributeName = "url")]
        public string url { get; set; }

        /// <summary>
        /// Gets or sets the message for situation when agent is not registered.
        /// </summary>
        [XmlAttribute(AttributeName = "nocodemessage")]
        public string nocodemessage { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [XmlAttribute(AttributeName = "errormessage")]
        public string errormessage { get; set; }

        /// <summary>
        /// Gets or sets the info message.
        /// </summary>
        [XmlAttribute(AttributeName = "warningmessage")]
        public string warningmessage { get; set; }

        /// <summary>
        /// Gets or sets the web browser window width.
        /// </summary>
        [XmlAttribute(AttributeName = "width")]
        public string width { get; set; }

        /// <summary>
        /// Gets or sets the web browser window height.
        /// </summary>
        [XmlAttribute(AttributeName = "height")]
        public string height { get; set; }
    }
}
