/*
 * Builds .docx files that hold one plain run for each paragraph given, and reads a file back as
 * the text of each of its body paragraphs. The plug-in tests use these two helpers to set up input
 * and check output.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace BrasaRio.Plugins.Tests
{
	/// <summary>
	/// Writes and reads the paragraphs of small .docx files for the Word plug-ins.
	/// </summary>
	static class Docx
	{
		/// <summary>
		/// Returns the path it was given, so a call can be used directly as an argument. Any
		/// existing file at that path is replaced by the new package.
		/// </summary>
		public static string Create(string path, params string[] paragraphs)
		{
			using (var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
			{
				// Preserve keeps leading and trailing spaces in each paragraph's text, so Read
				// returns it unchanged.
				document.AddMainDocumentPart().Document = new Document(new Body(paragraphs.Select(p =>
					new Paragraph(new Run(new Text(p) { Space = SpaceProcessingModeValues.Preserve })))));
			}
			return path;
		}

		public static string[] Read(string path)
		{
			using (var document = WordprocessingDocument.Open(path, false))
			{
				// InnerText joins the text of all runs in a paragraph, so replacements split
				// across runs still read as one string.
				return document.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(p => p.InnerText).ToArray();
			}
		}
	}
}
