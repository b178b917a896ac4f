/*
 * Dialog that takes a new material description and a category, offering only categories whose
 * MatEvent equals iType, sorted by name. Continue stays disabled until text is entered and a
 * category is picked; it closes with DialogResult true, while Close returns false. iType has to be
 * set before the window loads, because the Loaded handler reads it to fill the combo box.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace LightningNexGen
{
	public partial class wndAddNewMaterialType : System.Windows.Window
	{
		public Polyline pRouteEquation { get; set; }

		public Polyline pRouteHorizontal { get; set; }

		public Polyline pRouteSlope { get; set; }

		public long AID { get; set; }

		public Globals.AlignmentType ATYPE { get; set; }

		public int iDefaultMaterial { get; set; }

		public Globals.SelectAlignmentSenderType SentFromTool { get; set; }

		public int iType { get; set; }

		public wndAddNewMaterialType()
		{
			this.InitializeComponent();
			this.cmdContinue.Click += new System.Windows.RoutedEventHandler(this.cmdContinue_Click);
			this.cmdClose.Click += new System.Windows.RoutedEventHandler(this.cmdClose_Click);
			base.Loaded += new System.Windows.RoutedEventHandler(this.wndAddNewMaterialType_Loaded);
			this.txtNewDescription.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(this.txtNewDescription_EditValueChanged);
			// Both editors share one handler, so Continue is re-evaluated whichever of them
			// changes.
			this.cboMaterialCategory.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(this.txtNewDescription_EditValueChanged);
		}

		public void LoadMatCategories()
		{
			try
			{
				DataTable dataTable = GlobalFunctions.QueryDataTable(string.Format("SELECT * FROM [MatCategory] WHERE [MatEvent] = {0}", this.iType), "");
				// Clearing and deselecting first lets a repeat call refill the combo box without
				// duplicates or a stale selection.
				this.cboMaterialCategory.Items.Clear();
				this.cboMaterialCategory.SelectedIndex = -1;
				// The empty filter keeps every row the query returned, and the sort string orders
				// them by name.
				foreach (DataRow dataRow in dataTable.Select("", "MatCategory Asc"))
				{
					this.cboMaterialCategory.Items.Add(dataRow["MatCategory"]);
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message, "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
		}
		private void cmdContinue_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			base.DialogResult = true;
			base.Close();
		}

		private void cmdClose_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			base.DialogResult = false;
			base.Close();
		}

		private void wndAddNewMaterialType_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			this.LoadMatCategories();
		}
		private void txtNewDescription_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
		{
			// For example, typing a description without choosing a category leaves SelectedIndex
			// at -1, so Continue stays disabled.
			this.cmdContinue.IsEnabled = this.txtNewDescription.Text.Length > 0 & this.cboMaterialCategory.SelectedIndex > -1;
		}
	}
}
