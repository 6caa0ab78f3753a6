// Stand-in for the Xceed.Words.NET (DocX) library, which no registry here serves: fills
// a Word template (table cells, text placeholders, inline pictures) using DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    /// <summary>A Word document loaded into memory for editing.</summary>
    public class DocX : IDisposable
    {
        private readonly MemoryStream stream;
        private readonly WordprocessingDocument package;
        private uint nextDrawingId;

        private DocX(MemoryStream stream)
        {
            this.stream = stream;
            package = WordprocessingDocument.Open(stream, true);
            W.Body body = package.MainDocumentPart.Document.Body;
            Tables = body.Descendants<W.Table>().Select(t => new Table(t)).ToList();
            nextDrawingId = package.MainDocumentPart.Document.Descendants<DW.DocProperties>()
                .Select(p => p.Id != null ? p.Id.Value : 0U)
                .DefaultIfEmpty(0U)
                .Max() + 1;
        }

        /// <summary>The tables of the document, in document order.</summary>
        public List<Table> Tables { get; }

        /// <summary>Loads a document from a copy of the stream's contents.</summary>
        public static DocX Load(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return new DocX(copy);
        }

        /// <summary>Adds an image part with the stream's data to the document.</summary>
        public Image AddImage(Stream imageStream, string contentType)
        {
            MainDocumentPart main = package.MainDocumentPart;
            ImagePart part = main.AddImagePart(contentType);
            part.FeedData(imageStream);
            return new Image(this, main.GetIdOfPart(part));
        }

        /// <summary>Writes the document as it is now to a file.</summary>
        public void SaveAs(string path)
        {
            using (package.Clone(path))
            {
            }
        }

        /// <summary>Releases the in-memory document.</summary>
        public void Dispose()
        {
            package.Dispose();
            stream.Dispose();
        }

        internal uint NextDrawingId()
        {
            return nextDrawingId++;
        }
    }

    /// <summary>A table of the document.</summary>
    public class Table
    {
        private readonly W.Table table;

        internal Table(W.Table table)
        {
            this.table = table;
            Rows = table.Elements<W.TableRow>().Select(r => new Row(r)).ToList();
        }

        /// <summary>The table's caption (alternative text title), or null.</summary>
        public string TableCaption
        {
            get
            {
                W.TableCaption caption = table.GetFirstChild<W.TableProperties>()?.GetFirstChild<W.TableCaption>();
                return caption?.Val?.Value;
            }
        }

        /// <summary>The number of rows.</summary>
        public int RowCount
        {
            get { return Rows.Count; }
        }

        /// <summary>The rows, top to bottom.</summary>
        public List<Row> Rows { get; }
    }

    /// <summary>A table row.</summary>
    public class Row
    {
        internal Row(W.TableRow row)
        {
            Cells = row.Elements<W.TableCell>().Select(c => new Cell(c)).ToList();
        }

        /// <summary>The cells, left to right.</summary>
        public List<Cell> Cells { get; }
    }

    /// <summary>A table cell.</summary>
    public class Cell
    {
        private readonly W.TableCell cell;

        internal Cell(W.TableCell cell)
        {
            this.cell = cell;
            Paragraphs = cell.Elements<W.Paragraph>().Select(p => new Paragraph(p)).ToList();
        }

        /// <summary>The paragraphs of the cell.</summary>
        public List<Paragraph> Paragraphs { get; }

        /// <summary>Replaces every occurrence of a text in the cell, also across runs.</summary>
        public void ReplaceText(string oldValue, string newValue)
        {
            foreach (W.Paragraph paragraph in cell.Descendants<W.Paragraph>())
            {
                ReplaceInParagraph(paragraph, oldValue, newValue ?? string.Empty);
            }
        }

        private static void ReplaceInParagraph(W.Paragraph paragraph, string oldValue, string newValue)
        {
            List<W.Text> texts = paragraph.Descendants<W.Text>().ToList();
            string all = string.Concat(texts.Select(t => t.Text));
            int index = all.IndexOf(oldValue, StringComparison.Ordinal);
            while (index >= 0)
            {
                // The new text goes where the match starts; the rest of the match is cut from later runs.
                int end = index + oldValue.Length;
                int position = 0;
                bool first = true;
                foreach (W.Text text in texts)
                {
                    string value = text.Text;
                    int start = position;
                    position += value.Length;
                    if (position <= index || start >= end)
                    {
                        continue;
                    }
                    int from = Math.Max(index, start) - start;
                    int to = Math.Min(end, position) - start;
                    text.Text = value.Substring(0, from) + (first ? newValue : string.Empty) + value.Substring(to);
                    text.Space = SpaceProcessingModeValues.Preserve;
                    first = false;
                }
                all = string.Concat(texts.Select(t => t.Text));
                index = all.IndexOf(oldValue, index + newValue.Length, StringComparison.Ordinal);
            }
        }
    }

    /// <summary>A paragraph.</summary>
    public class Paragraph
    {
        private const long EmusPerPixel = 9525;
        private readonly W.Paragraph paragraph;

        internal Paragraph(W.Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        /// <summary>Adds the picture inline at the end of the paragraph.</summary>
        public Paragraph AppendPicture(Picture picture)
        {
            long cx = picture.Width * EmusPerPixel;
            long cy = picture.Height * EmusPerPixel;
            uint id = picture.Document.NextDrawingId();
            string name = "Picture " + id;

            var graphic = new A.Graphic(
                new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(
                            new PIC.NonVisualDrawingProperties { Id = 0U, Name = name },
                            new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(
                            new A.Blip { Embed = picture.RelationshipId },
                            new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(
                            new A.Transform2D(
                                new A.Offset { X = 0L, Y = 0L },
                                new A.Extents { Cx = cx, Cy = cy }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                {
                    Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture",
                });
            var inline = new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                new DW.DocProperties { Id = id, Name = name },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                graphic)
            {
                DistanceFromTop = 0U,
                DistanceFromBottom = 0U,
                DistanceFromLeft = 0U,
                DistanceFromRight = 0U,
            };
            paragraph.AppendChild(new W.Run(new W.Drawing(inline)));
            return this;
        }
    }

    /// <summary>An image part added to a document.</summary>
    public class Image
    {
        private readonly DocX document;
        private readonly string relationshipId;

        internal Image(DocX document, string relationshipId)
        {
            this.document = document;
            this.relationshipId = relationshipId;
        }

        /// <summary>Makes a picture of the image shown at the given size in pixels.</summary>
        public Picture CreatePicture(int height, int width)
        {
            return new Picture(document, relationshipId, height, width);
        }
    }

    /// <summary>An image at a display size, ready to put into a paragraph.</summary>
    public class Picture
    {
        internal Picture(DocX document, string relationshipId, int height, int width)
        {
            Document = document;
            RelationshipId = relationshipId;
            Height = height;
            Width = width;
        }

        /// <summary>Display height in pixels.</summary>
        public int Height { get; }

        /// <summary>Display width in pixels.</summary>
        public int Width { get; }

        internal DocX Document { get; }

        internal string RelationshipId { get; }
    }
}
