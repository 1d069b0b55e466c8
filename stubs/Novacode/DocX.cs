// Stand-in for DocX (namespace Novacode), a .docx library that no registry serves: the members that
// ValidateNotice calls, doing the work on the .docx file through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    public enum Alignment { left, center }

    public enum Highlight { yellow }

    public enum MatchFormattingOptions { SubsetMatch }

    /// <summary>Run formatting: size in points, bold, highlight and font colour.</summary>
    public class Formatting
    {
        public double? Size { get; set; }
        public bool? Bold { get; set; }
        public Highlight? Highlight { get; set; }
        public System.Drawing.Color? FontColor { get; set; }

        internal W.RunProperties ToRunProperties()
        {
            var rp = new W.RunProperties();
            if (Bold.HasValue) rp.Append(new W.Bold { Val = Bold.Value });
            if (FontColor.HasValue) rp.Append(new W.Color { Val = $"{FontColor.Value.R:X2}{FontColor.Value.G:X2}{FontColor.Value.B:X2}" });
            if (Size.HasValue)
            {
                string halfPoints = Math.Round(Size.Value * 2).ToString(CultureInfo.InvariantCulture);
                rp.Append(new W.FontSize { Val = halfPoints }, new W.FontSizeComplexScript { Val = halfPoints });
            }
            if (Highlight == Novacode.Highlight.yellow) rp.Append(new W.Highlight { Val = W.HighlightColorValues.Yellow });
            return rp;
        }
    }

    /// <summary>A Word document opened for editing; Save writes it back to its file.</summary>
    public class DocX : IDisposable
    {
        private readonly WordprocessingDocument _package;

        private DocX(WordprocessingDocument package)
        {
            _package = package;
        }

        /// <summary>
        /// The package is opened for editing in place with the Open XML SDK's default auto-save, so
        /// disposing also writes edits to the file even without Save. DocX instead loads the file
        /// into memory and writes it only on Save.
        /// </summary>
        public static DocX Load(string filename)
        {
            return new DocX(WordprocessingDocument.Open(filename, true));
        }

        private W.Body Body => _package.MainDocumentPart.Document.Body;

        /// <summary>The document's tables in document order (tables nested in a table cell are not counted).</summary>
        public List<Table> Tables =>
            Body.Descendants<W.Table>().Where(t => !t.Ancestors<W.Table>().Any()).Select(t => new Table(t)).ToList();

        public Headers Headers
        {
            get
            {
                var main = _package.MainDocumentPart;
                // Only the default header of the last section's properties is read. DocX's Headers
                // also offers even and first headers, which this stub does not have.
                var reference = Body.Elements<W.SectionProperties>().LastOrDefault()?.Elements<W.HeaderReference>()
                    .FirstOrDefault(r => r.Type == null || r.Type.Value == W.HeaderFooterValues.Default);
                var part = reference == null ? null : main.GetPartById(reference.Id) as HeaderPart;
                return new Headers(part == null ? null : new Header(part.Header));
            }
        }

        public void Save()
        {
            _package.Save();
        }

        public void Dispose()
        {
            _package.Dispose();
        }
    }

    public class Headers
    {
        internal Headers(Header odd)
        {
            this.odd = odd;
        }

        /// <summary>The default header (odd pages), or null when the document has none.</summary>
        public Header odd { get; }
    }

    public class Header
    {
        private readonly W.Header _xml;

        internal Header(W.Header xml)
        {
            _xml = xml;
        }

        public List<Paragraph> Paragraphs => _xml.Elements<W.Paragraph>().Select(p => new Paragraph(p)).ToList();
    }

    public class Table
    {
        internal readonly W.Table Xml;

        internal Table(W.Table xml)
        {
            Xml = xml;
        }

        public List<Row> Rows => Xml.Elements<W.TableRow>().Select(r => new Row(r)).ToList();

        public int RowCount => Xml.Elements<W.TableRow>().Count();

        /// <summary>
        /// Appends an empty row shaped like the last one (same cells and cell properties, one empty
        /// paragraph per cell); a table without rows gets one cell per grid column.
        /// </summary>
        public Row InsertRow()
        {
            var last = Xml.Elements<W.TableRow>().LastOrDefault();
            W.TableRow row;
            if (last == null)
            {
                int columns = Math.Max(1, Xml.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().Count() ?? 0);
                row = new W.TableRow(Enumerable.Range(0, columns).Select(i => new W.TableCell(new W.Paragraph())));
            }
            else
            {
                row = (W.TableRow)last.CloneNode(true);
                row.TableRowProperties?.RemoveAllChildren<W.TableHeader>();
                foreach (var cell in row.Elements<W.TableCell>())
                {
                    var paragraphProperties = cell.Elements<W.Paragraph>().FirstOrDefault()?.ParagraphProperties?.CloneNode(true);
                    foreach (var child in cell.ChildElements.Where(c => !(c is W.TableCellProperties)).ToList()) child.Remove();
                    var paragraph = new W.Paragraph();
                    if (paragraphProperties != null) paragraph.Append(paragraphProperties);
                    cell.Append(paragraph);
                }
            }
            Xml.Append(row);
            return new Row(row);
        }

        public Paragraph InsertParagraphAfterSelf(string text)
        {
            var paragraph = Paragraph.Create(text, null);
            Xml.InsertAfterSelf(paragraph);
            return new Paragraph(paragraph);
        }

        /// <summary>
        /// trackChanges is ignored here. In DocX, true records the new paragraph as a tracked
        /// insertion.
        /// </summary>
        public Paragraph InsertParagraphBeforeSelf(string text, bool trackChanges, Formatting formatting)
        {
            var paragraph = Paragraph.Create(text, formatting);
            Xml.InsertBeforeSelf(paragraph);
            return new Paragraph(paragraph);
        }

        /// <summary>Inserts a copy of <paramref name="table"/> right after this table.</summary>
        public Table InsertTableAfterSelf(Table table)
        {
            var copy = (W.Table)table.Xml.CloneNode(true);
            Xml.InsertAfterSelf(copy);
            return new Table(copy);
        }
    }

    public class Row
    {
        private readonly W.TableRow _xml;

        internal Row(W.TableRow xml)
        {
            _xml = xml;
        }

        public List<Cell> Cells => _xml.Elements<W.TableCell>().Select(c => new Cell(c)).ToList();

        public void Remove()
        {
            _xml.Remove();
        }
    }

    public class Cell
    {
        private readonly W.TableCell _xml;

        internal Cell(W.TableCell xml)
        {
            _xml = xml;
        }

        public List<Paragraph> Paragraphs => _xml.Elements<W.Paragraph>().Select(p => new Paragraph(p)).ToList();

        /// <summary>Preferred width in pixels (1/96 inch = 15 twips).</summary>
        public double Width
        {
            get
            {
                var width = _xml.TableCellProperties?.TableCellWidth;
                return width?.Width == null ? double.NaN : double.Parse(width.Width.Value, CultureInfo.InvariantCulture) / 15;
            }
            set
            {
                var properties = _xml.TableCellProperties ?? _xml.PrependChild(new W.TableCellProperties());
                properties.TableCellWidth = new W.TableCellWidth
                {
                    Width = Math.Round(value * 15).ToString(CultureInfo.InvariantCulture),
                    Type = W.TableWidthUnitValues.Dxa,
                };
            }
        }
    }

    public class Paragraph
    {
        private readonly W.Paragraph _xml;

        internal Paragraph(W.Paragraph xml)
        {
            _xml = xml;
        }

        internal static W.Paragraph Create(string text, Formatting formatting)
        {
            var paragraph = new W.Paragraph();
            new Paragraph(paragraph).InsertText(text, false, formatting);
            return paragraph;
        }

        private W.ParagraphProperties Properties =>
            _xml.ParagraphProperties ?? _xml.PrependChild(new W.ParagraphProperties());

        /// <summary>Appends the text as a run; a '\n' becomes a line break and a '\t' a tab.</summary>
        public Paragraph InsertText(string value, bool trackChanges, Formatting formatting)
        {
            // trackChanges is ignored, so the run is added as plain text. In DocX, true wraps the
            // inserted text in a tracked insertion.
            var run = new W.Run();
            if (formatting != null) run.Append(formatting.ToRunProperties());
            var text = new StringBuilder();
            void Flush()
            {
                if (text.Length > 0) run.Append(new W.Text(text.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                text.Clear();
            }
            foreach (char c in value ?? "")
            {
                if (c == '\n') { Flush(); run.Append(new W.Break()); }
                else if (c == '\t') { Flush(); run.Append(new W.TabChar()); }
                else if (c != '\r') text.Append(c);
            }
            Flush();
            _xml.Append(run);
            return this;
        }

        public Alignment Alignment
        {
            // A right or both justification reads back as left, since this Alignment has only left
            // and center. DocX's Alignment also has right and both.
            get { return Properties.Justification?.Val?.Value == W.JustificationValues.Center ? Alignment.center : Alignment.left; }
            set { Properties.Justification = new W.Justification { Val = value == Alignment.center ? W.JustificationValues.Center : W.JustificationValues.Left }; }
        }

        /// <summary>Space before the paragraph, in points.</summary>
        public Paragraph SpacingBefore(double spacing)
        {
            Spacing().Before = Math.Round(spacing * 20).ToString(CultureInfo.InvariantCulture);
            return this;
        }

        /// <summary>Space after the paragraph, in points.</summary>
        public Paragraph SpacingAfter(double spacing)
        {
            Spacing().After = Math.Round(spacing * 20).ToString(CultureInfo.InvariantCulture);
            return this;
        }

        private W.SpacingBetweenLines Spacing() =>
            Properties.SpacingBetweenLines ?? (Properties.SpacingBetweenLines = new W.SpacingBetweenLines());

        public Paragraph KeepWithNext(bool keepWithNext)
        {
            Properties.KeepNext = keepWithNext ? new W.KeepNext() : null;
            return this;
        }

        /// <summary>
        /// Replaces each match of <paramref name="searchValue"/> in the paragraph's text, also where
        /// Word split it over several runs; the replacement takes the formatting of the run where the
        /// match starts. The formatting arguments select or set nothing (the callers pass null).
        /// </summary>
        public void ReplaceText(string searchValue, string newValue, bool trackChanges, RegexOptions options,
            Formatting newFormatting, Formatting matchFormatting, MatchFormattingOptions fo, bool escapeRegEx)
        {
            // trackChanges is ignored, so replacements overwrite the text outright. In DocX, true
            // keeps the old text as a tracked deletion.
            var texts = _xml.Descendants<W.Text>().ToList();
            var whole = string.Concat(texts.Select(t => t.Text));
            var regex = new Regex(escapeRegEx ? Regex.Escape(searchValue) : searchValue, options);
            // From the last match back, so the offsets of earlier matches stay valid.
            foreach (Match match in regex.Matches(whole).Cast<Match>().Reverse())
            {
                int start = 0;
                bool first = true;
                foreach (var text in texts)
                {
                    int end = start + text.Text.Length;
                    int from = Math.Max(match.Index, start), to = Math.Min(match.Index + match.Length, end);
                    if (from < to)
                    {
                        string s = text.Text;
                        text.Text = s.Substring(0, from - start) + (first ? newValue : "") + s.Substring(to - start);
                        text.Space = SpaceProcessingModeValues.Preserve;
                        first = false;
                    }
                    start = end;
                }
            }
        }
    }
}
