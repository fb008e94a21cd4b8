// Stand-in for the outside DGVPrinter library (namespace DGVPrinterHelper), which no registry
// serves: written from Form1.Button3_Click, with only the members it calls. It prints the grid's
// visible columns and rows through a PrintDocument shown in a PrintPreviewDialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace DGVPrinterHelper
{
    /// <summary>
    /// Shows a print preview of a DataGridView's visible columns, in display order, and its visible
    /// rows, leaving out the new-row placeholder. Each page draws an optional centred title, then
    /// "Page n of m" on the right in the header or footer, then a grey header row, then as many
    /// rows as fit the margin height. The row cursor and page counter are shared between PrintPage
    /// calls and reset on BeginPrint, so printing from the preview starts again at page 1. When
    /// PorportionalColumns is set, grid column widths are scaled to fill the page width.
    /// </summary>
    public class DGVPrinter
    {
        public string Title { get; set; }
        public bool PageNumbers { get; set; }
        public bool PageNumberInHeader { get; set; }
        // Spelled as the caller spells it.
        public bool PorportionalColumns { get; set; }
        public StringAlignment HeaderCellAlignment { get; set; }
        public string Footer { get; set; }
        public float FooterSpacing { get; set; }

        public void PrintPreviewDataGridView(DataGridView dgv)
        {
            var columns = dgv.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            var rows = dgv.Rows.Cast<DataGridViewRow>().Where(r => r.Visible && !r.IsNewRow).ToList();
            using (var document = new PrintDocument())
            using (var dialog = new PrintPreviewDialog())
            {
                document.DocumentName = Title;
                int nextRow = 0, page = 0;
                document.BeginPrint += (s, e) => { nextRow = 0; page = 0; };
                document.PrintPage += (s, e) => PrintPage(e, columns, rows, ref nextRow, ++page);
                dialog.Document = document;
                dialog.ShowDialog();
            }
        }

        private void PrintPage(PrintPageEventArgs e, List<DataGridViewColumn> columns, List<DataGridViewRow> rows, ref int nextRow, int page)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = e.MarginBounds;
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            using (var boldFont = new Font(font, FontStyle.Bold))
            using (var titleFont = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold))
            {
                bool pageInHeader = PageNumbers && PageNumberInHeader, pageInFooter = PageNumbers && !PageNumberInHeader;
                float lineHeight = font.GetHeight(g) + 4;
                float titleHeight = string.IsNullOrEmpty(Title) ? 0 : titleFont.GetHeight(g) + 4;
                float headerHeight = titleHeight + (pageInHeader ? lineHeight : 0) + lineHeight;
                float footerHeight = FooterSpacing + (string.IsNullOrEmpty(Footer) && !pageInFooter ? 0 : lineHeight);
                int rowsPerPage = Math.Max(1, (int)((bounds.Height - headerHeight - footerHeight) / lineHeight));
                int pageCount = Math.Max(1, (rows.Count + rowsPerPage - 1) / rowsPerPage);
                string pageText = "Page " + page + " of " + pageCount;

                float[] widths = columns.Select(c => (float)c.Width).ToArray();
                float totalWidth = widths.Sum();
                if (PorportionalColumns && totalWidth > 0)
                {
                    widths = widths.Select(w => w * bounds.Width / totalWidth).ToArray();
                }

                var center = new StringFormat { Alignment = StringAlignment.Center };
                var right = new StringFormat { Alignment = StringAlignment.Far };
                float y = bounds.Top;
                if (titleHeight > 0)
                {
                    g.DrawString(Title, titleFont, Brushes.Black, new RectangleF(bounds.Left, y, bounds.Width, titleHeight), center);
                    y += titleHeight;
                }

                if (pageInHeader)
                {
                    g.DrawString(pageText, font, Brushes.Black, new RectangleF(bounds.Left, y, bounds.Width, lineHeight), right);
                    y += lineHeight;
                }

                var header = new StringFormat { Alignment = HeaderCellAlignment, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.LineLimit };
                DrawLine(g, boldFont, widths, bounds.Left, y, lineHeight, columns.Select(c => c.HeaderText), header, Brushes.LightGray);
                y += lineHeight;

                var cell = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.LineLimit };
                int last = Math.Min(rows.Count, nextRow + rowsPerPage);
                for (; nextRow < last; nextRow++)
                {
                    var row = rows[nextRow];
                    DrawLine(g, font, widths, bounds.Left, y, lineHeight, columns.Select(c => Convert.ToString(row.Cells[c.Index].FormattedValue)), cell, null);
                    y += lineHeight;
                }

                y += FooterSpacing;
                var footerBox = new RectangleF(bounds.Left, y, bounds.Width, lineHeight);
                if (!string.IsNullOrEmpty(Footer))
                {
                    g.DrawString(Footer, font, Brushes.Black, footerBox, center);
                }

                if (pageInFooter)
                {
                    g.DrawString(pageText, font, Brushes.Black, footerBox, right);
                }

                e.HasMorePages = nextRow < rows.Count;
            }
        }

        private static void DrawLine(Graphics g, Font font, float[] widths, float x, float y, float height, IEnumerable<string> texts, StringFormat format, Brush background)
        {
            int i = 0;
            foreach (string text in texts)
            {
                var box = new RectangleF(x, y, widths[i++], height);
                if (background != null)
                {
                    g.FillRectangle(background, box);
                }

                g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
                g.DrawString(text, font, Brushes.Black, box, format);
                x += box.Width;
            }
        }
    }
}
