/*
 * Runs an SQL query typed in a text box against SQL Server or Oracle over OLE DB and shows the
 * rows in a filterable list. The constructor stores the connection settings in the static
 * Variables fields, and RunQueryByOleAsync reads them on every run through GetConnectionString.
 * Each run keeps its DataTable in _lastResult, which the filter box and saving reuse without
 * querying again. The query text goes into the history list, and a double-click on an entry reruns
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarbeVio;

namespace SylaVia
{
	public class QueryMasterForm : Form
	{
		const int WM_KEYDOWN = 0x100;
		const int WM_SYSKEYDOWN = 0x104;

		/// <summary>
		/// Stays null until the first query reaches Fill. ClearResults leaves it in place, so
		/// changing the filter afterwards brings the old rows back.
		/// </summary>
		DataTable _lastResult;
		/// <summary>
		/// True while filterTextBox holds text. filterTextBox_TextChanged sets it and
		/// FillListViewByDataTable reads it.
		/// </summary>
		bool _filterFlag;

		private IContainer components;
		private TextBox queryTextBox;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem запросToolStripMenuItem;
		private ToolStripMenuItem выполнитьToolStripMenuItem;
		private ToolStrip toolStrip1;
		private ToolStripButton toolStripButton1;
		private ToolStripMenuItem файлToolStripMenuItem;
		private ToolStripMenuItem сохранитьToolStripMenuItem;
		private TabControl tabControl1;
		private TabPage tabPage1;
		private StatusStrip statusStrip1;
		private Splitter splitter1;
		private ToolStripMenuItem сервисToolStripMenuItem;
		private ToolStripMenuItem настройкиПодключенияToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton toolStripButton2;
		private EdListView lv1;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStrip toolStrip2;
		private ToolStripButton toolStripButton3;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton toolStripButton4;
		private TextBox filterTextBox;
		private ToolTip toolTip1;
		private TabPage tabPage2;
		private ListBox queriesListBox;

		/// <summary>
		/// An ediDbKind of 0 selects SQL Server in GetConnectionString, and any other value selects
		/// Oracle. The values go into static fields, so they are shared beyond this form instance.
		/// </summary>
		public QueryMasterForm(int ediDbKind, string serv, string   database,   SecureString user,
			SecureString pass)
		{
			InitializeComponent();
			_lastResult = null;
			Variables.q_dbKind = ediDbKind;
			Variables.q_serv = serv;
			Variables.q_base = database;
			Variables.q_user = user;
			Variables.q_pass = pass;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Escape on key down closes the form, and the key is still passed on to the base
			// handler.
			if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN)
			{
				if (keyData == Keys.Escape)
				{
					Close();
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		private async Task RunQueryByOleAsync()
		{
			// When there is a selection, only the selected text runs, so one statement can be
			// picked out of several.
			var text = string.IsNullOrEmpty(queryTextBox.SelectedText) ? queryTextBox.Text : queryTextBox.SelectedText;
			text = text?.Trim();
			if (string.IsNullOrEmpty(text)) return;
			// The keywords are matched against whole lowercase tokens split on every character
			// that is not a letter, digit, underscore, quote or bracket, so "DELETE" is refused
			// while a column named deleted, a quoted 'delete' or [update] passes.
			string[] arr = new string(text.ToLower().Select(c => char.IsLetterOrDigit(c) || c == '_' || c == '\'' || c == '"' || c == '[' || c == ']' ? c : ' ').ToArray())
				.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			if (arr.Contains("dbcc") ||
			    arr.Contains("shrinkdatabase") ||
			    arr.Contains("update") ||
			    arr.Contains("insert") ||
			    arr.Contains("drop") ||
			    arr.Contains("alter") ||
			    arr.Contains("grant") ||
			    arr.Contains("revoke") ||
			    arr.Contains("commit") ||
			    arr.Contains("rollback") ||
			    arr.Contains("insert") ||
			    arr.Contains("truncate") ||
			    arr.Contains("delete") ||
			    arr.Contains("merge") ||
			    arr.Contains("create"))
			{
				EdMessageBox.ShowStop("Запрос не должен содержать команды изменения данных.","Стоп");
				return;
			}
			// Disabling the form blocks a second run while this one waits. DoEvents lets the
			// disabled state paint before the connection opens.
			Enabled = false;
			Application.DoEvents();
			try
			{
				if (string.IsNullOrEmpty(Variables.q_serv) ||
					string.IsNullOrEmpty(Variables.q_base) ||
					Variables.q_user == null || Variables.q_pass==null)
				{
					throw new Exception("Проверьте настройки подключения");
				}

				using (var con = new OleDbConnection(GetConnectionString()))
				{
					await con.OpenAsync();
					// Only the open is awaited, and Fill runs synchronously on the UI thread.
					using (var ad = new OleDbDataAdapter(text, con))
					{
						var table = new DataTable("result");
						ad.Fill(table);
						_lastResult = table;
						FillListViewByDataTable(lv1, _lastResult);
						// This is reached only on success, so failed queries stay out of the
						// history. A repeated query is added again each time.
						queriesListBox.Items.Add(text);
					}
				}
			}
			catch (Exception ex)
			{
				EdMessageBox.ShowError(ex.GetRootMessage(),"Ошибка");
			}
			// This runs after both success and error, because the catch does not rethrow.
			Enabled = true;
		}

		string GetConnectionString()
		{
			// A value of 0 builds a SQL Server string with Initial Catalog. The Oracle branch
			// ignores q_base.
			if (Variables.q_dbKind == 0)
			{
				return "Data Source=" + Variables.q_serv + "; Initial Catalog=" +
					   Variables.q_base + "; User Id=" + Variables.q_user.ToPlainText() +
					   "; Password=" + Variables.q_pass.ToPlainText() + "; Provider=SqlOleDb";
			}
			return "Provider=OraOLEDB.Oracle;Data Source=" +
				   Variables.q_serv + ";User Id=" + Variables.q_user.ToPlainText() + ";Password=" +
				   Variables.q_pass.ToPlainText() + ";";
		}


		void FillListViewByDataTable(EdListView lv,  DataTable dt)
		{
			// Clear drops both the columns and the items, so the columns are rebuilt from the
			// table every time.
			lv.BeginUpdate();
			lv.Clear();
			foreach (DataColumn col in dt.Columns)
			{
				lv1.Columns.Add(col.Caption);
			}

			var count = dt.Rows.Count;
			for (var i = 0; i < count; i++)
			{
				var row = dt.Rows[i];
				var item = new ListViewItem(Convert.ToString(row[0]));
				for (var j = 1; j < dt.Columns.Count; j++)
				{
					item.SubItems.Add(Convert.ToString(row[j]));
				}
				// A row is kept if any cell contains the filter text, ignoring case. For example,
				// the filter "ab" keeps a row whose cells are "x" and "cAB".
				if (_filterFlag)
				{
					for (var j = 0; j < item.SubItems.Count; j++)
					{
						if (item.SubItems[j].Text.ContainsIgnoreCase(filterTextBox.Text))
						{
							lv.Items.Add(item);
							break;
						}
					}

				}
				else
				{
					lv.Items.Add(item);
				}

			}
			lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
			lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
			lv.EndUpdate();
			// This counts the rows shown after filtering, not the rows in the table.
			toolStripStatusLabel1.Text = @"Записей: " + lv.Items.Count;
		}

		void ClearResults()
		{
			lv1.Clear();
		}

		void SaveResults()
		{
			// An empty list, including one emptied by the filter or the clear button, skips
			// saving. Otherwise the whole unfiltered _lastResult is written as XML.
			if (lv1.Items.Count == 0) return;
			var sfd = new SaveFileDialog {Filter = @"xml|*.xml"};
			if (sfd.ShowDialog() != DialogResult.OK ||
				string.IsNullOrEmpty(sfd.FileName)) return;
			_lastResult.WriteXml(sfd.FileName);
		}

		private void QueryMasterForm_Load(object sender, EventArgs e)
		{
		}

		private void сохранитьToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveResults();
		}

		private async void выполнитьToolStripMenuItem_Click(object sender, EventArgs e)
		{
			await RunQueryByOleAsync();
		}

		private async void toolStripButton1_Click(object sender, EventArgs e)
		{
			await RunQueryByOleAsync();
		}

		private void настройкиПодключенияToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var dc = new DbConnectionDialog();
			dc.ShowDialog();
		}

		private void toolStripButton2_Click(object sender, EventArgs e)
		{
			var dc = new DbConnectionDialog();
			dc.ShowDialog();
		}

		private void toolStripButton3_Click(object sender, EventArgs e)
		{
			ClearResults();
		}

		private void toolStripButton4_Click(object sender, EventArgs e)
		{
			SaveResults();
		}

		private async void queryTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F5)
			{
				await RunQueryByOleAsync();
			}
		}

		private void filterTextBox_TextChanged(object sender, EventArgs e)
		{
			// Each keystroke rebuilds the list from the stored result without rerunning the query.
			_filterFlag = !string.IsNullOrEmpty(filterTextBox.Text);
			if (_lastResult == null) return;
			FillListViewByDataTable(lv1, _lastResult);
		}

		private async void queriesListBox_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (queriesListBox.SelectedItem != null)
			{
				// Clearing the filter first fires TextChanged, which redraws the previous result
				// unfiltered before the rerun replaces it.
				filterTextBox.Text = string.Empty;
				queryTextBox.Text = queriesListBox.SelectedItem.ToString();
				await RunQueryByOleAsync();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager(typeof(QueryMasterForm));
			queryTextBox = new TextBox();
			menuStrip1 = new MenuStrip();
			файлToolStripMenuItem = new ToolStripMenuItem();
			сохранитьToolStripMenuItem = new ToolStripMenuItem();
			запросToolStripMenuItem = new ToolStripMenuItem();
			выполнитьToolStripMenuItem = new ToolStripMenuItem();
			сервисToolStripMenuItem = new ToolStripMenuItem();
			настройкиПодключенияToolStripMenuItem = new ToolStripMenuItem();
			toolStrip1 = new ToolStrip();
			toolStripButton1 = new ToolStripButton();
			toolStripSeparator2 = new ToolStripSeparator();
			toolStripButton2 = new ToolStripButton();
			tabControl1 = new TabControl();
			tabPage1 = new TabPage();
			filterTextBox = new TextBox();
			toolStrip2 = new ToolStrip();
			toolStripButton3 = new ToolStripButton();
			toolStripSeparator3 = new ToolStripSeparator();
			toolStripButton4 = new ToolStripButton();
			tabPage2 = new TabPage();
			queriesListBox = new ListBox();
			statusStrip1 = new StatusStrip();
			toolStripStatusLabel1 = new ToolStripStatusLabel();
			splitter1 = new Splitter();
			toolTip1 = new ToolTip(components);
			lv1 = new EdListView();
			menuStrip1.SuspendLayout();
			toolStrip1.SuspendLayout();
			tabControl1.SuspendLayout();
			tabPage1.SuspendLayout();
			toolStrip2.SuspendLayout();
			tabPage2.SuspendLayout();
			statusStrip1.SuspendLayout();
			SuspendLayout();
			// 
			// queryTextBox
			// 
			queryTextBox.Dock = DockStyle.Top;
			queryTextBox.Location = new Point(0, 49);
			queryTextBox.Margin = new Padding(4);
			queryTextBox.Multiline = true;
			queryTextBox.Name = "queryTextBox";
			queryTextBox.ScrollBars = ScrollBars.Both;
			queryTextBox.Size = new Size(814, 96);
			queryTextBox.TabIndex = 2;
			queryTextBox.Text = "select * from system_items";
			queryTextBox.KeyUp += queryTextBox_KeyUp;
			// 
			// menuStrip1
			// 
			menuStrip1.Font = new Font("Verdana", 9F, FontStyle.Bold);
			menuStrip1.Items.AddRange(new ToolStripItem[] {
				файлToolStripMenuItem,
				запросToolStripMenuItem,
				сервисToolStripMenuItem});
			menuStrip1.Location = new Point(0, 0);
			menuStrip1.Name = "menuStrip1";
			menuStrip1.Padding = new Padding(8, 2, 0, 2);
			menuStrip1.Size = new Size(814, 24);
			menuStrip1.TabIndex = 0;
			menuStrip1.Text = "menuStrip1";
			// 
			// файлToolStripMenuItem
			// 
			файлToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				сохранитьToolStripMenuItem});
			файлToolStripMenuItem.Name = "файлToolStripMenuItem";
			файлToolStripMenuItem.Size = new Size(56, 20);
			файлToolStripMenuItem.Text = "Файл";
			// 
			// сохранитьToolStripMenuItem
			// 
			сохранитьToolStripMenuItem.Image = Properties.Resources.saveHS;
			сохранитьToolStripMenuItem.Name = "сохранитьToolStripMenuItem";
			сохранитьToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.S;
			сохранитьToolStripMenuItem.Size = new Size(195, 22);
			сохранитьToolStripMenuItem.Text = "Сохранить";
			сохранитьToolStripMenuItem.Click += сохранитьToolStripMenuItem_Click;
			// 
			// запросToolStripMenuItem
			// 
			запросToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				выполнитьToolStripMenuItem});
			запросToolStripMenuItem.Name = "запросToolStripMenuItem";
			запросToolStripMenuItem.Size = new Size(67, 20);
			запросToolStripMenuItem.Text = "Запрос";
			// 
			// выполнитьToolStripMenuItem
			// 
			выполнитьToolStripMenuItem.Image = Properties.Resources.Start16;
			выполнитьToolStripMenuItem.Name = "выполнитьToolStripMenuItem";
			выполнитьToolStripMenuItem.Size = new Size(184, 22);
			выполнитьToolStripMenuItem.Text = "Выполнить (F5)";
			выполнитьToolStripMenuItem.Click += выполнитьToolStripMenuItem_Click;
			// 
			// сервисToolStripMenuItem
			// 
			сервисToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				настройкиПодключенияToolStripMenuItem});
			сервисToolStripMenuItem.Name = "сервисToolStripMenuItem";
			сервисToolStripMenuItem.Size = new Size(68, 20);
			сервисToolStripMenuItem.Text = "Сервис";
			// 
			// настройкиПодключенияToolStripMenuItem
			// 
			настройкиПодключенияToolStripMenuItem.Image = Properties.Resources.Services_5724;
			настройкиПодключенияToolStripMenuItem.Name = "настройкиПодключенияToolStripMenuItem";
			настройкиПодключенияToolStripMenuItem.Size = new Size(244, 22);
			настройкиПодключенияToolStripMenuItem.Text = "Настройки подключения";
			настройкиПодключенияToolStripMenuItem.Click += настройкиПодключенияToolStripMenuItem_Click;
			// 
			// toolStrip1
			// 
			toolStrip1.Font = new Font("Verdana", 9F, FontStyle.Bold);
			toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip1.Items.AddRange(new ToolStripItem[] {
				toolStripButton1,
				toolStripSeparator2,
				toolStripButton2});
			toolStrip1.Location = new Point(0, 24);
			toolStrip1.Name = "toolStrip1";
			toolStrip1.Padding = new Padding(0, 0, 2, 0);
			toolStrip1.Size = new Size(814, 25);
			toolStrip1.TabIndex = 1;
			toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButton1
			// 
			toolStripButton1.Image = Properties.Resources.Start16;
			toolStripButton1.ImageTransparentColor = Color.Magenta;
			toolStripButton1.Name = "toolStripButton1";
			toolStripButton1.Size = new Size(102, 22);
			toolStripButton1.Text = "Выполнить";
			toolStripButton1.Click += toolStripButton1_Click;
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new Size(6, 25);
			// 
			// toolStripButton2
			// 
			toolStripButton2.Image = Properties.Resources.Services_5724;
			toolStripButton2.ImageTransparentColor = Color.Magenta;
			toolStripButton2.Name = "toolStripButton2";
			toolStripButton2.Size = new Size(197, 22);
			toolStripButton2.Text = "Настройки подключения";
			toolStripButton2.Click += toolStripButton2_Click;
			// 
			// tabControl1
			// 
			tabControl1.Controls.Add(tabPage1);
			tabControl1.Controls.Add(tabPage2);
			tabControl1.Dock = DockStyle.Fill;
			tabControl1.Location = new Point(0, 150);
			tabControl1.Margin = new Padding(4);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new Size(814, 412);
			tabControl1.TabIndex = 4;
			// 
			// tabPage1
			// 
			tabPage1.Controls.Add(lv1);
			tabPage1.Controls.Add(filterTextBox);
			tabPage1.Controls.Add(toolStrip2);
			tabPage1.Location = new Point(4, 23);
			tabPage1.Margin = new Padding(4);
			tabPage1.Name = "tabPage1";
			tabPage1.Padding = new Padding(4);
			tabPage1.Size = new Size(806, 385);
			tabPage1.TabIndex = 0;
			tabPage1.Text = "Результаты";
			tabPage1.UseVisualStyleBackColor = true;
			// 
			// filterTextBox
			// 
			filterTextBox.Dock = DockStyle.Top;
			filterTextBox.Location = new Point(4, 29);
			filterTextBox.Name = "filterTextBox";
			filterTextBox.Size = new Size(798, 22);
			filterTextBox.TabIndex = 4;
			toolTip1.SetToolTip(filterTextBox, "Фильтр");
			filterTextBox.TextChanged += filterTextBox_TextChanged;
			// 
			// toolStrip2
			// 
			toolStrip2.Font = new Font("Verdana", 9F, FontStyle.Bold);
			toolStrip2.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip2.Items.AddRange(new ToolStripItem[] {
				toolStripButton3,
				toolStripSeparator3,
				toolStripButton4});
			toolStrip2.Location = new Point(4, 4);
			toolStrip2.Name = "toolStrip2";
			toolStrip2.Size = new Size(798, 25);
			toolStrip2.TabIndex = 3;
			toolStrip2.Text = "toolStrip2";
			// 
			// toolStripButton3
			// 
			toolStripButton3.Image = Properties.Resources.Clearallrequests_8816;
			toolStripButton3.ImageTransparentColor = Color.Magenta;
			toolStripButton3.Name = "toolStripButton3";
			toolStripButton3.Size = new Size(90, 22);
			toolStripButton3.Text = "Очистить";
			toolStripButton3.Click += toolStripButton3_Click;
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new Size(6, 25);
			// 
			// toolStripButton4
			// 
			toolStripButton4.Image = Properties.Resources.saveHS;
			toolStripButton4.ImageTransparentColor = Color.Magenta;
			toolStripButton4.Name = "toolStripButton4";
			toolStripButton4.Size = new Size(98, 22);
			toolStripButton4.Text = "Сохранить";
			toolStripButton4.Click += toolStripButton4_Click;
			// 
			// tabPage2
			// 
			tabPage2.Controls.Add(queriesListBox);
			tabPage2.Location = new Point(4, 23);
			tabPage2.Name = "tabPage2";
			tabPage2.Padding = new Padding(3);
			tabPage2.Size = new Size(806, 385);
			tabPage2.TabIndex = 1;
			tabPage2.Text = "История запросов";
			tabPage2.UseVisualStyleBackColor = true;
			// 
			// queriesListBox
			// 
			queriesListBox.Dock = DockStyle.Fill;
			queriesListBox.FormattingEnabled = true;
			queriesListBox.HorizontalScrollbar = true;
			queriesListBox.IntegralHeight = false;
			queriesListBox.ItemHeight = 14;
			queriesListBox.Location = new Point(3, 3);
			queriesListBox.Name = "queriesListBox";
			queriesListBox.ScrollAlwaysVisible = true;
			queriesListBox.Size = new Size(800, 380);
			queriesListBox.TabIndex = 0;
			toolTip1.SetToolTip(queriesListBox, "Двойной клик для выполнения");
			queriesListBox.MouseDoubleClick += queriesListBox_MouseDoubleClick;
			// 
			// statusStrip1
			// 
			statusStrip1.Font = new Font("Verdana", 9F, FontStyle.Bold);
			statusStrip1.Items.AddRange(new ToolStripItem[] {
				toolStripStatusLabel1});
			statusStrip1.Location = new Point(0, 562);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.Padding = new Padding(2, 0, 19, 0);
			statusStrip1.Size = new Size(814, 22);
			statusStrip1.TabIndex = 5;
			statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			toolStripStatusLabel1.Size = new Size(81, 17);
			toolStripStatusLabel1.Text = "Записей: 0";
			// 
			// splitter1
			// 
			splitter1.Dock = DockStyle.Top;
			splitter1.Location = new Point(0, 145);
			splitter1.Margin = new Padding(4);
			splitter1.Name = "splitter1";
			splitter1.Size = new Size(814, 5);
			splitter1.TabIndex = 3;
			splitter1.TabStop = false;
			// 
			// toolTip1
			// 
			toolTip1.AutoPopDelay = 5000;
			toolTip1.InitialDelay = 500;
			toolTip1.IsBalloon = true;
			toolTip1.ReshowDelay = 100;
			toolTip1.ToolTipIcon = ToolTipIcon.Info;
			toolTip1.ToolTipTitle = "Подсказка";
			// 
			// lv1
			// 
			lv1.Dock = DockStyle.Fill;
			lv1.FullRowSelect = true;
			lv1.GridLines = true;
			lv1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			lv1.HideSelection = false;
			lv1.Location = new Point(4, 51);
			lv1.MultiSelect = false;
			lv1.Name = "lv1";
			lv1.Size = new Size(798, 330);
			lv1.TabIndex = 2;
			lv1.UseCompatibleStateImageBehavior = false;
			lv1.View = View.Details;
			// 
			// QueryMasterForm
			// 
			AutoScaleDimensions = new SizeF(8F, 14F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(814, 584);
			Controls.Add(tabControl1);
			Controls.Add(splitter1);
			Controls.Add(statusStrip1);
			Controls.Add(queryTextBox);
			Controls.Add(toolStrip1);
			Controls.Add(menuStrip1);
			Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, 204);
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			MainMenuStrip = menuStrip1;
			Margin = new Padding(4);
			MinimizeBox = false;
			Name = "QueryMasterForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "SQL запросы";
			Load += QueryMasterForm_Load;
			menuStrip1.ResumeLayout(false);
			menuStrip1.PerformLayout();
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			tabControl1.ResumeLayout(false);
			tabPage1.ResumeLayout(false);
			tabPage1.PerformLayout();
			toolStrip2.ResumeLayout(false);
			toolStrip2.PerformLayout();
			tabPage2.ResumeLayout(false);
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
