// Stand-in for the third-party grid C1.Win.C1TrueDBGrid, built on DataGridView with only the
// members the program calls. Not the vendor's code: written from the program's call sites.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1TrueDBGrid
{
    public delegate void FetchRowStyleEventHandler(object sender, FetchRowStyleEventArgs e);

    /// <summary>
    /// A Control hosting a DataGridView docked Fill. The binding goes through the BindingContext
    /// inherited from the form, so form.BindingContext[DataSource, DataMember] is the
    /// CurrencyManager behind Row, CellValue and Splits[0].Rows.Count.
    /// </summary>
    public class C1TrueDBGrid : Control
    {
        readonly InnerGrid grid;
        object dataSource;
        string dataMember = "";
        CurrencyManager cm;
        BindingContext ownContext; // only while the grid has no parent to inherit one from
        readonly List<ColumnInfo> infos = new List<ColumnInfo>();
        readonly Dictionary<int, Color> rowColors = new Dictionary<int, Color>();
        bool syncing;
        bool allowUpdate = true;

        public C1TrueDBGrid()
        {
            grid = new InnerGrid(this);
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.DataBindingComplete += delegate { ApplyColumns(); CmPositionChanged(null, EventArgs.Empty); };
            grid.HandleCreated += delegate { CmPositionChanged(null, EventArgs.Empty); };
            grid.CurrentCellChanged += GridCurrentCellChanged;
            grid.CellFormatting += GridCellFormatting;
            Controls.Add(grid);
            Columns = new C1DataColumnCollection(this);
            Splits = new SplitCollection(this);
        }

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; Rebind(); }
        }

        public string DataMember
        {
            get { return dataMember; }
            set { dataMember = value ?? ""; Rebind(); }
        }

        /// <summary>Index of the current row in the bound list (the CurrencyManager's Position); 0 when unbound or empty.</summary>
        public int Row
        {
            get { return cm == null || cm.Position < 0 ? 0 : cm.Position; }
            set
            {
                if (cm == null || cm.Count == 0) return;
                cm.Position = Math.Max(0, Math.Min(value, cm.Count - 1));
            }
        }

        public C1DataColumnCollection Columns { get; private set; }
        public SplitCollection Splits { get; private set; }

        public bool FetchRowStyles { get; set; }
        public event FetchRowStyleEventHandler FetchRowStyle;

        public bool RecordSelectors
        {
            get { return grid.RowHeadersVisible; }
            set { grid.RowHeadersVisible = value; }
        }

        /// <summary>
        /// Kept but never read, so no empty rows are drawn below the data. In the vendor grid, true
        /// fills the unused area with empty rows.
        /// </summary>
        public bool EmptyRows { get; set; }

        MarqueeEnum marquee = MarqueeEnum.HighlightRow;
        public MarqueeEnum MarqueeStyle
        {
            get { return marquee; }
            set
            {
                marquee = value;
                grid.SelectionMode = (value == MarqueeEnum.HighlightCell || value == MarqueeEnum.SolidCellBorder
                    || value == MarqueeEnum.DottedCellBorder)
                    ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
            }
        }

        public bool AllowAddNew
        {
            get { return grid.AllowUserToAddRows; }
            set { grid.AllowUserToAddRows = value; }
        }

        public bool AllowDelete
        {
            get { return grid.AllowUserToDeleteRows; }
            set { grid.AllowUserToDeleteRows = value; }
        }

        public bool AllowUpdate
        {
            get { return allowUpdate; }
            set { allowUpdate = value; grid.ReadOnly = !value; }
        }

        /// <summary>
        /// Kept but never read here; in the vendor grid it governs selecting whole rows through the
        /// record selectors.
        /// </summary>
        public bool AllowRowSelect { get; set; }

        RowSizingEnum rowSizing = RowSizingEnum.AllRows;
        public RowSizingEnum AllowRowSizing
        {
            get { return rowSizing; }
            set { rowSizing = value; grid.AllowUserToResizeRows = value != RowSizingEnum.None; }
        }

        /// <summary>
        /// Kept but never read here; in the vendor grid it allows selecting columns by clicking
        /// their headers.
        /// </summary>
        public bool AllowColSelect { get; set; }

        public bool AllowColMove
        {
            get { return grid.AllowUserToOrderColumns; }
            set { grid.AllowUserToOrderColumns = value; }
        }

        // ---- plumbing ----

        internal CurrencyManager Manager
        {
            get
            {
                // Put on a form since binding: switch to the form's CurrencyManager.
                if (ownContext != null && cm != null && BindingContext != null) Rebind();
                return cm;
            }
        }
        internal List<ColumnInfo> Infos { get { return infos; } }

        void Rebind()
        {
            if (cm != null)
            {
                cm.PositionChanged -= CmPositionChanged;
                cm.MetaDataChanged -= CmMetaDataChanged;
            }
            if (mirroredView != null) mirroredView.ListChanged -= DefaultViewChanged;
            cm = null;
            mirroredView = null;
            ownContext = null;
            if (dataSource != null)
            {
                BindingContext ctx = BindingContext;
                if (ctx == null) ctx = ownContext = new BindingContext();
                try { cm = ctx[dataSource, dataMember] as CurrencyManager; }
                catch (ArgumentException) { cm = null; } // DataMember not (yet) valid for this source
                if (cm != null)
                {
                    cm.PositionChanged += CmPositionChanged;
                    cm.MetaDataChanged += CmMetaDataChanged;
                    MirrorDefaultView();
                }
            }
            BuildInfos();

            grid.DataSource = null;
            // The inner grid shows exactly the list of our CurrencyManager.
            grid.DataMember = "";
            grid.DataSource = cm != null ? cm.List : null;
            ApplyColumns();
            CmPositionChanged(null, EventArgs.Empty);
        }

        DataView mirroredView;

        // Bound to a DataSet plus a table name, the CurrencyManager's list is a DataView of its own,
        // not the table's DefaultView. The program filters through Tables[name].DefaultView, so the
        // DefaultView's RowFilter, Sort and RowStateFilter are copied to the grid's view.
        void MirrorDefaultView()
        {
            var ds = dataSource as DataSet;
            var view = cm.List as DataView;
            if (ds == null || view == null || !ds.Tables.Contains(dataMember)) return;
            DataView dv = ds.Tables[dataMember].DefaultView;
            if (ReferenceEquals(dv, view)) return;
            mirroredView = dv;
            dv.ListChanged += DefaultViewChanged;
            CopyView();
        }

        void DefaultViewChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.Reset) CopyView();
        }

        void CopyView()
        {
            var view = cm == null ? null : cm.List as DataView;
            if (view == null || mirroredView == null) return;
            if (view.RowFilter != mirroredView.RowFilter) view.RowFilter = mirroredView.RowFilter;
            if (view.Sort != mirroredView.Sort) view.Sort = mirroredView.Sort;
            if (view.RowStateFilter != mirroredView.RowStateFilter) view.RowStateFilter = mirroredView.RowStateFilter;
        }

        void BuildInfos()
        {
            var old = new Dictionary<string, ColumnInfo>();
            foreach (ColumnInfo ci in infos) old[ci.Field] = ci;
            infos.Clear();
            if (cm == null) return;
            foreach (PropertyDescriptor pd in cm.GetItemProperties())
            {
                if (typeof(System.Collections.IList).IsAssignableFrom(pd.PropertyType)) continue; // child relations
                ColumnInfo ci;
                if (!old.TryGetValue(pd.Name, out ci)) ci = new ColumnInfo(this, pd.Name, pd.DisplayName);
                ci.Descriptor = pd;
                ci.Index = infos.Count;
                infos.Add(ci);
            }
        }

        void CmMetaDataChanged(object sender, EventArgs e)
        {
            BuildInfos();
            ApplyColumns();
        }

        protected override void OnBindingContextChanged(EventArgs e)
        {
            base.OnBindingContextChanged(e);
            FollowContext();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            FollowContext();
        }

        // Moved onto (another) form: bind through that form's BindingContext from now on.
        void FollowContext()
        {
            if (dataSource == null) return;
            BindingContext ctx = BindingContext;
            bool stale;
            if (ctx == null) stale = ownContext == null;
            else if (ownContext != null || cm == null) stale = true;
            else
            {
                try { stale = !ReferenceEquals(ctx[dataSource, dataMember], cm); }
                catch (ArgumentException) { stale = true; }
            }
            if (stale) Rebind();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            grid.BackgroundColor = BackColor;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            grid.Focus();
        }

        internal DataGridViewColumn GridColumn(ColumnInfo ci)
        {
            foreach (DataGridViewColumn c in grid.Columns)
                if (c.DataPropertyName == ci.Field) return c;
            return null;
        }

        void ApplyColumns()
        {
            foreach (ColumnInfo ci in infos) ApplyColumn(ci);
        }

        internal void ApplyColumn(ColumnInfo ci)
        {
            DataGridViewColumn c = GridColumn(ci);
            if (c == null) return;
            c.SortMode = DataGridViewColumnSortMode.NotSortable; // keep list order == table order
            c.HeaderText = ci.Caption;
            if (ci.Width >= 0) c.Width = ci.Width;
            c.Visible = ci.Visible;
            c.HeaderCell.Style.Alignment = ToAlignment(ci.HeadingStyle.HorizontalAlignment);
            if (!ci.HeadingStyle.ForeColor.IsEmpty) c.HeaderCell.Style.ForeColor = ci.HeadingStyle.ForeColor;
            c.DefaultCellStyle.Alignment = ToAlignment(ci.Style.HorizontalAlignment);
            c.DefaultCellStyle.Format = ci.NumberFormat;
            if (!ci.Style.ForeColor.IsEmpty) c.DefaultCellStyle.ForeColor = ci.Style.ForeColor;
        }

        static DataGridViewContentAlignment ToAlignment(AlignHorzEnum a)
        {
            switch (a)
            {
                case AlignHorzEnum.Center: return DataGridViewContentAlignment.MiddleCenter;
                case AlignHorzEnum.Far: return DataGridViewContentAlignment.MiddleRight;
                case AlignHorzEnum.Near: return DataGridViewContentAlignment.MiddleLeft;
                default: return DataGridViewContentAlignment.NotSet;
            }
        }

        // CurrencyManager -> grid's current cell
        void CmPositionChanged(object sender, EventArgs e)
        {
            if (syncing || cm == null || !grid.IsHandleCreated) return;
            int pos = cm.Position;
            if (pos < 0 || pos >= grid.Rows.Count) return;
            DataGridViewRow r = grid.Rows[pos];
            if (grid.CurrentCell != null && grid.CurrentCell.RowIndex == pos) return;
            DataGridViewCell target = null;
            foreach (DataGridViewCell cell in r.Cells)
                if (cell.Visible) { target = cell; break; }
            if (target == null) return;
            syncing = true;
            try { grid.CurrentCell = target; }
            catch (InvalidOperationException) { }
            catch (ArgumentException) { } // the inner grid's rows are not yet in step with the list
            finally { syncing = false; }
        }

        // grid's current cell -> CurrencyManager
        void GridCurrentCellChanged(object sender, EventArgs e)
        {
            if (syncing || cm == null || grid.CurrentCell == null) return;
            int r = grid.CurrentCell.RowIndex;
            if (r < 0 || r >= cm.Count || r == cm.Position) return;
            syncing = true;
            try { cm.Position = r; }
            finally { syncing = false; }
        }

        void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (!FetchRowStyles || FetchRowStyle == null || e.RowIndex < 0) return;
            Color c;
            if (!rowColors.TryGetValue(e.RowIndex, out c))
            {
                // Only the handler's ForeColor is applied, and it is cached per row index until
                // the next paint. The vendor grid also applies other style settings a handler
                // makes, such as back colour and font.
                var args = new FetchRowStyleEventArgs(e.RowIndex, new Style());
                FetchRowStyle(this, args);
                c = args.CellStyle.ForeColor;
                rowColors[e.RowIndex] = c;
            }
            if (!c.IsEmpty) e.CellStyle.ForeColor = c;
        }

        internal void RaiseKeyDown(KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        /// <summary>The hosted DataGridView: forwards its key presses to the owner's KeyDown first.</summary>
        class InnerGrid : DataGridView
        {
            readonly C1TrueDBGrid owner;

            public InnerGrid(C1TrueDBGrid owner) { this.owner = owner; }

            static bool IsEnterOrEscape(Keys keyData)
            {
                Keys k = keyData & Keys.KeyCode;
                return k == Keys.Enter || k == Keys.Escape;
            }

            // Enter and Escape go to OnKeyDown like other keys, so the owner's handler sees them
            // before the grid's own Enter-moves-down handling.
            protected override bool IsInputKey(Keys keyData)
            {
                return IsEnterOrEscape(keyData) || base.IsInputKey(keyData);
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                owner.RaiseKeyDown(e);
                if (e.Handled) return;
                base.OnKeyDown(e);
            }

            // Reached for Enter/Escape only when they come as dialog keys (e.g. from an editing control).
            protected override bool ProcessDialogKey(Keys keyData)
            {
                if (IsEnterOrEscape(keyData))
                {
                    var e = new KeyEventArgs(keyData);
                    owner.RaiseKeyDown(e);
                    if (e.Handled) return true;
                }
                return base.ProcessDialogKey(keyData);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                owner.rowColors.Clear(); // FetchRowStyle is asked again on every paint
                base.OnPaint(e);
            }
        }
    }
}
