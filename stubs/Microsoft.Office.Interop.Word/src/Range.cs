// Stand-in for Word's Range, Find and the shapes of a story: the text of a story's paragraphs, found and replaced in its runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public class Range
    {
        private readonly Document document;
        private readonly OpenXmlElement story;
        private W.Paragraph foundParagraph;
        private int foundStart, foundLength;

        internal Range(Document document, OpenXmlElement story)
        {
            this.document = document;
            this.story = story;
            Find = new Find(this);
        }

        public Find Find { get; }

        /// <summary>Linked stories are not kept apart: every header and footer is its own story.</summary>
        public Range NextStoryRange => null;

        /// <summary>The found text after a successful Find.Execute, else the story's paragraphs each ended by '\r'.</summary>
        public string Text => foundParagraph != null
            ? TextOf(foundParagraph).Substring(foundStart, foundLength)
            : string.Concat(ParagraphTexts().Select(x => x + "\r"));

        public ShapeRange ShapeRange => new ShapeRange(document, story.Descendants<W.TextBoxContent>().Where(x => OwnBox(x.Parent)).ToList());

        public void Select()
        {
            document.ActiveWindow.Selection.Range = this;
        }

        /// <summary>Puts the copied text in place of the found text.</summary>
        public void Paste()
        {
            if (foundParagraph != null)
            {
                var text = (document.Application.Clipboard ?? string.Empty).TrimEnd('\r');
                ReplaceAt(foundParagraph, foundStart, foundLength, text);
                foundLength = text.Length;
            }
        }

        internal IEnumerable<string> ParagraphTexts()
        {
            return Paragraphs().Select(TextOf);
        }

        /// <summary>Finds the text in the story; with replace set, replaces every occurrence, else keeps the first as this range.</summary>
        internal bool Execute(string find, string replace, bool matchCase)
        {
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var found = false;
            foreach (var paragraph in Paragraphs())
            {
                for (var index = TextOf(paragraph).IndexOf(find, comparison); index >= 0; index = TextOf(paragraph).IndexOf(find, index, comparison))
                {
                    found = true;
                    if (replace == null)
                    {
                        foundParagraph = paragraph;
                        foundStart = index;
                        foundLength = find.Length;
                        return true;
                    }

                    ReplaceAt(paragraph, index, find.Length, replace);
                    index += replace.Length;
                }
            }

            return found;
        }

        private IEnumerable<W.Paragraph> Paragraphs()
        {
            return story.Descendants<W.Paragraph>().Where(OwnBox);
        }

        private IEnumerable<W.Text> Texts(W.Paragraph paragraph)
        {
            return paragraph.Descendants<W.Text>().Where(OwnBox);
        }

        private string TextOf(W.Paragraph paragraph)
        {
            return string.Concat(Texts(paragraph).Select(x => x.Text));
        }

        /// <summary>Text inside a text box belongs to the text box's story, not to the story around it.</summary>
        private bool OwnBox(OpenXmlElement element)
        {
            return element.Ancestors<W.TextBoxContent>().FirstOrDefault() == story as W.TextBoxContent;
        }

        /// <summary>
        /// Cuts the characters out of the text elements they span and writes the replacement into
        /// the first of them; a '\r' in the replacement becomes a line break.
        /// </summary>
        private void ReplaceAt(W.Paragraph paragraph, int start, int length, string replacement)
        {
            var position = 0;
            var written = false;
            foreach (var text in Texts(paragraph).ToList())
            {
                var value = text.Text;
                var textStart = position;
                position += value.Length;
                if (position <= start)
                {
                    continue;
                }
                if (textStart >= start + length)
                {
                    break;
                }

                var cutFrom = Math.Max(start - textStart, 0);
                var cutTo = Math.Min(start + length - textStart, value.Length);
                SetText(text, value.Substring(0, cutFrom) + (written ? string.Empty : replacement) + value.Substring(cutTo));
                written = true;
            }
        }

        private static void SetText(W.Text text, string value)
        {
            var lines = value.Split('\r');
            text.Text = lines[0];
            text.Space = SpaceProcessingModeValues.Preserve;
            OpenXmlElement last = text;
            foreach (var line in lines.Skip(1))
            {
                last = last.InsertAfterSelf(new W.Break());
                last = last.InsertAfterSelf(new W.Text(line) { Space = SpaceProcessingModeValues.Preserve });
            }
        }
    }

    public class Find
    {
        private readonly Range range;

        internal Find(Range range)
        {
            this.range = range;
            Replacement = new Replacement();
        }

        public string Text { get; set; }

        public Replacement Replacement { get; }

        /// <summary>The whole story is always searched, as wdFindContinue from its start does.</summary>
        public WdFindWrap Wrap { get; set; }

        public bool Found { get; private set; }

        public void ClearFormatting()
        {
        }

        /// <summary>
        /// FindText, MatchCase, ReplaceWith and Replace are honoured (Text and Replacement.Text
        /// when not given); the other options are accepted as Word takes them.
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null, object MatchSoundsLike = null,
            object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null, object Replace = null,
            object MatchKashida = null, object MatchDiacritics = null, object MatchAlefHamza = null, object MatchControl = null)
        {
            var replaceAll = Replace is WdReplace replace && replace == WdReplace.wdReplaceAll;
            Found = range.Execute(FindText as string ?? Text, replaceAll ? ReplaceWith as string ?? Replacement.Text ?? string.Empty : null, MatchCase is bool matchCase && matchCase);
            return Found;
        }
    }

    public class Replacement
    {
        public string Text { get; set; }

        public void ClearFormatting()
        {
        }
    }

    public class ShapeRange : IEnumerable
    {
        private readonly List<Shape> shapes;

        internal ShapeRange(Document document, List<W.TextBoxContent> boxes)
        {
            shapes = boxes.Select(x => new Shape(new TextFrame(new Range(document, x), x.Descendants<W.Text>().Any(t => t.Text.Length > 0)))).ToList();
        }

        public int Count => shapes.Count;

        public IEnumerator GetEnumerator()
        {
            return shapes.GetEnumerator();
        }
    }

    public class Shape
    {
        internal Shape(TextFrame textFrame)
        {
            TextFrame = textFrame;
        }

        public TextFrame TextFrame { get; }
    }

    public class TextFrame
    {
        private readonly bool hasText;

        internal TextFrame(Range textRange, bool hasText)
        {
            TextRange = textRange;
            this.hasText = hasText;
        }

        /// <summary>-1 (true) when the frame holds text, else 0, as Word's tri-state gives it.</summary>
        public int HasText => hasText ? -1 : 0;

        public Range TextRange { get; }
    }
}
