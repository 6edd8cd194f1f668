// Stand-in for the third-party grid C1.Win.C1TrueDBGrid, built on DataGridView with only the
// members the program calls. Columns, splits, styles and enums.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace C1.Win.C1TrueDBGrid
{
    public enum AlignHorzEnum { General, Near, Center, Far }

    public enum MarqueeEnum
    {
        DottedCellBorder, SolidCellBorder, HighlightCell, HighlightRow,
        HighlightRowRaiseCell, NoMarquee, FloatingEditor
    }

    public enum RowSizingEnum { None, AllRows, IndividualRows }

    /// <summary>Settings of one bound field, shared by its C1DataColumn and C1DisplayColumn.</summary>
    internal class ColumnInfo
    {
        internal readonly C1TrueDBGrid Grid;
        internal readonly string Field;
        internal PropertyDescriptor Descriptor;
        internal int Index;
        internal string Caption;
        internal int Width = -1;
        internal bool Visible = true;
        internal string NumberFormat = "";
        internal readonly Style HeadingStyle;
        internal readonly Style Style;
        internal readonly C1DataColumn DataColumn;
        internal readonly C1DisplayColumn DisplayColumn;

        internal ColumnInfo(C1TrueDBGrid grid, string field, string caption)
        {
            Grid = grid;
            Field = field;
            Caption = caption;
            HeadingStyle = new Style(Apply);
            Style = new Style(Apply);
            DataColumn = new C1DataColumn(this);
            DisplayColumn = new C1DisplayColumn(this);
        }

        internal void Apply() { Grid.ApplyColumn(this); }
    }

    public class Style
    {
        readonly Action changed;
        AlignHorzEnum align = AlignHorzEnum.General;
        Color foreColor = Color.Empty;

        public Style() { }
        internal Style(Action changed) { this.changed = changed; }

        public AlignHorzEnum HorizontalAlignment
        {
            get { return align; }
            set { align = value; if (changed != null) changed(); }
        }

        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; if (changed != null) changed(); }
        }
    }

    public class C1DataColumn
    {
        readonly ColumnInfo info;
        internal C1DataColumn(ColumnInfo info) { this.info = info; }

        public string DataField { get { return info.Field; } }

        /// <summary>Header text.</summary>
        public string Caption
        {
            get { return info.Caption; }
            set { info.Caption = value; info.Apply(); }
        }

        /// <summary>Display format of the cells, as DataGridViewCellStyle.Format.</summary>
        public string NumberFormat
        {
            get { return info.NumberFormat; }
            set { info.NumberFormat = value; info.Apply(); }
        }

        /// <summary>Value of this field in list item <paramref name="row"/>; DBNull for a null value, null for a row outside the list.</summary>
        public object CellValue(int row)
        {
            var cm = info.Grid.Manager;
            if (cm == null || row < 0 || row >= cm.Count) return null;
            object v = info.Descriptor.GetValue(cm.List[row]);
            return v ?? DBNull.Value;
        }

        public string CellText(int row)
        {
            object v = CellValue(row);
            return v == null || v is DBNull ? "" : Convert.ToString(v);
        }
    }

    public class C1DataColumnCollection
    {
        readonly C1TrueDBGrid grid;
        internal C1DataColumnCollection(C1TrueDBGrid grid) { this.grid = grid; }

        public int Count { get { return grid.Infos.Count; } }

        public C1DataColumn this[int index] { get { return grid.Infos[index].DataColumn; } }

        public C1DataColumn this[string name]
        {
            get
            {
                foreach (ColumnInfo ci in grid.Infos)
                    if (string.Equals(ci.Field, name, StringComparison.OrdinalIgnoreCase)) return ci.DataColumn;
                throw new ArgumentException("No column with data field '" + name + "'.");
            }
        }
    }

    public class C1DisplayColumn
    {
        readonly ColumnInfo info;
        internal C1DisplayColumn(ColumnInfo info) { this.info = info; }

        public C1DataColumn DataColumn { get { return info.DataColumn; } }

        public int Width
        {
            get { return info.Width; }
            set { info.Width = value; info.Apply(); }
        }

        public bool Visible
        {
            get { return info.Visible; }
            set { info.Visible = value; info.Apply(); }
        }

        public Style HeadingStyle { get { return info.HeadingStyle; } }
        public Style Style { get { return info.Style; } }
    }

    public class C1DisplayColumnCollection : IEnumerable
    {
        readonly C1TrueDBGrid grid;
        internal C1DisplayColumnCollection(C1TrueDBGrid grid) { this.grid = grid; }

        public int Count { get { return grid.Infos.Count; } }

        public C1DisplayColumn this[int index] { get { return grid.Infos[index].DisplayColumn; } }

        public IEnumerator GetEnumerator()
        {
            foreach (ColumnInfo ci in grid.Infos.ToArray()) yield return ci.DisplayColumn;
        }
    }

    /// <summary>The rows of a split: the bound list.</summary>
    public class ViewRowList
    {
        readonly C1TrueDBGrid grid;
        internal ViewRowList(C1TrueDBGrid grid) { this.grid = grid; }

        public int Count { get { var cm = grid.Manager; return cm == null ? 0 : cm.Count; } }
    }

    public class Split
    {
        internal Split(C1TrueDBGrid grid)
        {
            Rows = new ViewRowList(grid);
            DisplayColumns = new C1DisplayColumnCollection(grid);
        }

        public ViewRowList Rows { get; private set; }
        public C1DisplayColumnCollection DisplayColumns { get; private set; }
    }

    /// <summary>The grid has a single split, Splits[0].</summary>
    public class SplitCollection
    {
        readonly Split split;
        internal SplitCollection(C1TrueDBGrid grid) { split = new Split(grid); }

        /// <summary>
        /// The real C1TrueDBGrid can hold several splits; this stub has exactly one, so Count is
        /// always 1 and any index other than 0 throws.
        /// </summary>
        public int Count { get { return 1; } }

        public Split this[int index]
        {
            get
            {
                if (index != 0) throw new ArgumentOutOfRangeException("index");
                return split;
            }
        }
    }

    public class FetchRowStyleEventArgs : EventArgs
    {
        internal FetchRowStyleEventArgs(int row, Style cellStyle) { Row = row; CellStyle = cellStyle; }

        public int Row { get; private set; }
        public Style CellStyle { get; private set; }
    }
}
