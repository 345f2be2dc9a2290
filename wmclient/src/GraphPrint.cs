using System;
using System.Drawing;
using System.Drawing.Printing;

namespace wmclient
{
    /// <summary>
    /// Prints plain text on the system printer in a monospace font, as many pages as it takes.
    /// The printer is chosen through PrinterSettings.PrinterName (ClientConfig.getGraphPrt).
    /// </summary>
    public class GraphPrint : PrintDocument
    {
        private Font _font = new Font(FontFamily.GenericMonospace, 10);
        private string[] _lines = { String.Empty };
        private int _next;

        /// <summary>
        /// Loads the text for the next print or preview.
        /// </summary>
        public void setPrtText(string text)
        {
            _lines = text.Replace("\r\n", "\n").TrimEnd('\n', '\f').Split('\n');
        }

        public void PrintText(string text)
        {
            setPrtText(text);
            Print();
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            // A preview and a print each run the pages again from the first line.
            _next = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            float height = _font.GetHeight(e.Graphics);
            float y = e.MarginBounds.Top;
            // At least one line goes on each page, so a tiny page still ends.
            do
            {
                e.Graphics.DrawString(_lines[_next], _font, Brushes.Black, e.MarginBounds.Left, y);
                y += height;
                _next++;
            } while (_next < _lines.Length && y + height <= e.MarginBounds.Bottom);
            e.HasMorePages = _next < _lines.Length;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _font.Dispose();
            base.Dispose(disposing);
        }
    }
}
