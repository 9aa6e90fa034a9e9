using System.Collections.Generic;

namespace BrasaRio.Services.Constants
{
    /// <summary>
    /// The file extensions
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// The XML
        /// </summary>
        internal const string Xml = "xml";
        /// <summary>
        /// The templates XML
        /// </summary>
        internal const string TemplatesXml = "template.xml";
        /// <summary>
        /// The dm report XML
        /// </summary>
        internal const string DmReportXml = "dmReport.xml";
        /// <summary>
        /// The docx
        /// </summary>
        internal const string Docx = ".docx";
        /// <summary>
        /// The document
        /// </summary>
        internal const string Doc = ".doc";

        /// <summary>
        /// eml email format
        /// </summary>
        internal const string Eml = ".eml";
        /// <summary>
        /// msg email format
        /// </summary>
        internal const string Msg = ".msg";

        /// <summary>
        /// The word extensions
        /// </summary>
        public static readonly List<string> WordExtensions = new List<string>
        {
            ".doc", ".docx"
        };

        /// <summary>
        /// The email extensions
        /// </summary>
	public static readonly List<string> EmailExtensions = new List<string>
	{
	    ".eml", ".msg"
	};

        /// <summary>
        /// The not monitored
        /// </summary>
        public static readonly List<string> NotMonitored = new List<string>
        {
            ".tmp"
        };
    }
}
