using System.Windows.Forms;

namespace Taldaria.CustControls
{
    /// <summary>
    /// Places controls on a grid of character cells: cellWidth pixels a column, rowHeight pixels
    /// a row, and space pixels between rows and around the grid.
    /// </summary>
    public class TextLayout
    {
        private int _cellWidth;
        private int _rowHeight;
        private int _space;

        public TextLayout(int cellWidth, int rowHeight, int space)
        {
            _cellWidth = cellWidth;
            _rowHeight = rowHeight;
            _space = space;
        }

        /// <summary>
        /// Puts ctrl at row and col, width cells wide and height rows high (0 or less means one
        /// row); inset pixels are taken off the top and bottom of the cell.
        /// </summary>
        public void LayoutCtrl(Control ctrl, int row, int col, int width, int height = 0, int inset = 0)
        {
            int rows = height <= 0 ? 1 : height;
            ctrl.Left = _space + col * _cellWidth;
            ctrl.Top = _space + row * (_rowHeight + _space) + inset;
            ctrl.Width = width * _cellWidth;
            ctrl.Height = rows * (_rowHeight + _space) - _space - 2 * inset;
        }

        public int calcHeight(int rows)
        {
            return _space + rows * (_rowHeight + _space);
        }
    }
}
