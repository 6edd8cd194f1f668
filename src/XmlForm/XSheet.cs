/*
 * Builds a data-entry form at run time from two files. A schema creates the DataSet tables. An XML
 * definition's Table elements give SQL, filter, load flag, column defaults, handlers, sources and
 * formulas, and its View element describes controls, bindings, timers and buttons. The constructor
 * reads both, hooks table events, builds controls recursively, loads marked tables and only then
 * attaches row rules. Handlers, button methods and timer ticks are found by name through
 * reflection on the form's runtime type. Reading, saving and defaults go through DataAccess and
 * XFormYaccClass's placeholder filling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using XmlForm.DataAccessProxy;
using XmlForm.XForm;

namespace XmlForm.XSheet
{
	/// <summary>
	/// 单据窗体：数据集结构取自 xsd 文件，单据定义（各表的 SQL、过滤、默认值、取值列、公式与界面）取自 xml 文件
	/// </summary>
	public class XSheet : XmlForm.XForm.XForm
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public DataSet DataSet { get; private set; }
		public string MainTableName { get; private set; }
		public string SheetName { get; set; }
		public DataAccess DAP { get; private set; }
		public Hashtable TableProperties { get; private set; }

		/// <summary>
		/// The definition's root element, queried again later by defaults, row rules and formulas.
		/// </summary>
		private XmlElement definition;
		/// <summary>
		/// Maps a key combination to its Button element, so the key runs the same Method and Args
		/// as a click.
		/// </summary>
		private readonly Dictionary<Keys, XmlElement> shortcuts = new Dictionary<Keys, XmlElement>();
		/// <summary>
		/// One scratch table per data table, built on first use by Evaluate and reused for every
		/// formula of that table.
		/// </summary>
		private readonly Dictionary<DataTable, DataTable> calculators = new Dictionary<DataTable, DataTable>();
		private readonly Container timers = new Container();
		/// <summary>
		/// Bindings marked Update="true". Their mode is Never, so their text reaches the data only
		/// through UpdateData.
		/// </summary>
		private readonly List<Binding> writeBack = new List<Binding>();
		/// <summary>
		/// True while RowRule is attached. It lets AddAllTableRowEvents skip a second attach and
		/// lets Requery restore the earlier state.
		/// </summary>
		private bool rowEvents;
		private bool closing;
		/// <summary>
		/// Set while RowRule runs, so the column assignments it makes do not start it again.
		/// </summary>
		private bool inRowRule;

		/// <summary>
		/// Leaves the data set, definition and data access unset, so the data and view methods need
		/// the other constructor.
		/// </summary>
		public XSheet()
		{
		}

		public XSheet(XmlForm.XForm.XForm parentSheet, string sheetName, string databaseName, string xsdName, string xmlName)
		{
			SheetName = sheetName;
			DAP = new DataAccess();
			TableProperties = new Hashtable();
			DataSet = new DataSet();
			// Every Table element with a defaulted column or a ColumnChanged handler needs a table
			// of that name here; otherwise hooking its events fails on a null table.
			DataSet.ReadXmlSchema(Path.Combine(Application.StartupPath, xsdName));
			XmlDocument document = new XmlDocument();
			document.Load(Path.Combine(Application.StartupPath, xmlName));
			definition = document.DocumentElement;
			MainTableName = definition.GetAttribute("MainTable");

			foreach (XmlElement table in definition.SelectNodes("Table"))
			{
				TablePropertyStruct tp = new TablePropertyStruct();
				tp.SQL = table.GetAttribute("SQL");
				tp.Filter = table.GetAttribute("Filter");
				tp.Load = table.GetAttribute("Load") == "true";
				TableProperties[table.GetAttribute("Name")] = tp;
				DataTable dataTable = DataSet.Tables[table.GetAttribute("Name")];
				// SetDefaults is hooked only on tables with at least one Column carrying Default.
				if (table.SelectSingleNode("Column[@Default]") != null)
					dataTable.TableNewRow += SetDefaults;
				if (table.HasAttribute("ColumnChanged"))
					dataTable.ColumnChanged += (DataColumnChangeEventHandler)Handler(typeof(DataColumnChangeEventHandler), table.GetAttribute("ColumnChanged"));
			}
			// 建立主表的绑定管理器：新建单据（POS.New）先查它是否存在
			BindingContext[DataSet, MainTableName].GetType();

			// The View element is required: its attributes go to the form itself and its children
			// become controls.
			XmlElement view = (XmlElement)definition.SelectSingleNode("View");
			SuspendLayout();
			SetProperties(this, view);
			BuildControls(this, view);
			ResumeLayout(false);
			// The form sees keys before the focused control does, which DoShortcut needs.
			KeyPreview = true;
			KeyDown += DoShortcut;

			// Tables are read in Hashtable order, not definition order. rowEvents is still false,
			// so Requery attaches no row rules while loading.
			foreach (DictionaryEntry entry in TableProperties)
				if (((TablePropertyStruct)entry.Value).Load)
					Requery((string)entry.Key);
			AddAllTableRowEvents();
			// Opened is called with no arguments when the form is first shown.
			if (view.HasAttribute("Opened"))
				Shown += (s, e) => Invoke(view.GetAttribute("Opened"), "");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				timers.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>关闭处理中再次引发的关闭（如处理程序中调用 Application.Exit）不再重复处理</summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (closing)
				return;
			closing = true;
			try
			{
				base.OnClosing(e);
			}
			finally
			{
				// Cleared in finally, so a later close, for example after this one was cancelled,
				// is handled again.
				closing = false;
			}
		}

		#region 界面
		/// <summary>
		/// Matches by name alone, from the runtime type upward. An unknown name leaves method null
		/// and CreateDelegate throws; a wrong signature also throws.
		/// </summary>
		private Delegate Handler(Type delegateType, string methodName)
		{
			MethodInfo method = null;
			// DeclaredOnly per level finds private methods of base forms, while a derived method
			// of the same name is met first.
			for (Type t = GetType(); method == null && t != null; t = t.BaseType)
				method = t.GetMethod(methodName, Members | BindingFlags.DeclaredOnly);
			return Delegate.CreateDelegate(delegateType, this, method);
		}

		/// <summary>定义元素的属性：Property 赋给窗体的同名属性，事件挂窗体的同名方法，其余按类型转换赋给控件</summary>
		private void SetProperties(Control control, XmlElement element)
		{
			foreach (XmlAttribute attribute in element.Attributes)
			{
				string name = attribute.Name, value = attribute.Value;
				// Only public events are found; any other attribute name is treated as a property.
				EventInfo eventInfo = control.GetType().GetEvent(name);
				if (name == "Property")
				{
					// Stores the control in the form's public property of that name, giving code
					// access to controls built from the definition.
					GetType().GetProperty(value).SetValue(this, control, null);
					continue;
				}
				// Format and Update are read with Bind, and Opened by the constructor, so they are
				// not treated as properties.
				if (name == "Opened" || name == "Format" || name == "Update")
					continue;
				// No continue: after DataSource is set, the attribute falls through to the
				// property descriptor below, which sets DataMember, so the source is always set
				// before the member.
				if (name == "DataMember")
					control.GetType().GetProperty("DataSource").SetValue(control, DataSet, null);
				else if (name == "Bind")
				{
					// Any Update value other than OnPropertyChanged gives Never, so a bound
					// control never writes back by itself.
					DataSourceUpdateMode mode = element.GetAttribute("Update") == "OnPropertyChanged" ? DataSourceUpdateMode.OnPropertyChanged : DataSourceUpdateMode.Never;
					// Formatting is on, a null value shows as empty text, and Format supplies the
					// format string, such as N2.
					Binding binding = control.DataBindings.Add("Text", DataSet, value, true, mode, "", element.GetAttribute("Format"));
					if (element.GetAttribute("Update") == "true")
						writeBack.Add(binding);
					// 表里没有行时绑定的控件不显示内容
					CurrencyManager rows = (CurrencyManager)BindingContext[DataSet, value.Substring(0, value.IndexOf('.'))];
					// Bind values have the form Table.Column. The manager above is taken for the
					// text before the first dot, Head for Head.BillNo; a value without a dot makes
					// Substring throw.
					rows.ListChanged += delegate { if (rows.Count == 0) control.Text = ""; };
					continue;
				}
				else if (eventInfo != null)
				{
					// The event's handler is a form method named by the value, with the delegate
					// type taken from the event.
					eventInfo.AddEventHandler(control, Handler(eventInfo.EventHandlerType, value));
					continue;
				}
				PropertyDescriptor property = TypeDescriptor.GetProperties(control)[name];
				if (property == null)
					throw new ArgumentException("单据定义错误：" + element.Name + " 没有属性 " + name);
				// The rest goes through the property's type converter from invariant text, so
				// Dock="Fill" or Size="200, 30" work; an unknown name throws above.
				property.SetValue(control, property.Converter.ConvertFromInvariantString(value));
			}
		}

		private void BuildControls(Control parent, XmlElement element)
		{
			foreach (XmlElement node in element.ChildNodes.OfType<XmlElement>())
			{
				XmlElement child = node;
				if (child.Name == "Timer")
				{
					// Created in the timers container, so it is disposed with the form, and
					// started at once; a missing Interval makes int.Parse throw.
					Timer timer = new Timer(timers);
					timer.Interval = int.Parse(child.GetAttribute("Interval"));
					timer.Tick += (EventHandler)Handler(typeof(EventHandler), child.GetAttribute("Tick"));
					timer.Enabled = true;
					continue;
				}
				// Column elements are read by SetGridColumns and are not controls.
				if (child.Name == "Column")
					continue;
				// The element name is a Windows Forms class name, with the grid assembly as
				// fallback. A name found in neither gives null and CreateInstance throws.
				Type type = Type.GetType("System.Windows.Forms." + child.Name + ", System.Windows.Forms")
					?? Type.GetType("C1.Win.C1TrueDBGrid." + child.Name + ", C1.Win.C1TrueDBGrid");
				Control control = (Control)Activator.CreateInstance(type);
				// Added before its properties are set, so bindings and a grid's DataSource resolve
				// through the form's BindingContext and share its currency managers.
				parent.Controls.Add(control);
				if (child.Name == "Button")
				{
					XmlElement button = child;
					control.Click += (s, e) => Invoke(button.GetAttribute("Method"), button.GetAttribute("Args"));
					control.TabStop = false;
					// Key is converted by KeysConverter, for example F5 or Ctrl+S; a later button
					// with the same key replaces the earlier one.
					if (child.HasAttribute("Key"))
						shortcuts[(Keys)new KeysConverter().ConvertFromInvariantString(child.GetAttribute("Key"))] = child;
					// The shallow copy drops Method, Args and Key so SetProperties does not treat
					// them as properties. Having no child elements, it also leaves nothing to
					// build inside the button.
					child = (XmlElement)child.CloneNode(false);
					child.RemoveAttribute("Method");
					child.RemoveAttribute("Args");
					child.RemoveAttribute("Key");
				}
				SetProperties(control, child);
				// Docking is laid out from the back of the z-order. Bringing each docked control
				// to the front lets earlier elements claim their edge first, and a later Fill
				// takes the rest.
				if (control.Dock != DockStyle.None)
					control.BringToFront();
				C1.Win.C1TrueDBGrid.C1TrueDBGrid grid = control as C1.Win.C1TrueDBGrid.C1TrueDBGrid;
				if (grid != null)
					SetGridColumns(grid, child);
				BuildControls(control, child);
			}
		}

		/// <summary>表格只显示定义中列出的列</summary>
		private static void SetGridColumns(C1.Win.C1TrueDBGrid.C1TrueDBGrid grid, XmlElement element)
		{
			// Assumes Columns and the first split's DisplayColumns share indexes; columns not
			// listed in the definition are hidden.
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				XmlElement column = (XmlElement)element.SelectSingleNode("Column[@Field='" + grid.Columns[i].DataField + "']");
				grid.Splits[0].DisplayColumns[i].Visible = column != null;
				if (column == null)
					continue;
				grid.Columns[i].Caption = column.GetAttribute("Caption");
				grid.Columns[i].NumberFormat = column.GetAttribute("Format");
				if (column.HasAttribute("Width"))
					grid.Splits[0].DisplayColumns[i].Width = int.Parse(column.GetAttribute("Width"));
			}
		}

		private void DoShortcut(object sender, KeyEventArgs e)
		{
			XmlElement button;
			// KeyData includes modifiers, so the whole combination must match.
			if (!shortcuts.TryGetValue(e.KeyData, out button))
				return;
			e.Handled = true;
			// Keeps the key's character from reaching the focused control.
			e.SuppressKeyPress = true;
			Invoke(button.GetAttribute("Method"), button.GetAttribute("Args"));
		}

		/// <summary>调用窗体的操作方法，参数以逗号分隔</summary>
		private void Invoke(string methodName, string args)
		{
			string[] values = args == "" ? new string[0] : args.Split(',');
			// Searches instance methods of the runtime type, public or not, and calls the first
			// with that name and parameter count; a name with no match does nothing.
			foreach (MethodInfo method in GetType().GetMethods(Members))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name != methodName || parameters.Length != values.Length)
					continue;
				object[] arguments = new object[values.Length];
				for (int i = 0; i < values.Length; i++)
					arguments[i] = Convert.ChangeType(values[i], parameters[i].ParameterType);
				try
				{
					method.Invoke(this, arguments);
				}
				catch (TargetInvocationException error)
				{
					// An exception thrown inside the method is shown as a message and goes no
					// further.
					MessageBox.Show(error.InnerException.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				return;
			}
		}
		#endregion

		#region 数据
		private XmlNodeList ColumnDefinitions(string tableName, string attribute)
		{
			return definition.SelectNodes("Table[@Name='" + tableName + "']/Column[@" + attribute + "]");
		}

		/// <summary>新行的默认值；FirstOfList：默认值是 'a','b' 形式的列表时取第一项</summary>
		private void SetDefaults(object sender, DataTableNewRowEventArgs e)
		{
			foreach (XmlElement column in ColumnDefinitions(e.Row.Table.TableName, "Default"))
			{
				// quote is false, so the default goes in as written. With FirstOfList, a default
				// of 'A','B' yields 'A', then A.
				string value = XFormYaccClass.RegexSql(column.GetAttribute("Default"), this, false);
				if (column.HasAttribute("FirstOfList"))
					value = value.Split(',')[0].Trim('\'');
				// An empty result leaves the column's schema default.
				if (value != "")
					e.Row[column.GetAttribute("Name")] = value;
			}
		}

		/// <summary>按定义中的 SQL 重新读取一个表</summary>
		public void Requery(string tableName)
		{
			TablePropertyStruct tp = (TablePropertyStruct)TableProperties[tableName];
			// The SQL's placeholders are filled from the form before DAP reads it.
			DataTable source = DAP.DataSetLoad(Business.Sys.User.HostName, tableName, XFormYaccClass.RegexSql(tp.SQL, this)).Tables[tableName];
			DataTable table = DataSet.Tables[tableName];
			bool events = rowEvents;
			// RowRule is detached while rows are copied and reattached only if it was attached
			// before.
			RemoveAllTableRowEvents();
			// Rows are copied into the existing table, so bindings keep the same DataTable.
			table.Clear();
			foreach (DataRow sourceRow in source.Rows)
			{
				// NewRow raises TableNewRow, so SetDefaults fills defaults first. Copied columns
				// then overwrite them, schema columns absent from the query keep them, and query
				// columns not in the schema are dropped.
				DataRow row = table.NewRow();
				foreach (DataColumn column in source.Columns)
					if (table.Columns.Contains(column.ColumnName))
						row[column.ColumnName] = sourceRow[column];
				table.Rows.Add(row);
			}
			// Marks the loaded rows unchanged, so SaveData does not treat them as new.
			table.AcceptChanges();
			if (events)
				AddAllTableRowEvents();
		}

		/// <summary>按定义中的过滤条件刷新表格所显示的视图</summary>
		public void RefreshDataView(string tableName)
		{
			// The filter goes on the currency manager's list, the view the bound controls show,
			// with placeholders filled and quotes doubled.
			DataView view = (DataView)((CurrencyManager)BindingContext[DataSet, tableName]).List;
			view.RowFilter = XFormYaccClass.RegexSql(((TablePropertyStruct)TableProperties[tableName]).Filter, this);
		}

		/// <summary>Update="true" 的绑定控件的文本写回数据列，并结束各表的当前编辑</summary>
		public void UpdateData()
		{
			// Only Update="true" bindings are written. EndCurrentEdit then commits pending edits
			// for tables that already have a manager; Contains avoids creating one.
			foreach (Binding binding in writeBack)
				binding.WriteValue();
			foreach (DataTable table in DataSet.Tables)
				if (BindingContext.Contains(DataSet, table.TableName))
					BindingContext[DataSet, table.TableName].EndCurrentEdit();
		}

		/// <summary>把主表与子表的变动在一个事务中写入数据库，失败时一行也不写</summary>
		public void SaveData()
		{
			// Only the main table and the child table of its first relation are saved.
			DataTable main = DataSet.Tables[MainTableName];
			DataTable child = main.ChildRelations[0].ChildTable;
			DAP.BeginTransaction(Business.Sys.User.HostName);
			try
			{
				// Deletes run child first, inserts and updates main first, so parents exist before
				// their children are written and children are removed before their parents.
				foreach (DataTable table in new DataTable[] { child, main })
					foreach (DataRow row in table.Select("", "", DataViewRowState.Deleted))
						SaveRow(table, row, "Delete From " + table.TableName);
				foreach (DataTable table in new DataTable[] { main, child })
					foreach (DataRow row in table.Select("", "", DataViewRowState.Added | DataViewRowState.ModifiedCurrent))
						SaveRow(table, row, row.RowState == DataRowState.Added ? "Insert Into " + table.TableName : "Update " + table.TableName + " Set ");
				DAP.CommitTransaction(Business.Sys.User.HostName);
			}
			catch
			{
				DAP.RollbackTransaction(Business.Sys.User.HostName);
				// After a rollback the data set keeps its changes, so the same save can be tried
				// again.
				throw;
			}
			// Accepted only after commit: all rows become unchanged and deleted ones are removed.
			DataSet.AcceptChanges();
		}

		private void SaveRow(DataTable table, DataRow row, string statement)
		{
			// A query returning no rows gives the database's column list; only columns present in
			// both tables are written.
			DataTable columns = DAP.DataSetLoad(Business.Sys.User.HostName, table.TableName, "Select * From " + table.TableName + " Where 1 = 0").Tables[0];
			// The first primary key column identifies the row; a table without a primary key makes
			// this index throw.
			string key = table.PrimaryKey[0].ColumnName;
			// Name and value alternate, for example @ID, 7, @Qty, 2.
			List<object> parameters = new List<object>();
			List<string> names = new List<string>();
			// Deleted rows have no current values, so no columns are gathered for them.
			if (row.RowState != DataRowState.Deleted)
				foreach (DataColumn column in columns.Columns)
					if (table.Columns.Contains(column.ColumnName))
					{
						names.Add(column.ColumnName);
						parameters.Add("@" + column.ColumnName);
						parameters.Add(row[column.ColumnName]);
					}
			string sql;
			// For a table Line with columns ID and Qty, an insert is Insert Into Line (ID, Qty)
			// Values (@ID, @Qty), and an update is Update Line Set ID = @ID, Qty = @Qty Where ID =
			// @Key__.
			if (row.RowState == DataRowState.Added)
				sql = statement + " (" + string.Join(", ", names) + ") Values (@" + string.Join(", @", names) + ")";
			else
			{
				sql = row.RowState == DataRowState.Deleted ? statement : statement + string.Join(", ", names.ConvertAll(n => n + " = @" + n));
				sql += " Where " + key + " = @Key__";
				parameters.Add("@Key__");
				// The original key finds the stored row even after the key column changed, and it
				// is the only version a deleted row has.
				parameters.Add(row[key, DataRowVersion.Original]);
			}
			DAP.ExecuteSQL(Business.Sys.User.HostName, sql, parameters.ToArray());
		}

		public void AddAllTableRowEvents()
		{
			if (rowEvents)
				return;
			// Only tables with a Source element or a formula column get RowRule.
			foreach (XmlElement table in definition.SelectNodes("Table[Source or Column/@Formula]"))
				DataSet.Tables[table.GetAttribute("Name")].ColumnChanged += RowRule;
			rowEvents = true;
		}

		public void RemoveAllTableRowEvents()
		{
			foreach (XmlElement table in definition.SelectNodes("Table[Source or Column/@Formula]"))
				DataSet.Tables[table.GetAttribute("Name")].ColumnChanged -= RowRule;
			rowEvents = false;
		}

		/// <summary>
		/// 行规则：新子行的第 0 列被赋值时按取值列从来源表的当前行取值；触发列变动时按公式重算
		/// </summary>
		private void RowRule(object sender, DataColumnChangeEventArgs e)
		{
			if (inRowRule)
				return;
			inRowRule = true;
			try
			{
				string tableName = e.Row.Table.TableName;
				XmlElement table = (XmlElement)definition.SelectSingleNode("Table[@Name='" + tableName + "']");
				// Column 0 being set to DBNull fills the row from a source, then recomputes
				// formulas. Any other column recomputes only when listed in Triggers, such as
				// Triggers="Qty,Price". Without Triggers no column qualifies.
				if (e.Column.Ordinal == 0 && e.ProposedValue == DBNull.Value)
					FillFromSource(e.Row, table);
				else if (Array.IndexOf(table.GetAttribute("Triggers").Split(','), e.Column.ColumnName) < 0)
					return;
				// Formulas run in definition order on the current values, so a later formula sees
				// earlier results.
				foreach (XmlElement column in ColumnDefinitions(tableName, "Formula"))
					e.Row[column.GetAttribute("Name")] = Evaluate(e.Row, column.GetAttribute("Formula"));
			}
			finally
			{
				inRowRule = false;
			}
		}

		/// <summary>来源表：第一个条件列（主表当前行）为真的 Source</summary>
		private void FillFromSource(DataRow row, XmlElement table)
		{
			DataRowView main = (DataRowView)BindingContext[DataSet, MainTableName].Current;
			foreach (XmlElement source in table.SelectNodes("Source"))
			{
				string condition = source.GetAttribute("If");
				// A Source without If always applies. Otherwise the main table's current row must
				// hold boolean true in that column. The first Source that qualifies is the only
				// one used.
				if (condition != "" && !(main.Row.Table.Columns.Contains(condition) && main[condition] is bool && (bool)main[condition]))
					continue;
				CurrencyManager cm = (CurrencyManager)BindingContext[DataSet, source.GetAttribute("Table")];
				// An empty source table fills nothing.
				if (cm.Count == 0)
					return;
				DataRow sourceRow = ((DataRowView)cm.Current).Row;
				foreach (XmlElement column in ColumnDefinitions(table.GetAttribute("Name"), "From"))
				{
					// From passes through RegexSql, so a placeholder can pick the source column;
					// names the source lacks are skipped.
					string from = XFormYaccClass.RegexSql(column.GetAttribute("From"), this);
					if (sourceRow.Table.Columns.Contains(from))
						row[column.GetAttribute("Name")] = sourceRow[from];
				}
				return;
			}
		}

		/// <summary>
		/// Computes a formula as a DataColumn expression on a scratch copy of the row and returns a
		/// decimal: Qty * Price with 2 and 3.5 gives 7.0.
		/// </summary>
		private object Evaluate(DataRow row, string formula)
		{
			DataTable calculator;
			if (!calculators.TryGetValue(row.Table, out calculator))
			{
				calculator = new DataTable();
				foreach (DataColumn column in row.Table.Columns)
					calculator.Columns.Add(column.ColumnName, column.DataType);
				calculators[row.Table] = calculator;
			}
			// A bad expression throws here, before there is anything to undo.
			DataColumn result = calculator.Columns.Add("Formula__", typeof(decimal), formula);
			try
			{
				DataRow values = calculator.NewRow();
				foreach (DataColumn column in row.Table.Columns)
					values[column.ColumnName] = row[column];
				calculator.Rows.Add(values);
				object value = values[result];
				calculator.Rows.Clear();
				return value;
			}
			finally
			{
				// Removed even on failure, so the name Formula__ is free for the next formula.
				calculator.Columns.Remove(result);
			}
		}

		/// <summary>刷新主表绑定，并重新赋值当前行各列，使列变动事件（名称标签等）随之更新</summary>
		public void PositionChanged()
		{
			CurrencyManager cm = (CurrencyManager)BindingContext[DataSet, MainTableName];
			// An empty main table leaves nothing to reassign.
			cm.Refresh();
			if (cm.Count == 0)
				return;
			DataRow row = ((DataRowView)cm.Current).Row;
			foreach (DataColumn column in row.Table.Columns)
				row[column] = row[column];
		}

		public object GetTableValue(string tableName, string columnName, string filter)
		{
			DataRow[] rows = DataSet.Tables[tableName].Select(filter);
			// Returns the first row matching the filter expression, or null when none matches; an
			// empty filter matches every row.
			return rows.Length > 0 ? rows[0][columnName] : null;
		}
		#endregion
	}
}
