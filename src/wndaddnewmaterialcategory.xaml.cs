/*
 * Manages the project's material categories. Two DevExpress list boxes share
 * MaterialFunctions.MaterialCategoryList as their source: one is filtered to MatEVENT 0 (line) and
 * the other to MatEVENT 1 (point). Adding a category checks the name against memory and the
 * MatCategory table before creating a MaterialCategory. Removing one asks the user to confirm the
 * dependent descriptions and materials, then deletes the database row and the list entry. After
 * either change all material data is reloaded and the lists are rebound and refiltered. Helpers
 * check and insert Code table rows through ADO, create per-category feature tables, add columns
 * with translated types and test whether a table exists.
 */
using ADODB;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightningNexGen
{
	public partial class wndAddNewMaterialCategory : ThemedWindow
	{
		public long ProjID { get; set; }

		public long AID { get; set; } = -1;


		public wndAddNewMaterialCategory()
		{
			this.InitializeComponent();
			base.Icon = GlobalFunctions.ToImageSource(LightningNexGen.Properties.Resources.Lightning_Icon);
			base.Loaded += new System.Windows.RoutedEventHandler(this.wndAddNewMaterialCategory_Loaded);
			this.cmdAdd.Click += new System.Windows.RoutedEventHandler(this.cmdAdd_Click);
			this.cmdRemoveLineCat.Click += new System.Windows.RoutedEventHandler(this.cmdRemoveLine_Click);
			this.cmdRemovePointCat.Click += new System.Windows.RoutedEventHandler(this.cmdRemovePoint_Click);
			this.cmdCancel.Click += new System.Windows.RoutedEventHandler(this.cmdCancel_Click);
		}
		/// <summary>
		/// Both lists bind to the same collection and differ only in their filter. Any exception is
		/// swallowed, so a failure leaves the lists partly or wholly unbound and shows no message.
		/// </summary>
		private void wndAddNewMaterialCategory_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				CriteriaOperator criteriaOperator = CriteriaOperator.Parse("MatEVENT = 1", Array.Empty<object>());
				CriteriaOperator criteriaOperator2 = CriteriaOperator.Parse("MatEVENT = 0", Array.Empty<object>());
				this.lstbxPointMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				this.lstbxLineMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				this.lstbxLineMaterialCategories.FilterCriteria = criteriaOperator2;
				this.lstbxPointMaterialCategories.FilterCriteria = criteriaOperator;
			}
			catch (Exception)
			{
			}
		}
		private void cmdRemovePoint_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.lstbxPointMaterialCategories.SelectedItem == null)
			{
				return;
			}
			MaterialCategory matCategory = (MaterialCategory)this.lstbxPointMaterialCategories.SelectedItem;
			// Counts by reference identity, so a material counts only when its description's
			// category is this exact object. For example, two descriptions holding six materials
			// between them make the prompt read 2 descriptions and 6 materials.
			int pointMaterialsToBeRemovedCount = MaterialFunctions.MaterialList.Where<Material>((Material x) => (object)x.MaterialDescription.MaterialCategory == (object)matCategory).Count<Material>();
			int pointMaterialDescriptionsToBeRemovedCount = MaterialFunctions.MaterialDescriptionList.Where<MaterialDescription>((MaterialDescription x) => (object)x.MaterialCategory == (object)matCategory).Count<MaterialDescription>();
			if (pointMaterialDescriptionsToBeRemovedCount < 0)
			{
				return;
			}
			// Only an explicit Yes goes on. No, Cancel (the default button) or closing the box all
			// leave the category untouched.
			if (System.Windows.MessageBox.Show($"There are {pointMaterialDescriptionsToBeRemovedCount} material descriptions and {pointMaterialsToBeRemovedCount} materials associated to this material category\n.All of these material description and materials will be deleted if you continue.\n\nAre you sure you want to delete them all?", "Lightning NexGen", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.Cancel) != System.Windows.MessageBoxResult.Yes)
			{
				return;
			}
			try
			{
				Globals.ProgressBox.WriteLine("Removing Material Category " + matCategory.MatCategory + ".", false);
				// Single quotes are doubled so a name such as Pole's Base stays one SQL string
				// literal. The database row is deleted first, and the in-memory entry is removed
				// only if this command does not throw.
				GlobalFunctions.ExecuteCommand("DELETE FROM [MatCategory] WHERE [MatCategory] = '" + matCategory.MatCategory?.Replace("'", "''") + "'", "");
				Globals.ProgressBox.WriteLine("Material Category " + matCategory.MatCategory + " removed.", false);
				// The entry leaves the shared list before LoadAllMaterialData runs. The list boxes
				// are then pointed at MaterialCategoryList again, so each reads whatever that
				// property holds after the reload.
				MaterialFunctions.MaterialCategoryList.Remove(matCategory);
				MaterialFunctions.LoadAllMaterialData();
				this.lstbxPointMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				this.lstbxLineMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				CriteriaOperator criteriaOperator = CriteriaOperator.Parse("MatEVENT = 1", Array.Empty<object>());
				CriteriaOperator criteriaOperator2 = CriteriaOperator.Parse("MatEVENT = 0", Array.Empty<object>());
				// The filters are set again on the rebound lists so the line box keeps MatEVENT 0
				// and the point box MatEVENT 1.
				this.lstbxLineMaterialCategories.FilterCriteria = criteriaOperator2;
				this.lstbxPointMaterialCategories.FilterCriteria = criteriaOperator;
			}
			catch (Exception ex)
			{
				// Failures here go only to the progress box; no message box is shown, unlike the
				// add path.
				Globals.ProgressBox.WriteLine("Error removing material category and subsequent items:  " + ex.Message + ".", false);
			}
		}
		/// <summary>
		/// Follows the same steps as the point removal, but takes the category from the line list
		/// box.
		/// </summary>
		private void cmdRemoveLine_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.lstbxLineMaterialCategories.SelectedItem == null)
			{
				return;
			}
			MaterialCategory matCategory = (MaterialCategory)this.lstbxLineMaterialCategories.SelectedItem;
			int lineMaterialsToBeRemovedCount = MaterialFunctions.MaterialList.Where<Material>((Material x) => (object)x.MaterialDescription.MaterialCategory == (object)matCategory).Count<Material>();
			int lineMaterialDescriptionsToBeRemovedCount = MaterialFunctions.MaterialDescriptionList.Where<MaterialDescription>((MaterialDescription x) => (object)x.MaterialCategory == (object)matCategory).Count<MaterialDescription>();
			if (System.Windows.MessageBox.Show($"There are {lineMaterialDescriptionsToBeRemovedCount} material descriptions and {lineMaterialsToBeRemovedCount} materials associated to this material category\n.All of these material description and materials will be deleted as well.\n\nAre you sure you want to delete them?", "Lightning NexGen", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.Cancel) != System.Windows.MessageBoxResult.Yes)
			{
				return;
			}
			try
			{
				Globals.ProgressBox.WriteLine("Removing Material Category " + matCategory.MatCategory + ".", false);
				GlobalFunctions.ExecuteCommand("DELETE FROM [MatCategory] WHERE [MatCategory] = '" + matCategory.MatCategory?.Replace("'", "''") + "'", "");
				Globals.ProgressBox.WriteLine("Material Category " + matCategory.MatCategory + " removed.", false);
				MaterialFunctions.MaterialCategoryList.Remove(matCategory);
				MaterialFunctions.LoadAllMaterialData();
				this.lstbxPointMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				this.lstbxLineMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				CriteriaOperator criteriaOperator = CriteriaOperator.Parse("MatEVENT = 1", Array.Empty<object>());
				CriteriaOperator criteriaOperator2 = CriteriaOperator.Parse("MatEVENT = 0", Array.Empty<object>());
				this.lstbxLineMaterialCategories.FilterCriteria = criteriaOperator2;
				this.lstbxPointMaterialCategories.FilterCriteria = criteriaOperator;
			}
			catch (Exception ex)
			{
				Globals.ProgressBox.WriteLine("Error removing material category and subsequent items:  " + ex.Message + ".", false);
			}
		}



		private void cmdCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Close();
		}

		private void cmdAdd_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// First duplicate check, against the in-memory list with an exact, case-sensitive
			// string comparison. A name that differs only in case passes this check.
			if (MaterialFunctions.MaterialCategoryList.FirstOrDefault((MaterialCategory x) => x.MatCategory == this.txtNewCategory.Text) != null)
			{
				System.Windows.MessageBox.Show("This Category already exists.  Please choose another name, or delete the current one.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
				return;
			}
			// Second duplicate check, against the MatCategory table with quotes doubled. Whether
			// this match ignores case depends on the database collation.
			DataTable dataTable = GlobalFunctions.QueryDataTable("SELECT * FROM [MatCategory] WHERE [MatCategory] = '" + this.txtNewCategory.Text?.Replace("'", "''") + "'", "");
			string categoryName = this.txtNewCategory.Text;
			if (dataTable.Rows.Count > 0)
			{
				System.Windows.MessageBox.Show("This Category already exists in the table.  Please choose another name, or delete the current one.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
				return;
			}
			// Starts at 0, so if neither radio button is checked the new category gets type 0. The
			// values 0 and 1 are the ones the list filters test on MatEVENT.
			int material_Type = 0;
			if (this.radLine.IsChecked.Value)
			{
				material_Type = 0;
			}
			else if (this.radPoint.IsChecked.Value)
			{
				material_Type = 1;
			}
			try
			{
				// The arguments are the BOM checkbox, the type, the name and the band checkbox.
				// The new object joins the shared list, then LoadAllMaterialData runs and the
				// lists are rebound and refiltered as in the remove handlers.
				MaterialCategory item = new MaterialCategory(this.chkIncludeinBOM.IsChecked.Value, material_Type, categoryName, this.chkIncludeinBand.IsChecked.Value);
				MaterialFunctions.MaterialCategoryList.Add(item);
				MaterialFunctions.LoadAllMaterialData();
				this.lstbxPointMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				this.lstbxLineMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
				CriteriaOperator criteriaOperator = CriteriaOperator.Parse("MatEVENT = 1", Array.Empty<object>());
				CriteriaOperator criteriaOperator2 = CriteriaOperator.Parse("MatEVENT = 0", Array.Empty<object>());
				this.lstbxLineMaterialCategories.FilterCriteria = criteriaOperator2;
				this.lstbxPointMaterialCategories.FilterCriteria = criteriaOperator;
			}
			catch (Exception ex)
			{
				// Errors are reported both to the progress box and in a message box.
				Globals.ProgressBox.WriteLine("Error adding material category:  " + ex.Message + ".", false);
				System.Windows.MessageBox.Show("Error adding Category: " + ex.Message + ".", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
			}
		}
		/// <summary>
		/// Returns true when at least one CODE row matches the code exactly. A keyset cursor is
		/// used because ADO reports RecordCount as -1 for forward-only cursors. Any exception
		/// yields false, and the finally block closes the connection even after the early return.
		/// </summary>
		public bool VerifyCode(ref string code)
		{
			Connection connection = new ConnectionClass();
			Recordset recordset = new RecordsetClass();
			string str = "Select CODE From CODE Where CODE='" + code?.Replace("'", "''") + "'";
			try
			{
				if (connection.State == (int)ObjectStateEnum.adStateClosed)
				{
					connection.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString, "", "", -1);
				}
				recordset.Open(str, connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
				if (recordset.RecordCount > 0)
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (connection.State == (int)ObjectStateEnum.adStateOpen)
				{
					connection.Close();
				}
			}
			return false;
		}
		/// <summary>
		/// Appends one row to the Code table through an updatable keyset recordset. The code is
		/// copied into Code, Description and layer, with SymId fixed at 1, subcode at 0 and both
		/// flags at false. There is no try block, so open or update errors reach the caller.
		/// </summary>
		public void AddCode(ref string code, ref string EType)
		{
			Connection connection = new ConnectionClass();
			Recordset recordset = new RecordsetClass();
			if (connection.State == (int)ObjectStateEnum.adStateClosed)
			{
				connection.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString, "", "", -1);
			}
			recordset.Open("Select * from Code", connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
			if (recordset.State == (int)ObjectStateEnum.adStateOpen)
			{
				recordset.AddNew(Type.Missing, Type.Missing);
				recordset.Fields["SymId"].Value = 1;
				recordset.Fields["Code"].Value = code;
				recordset.Fields["Description"].Value = code;
				recordset.Fields["layer"].Value = code;
				recordset.Fields["subcode"].Value = 0;
				recordset.Fields["InclBlank"].Value = false;
				recordset.Fields["Scan"].Value = false;
				recordset.Fields["EntityType"].Value = EType;
				recordset.Update(Type.Missing, Type.Missing);
			}
			recordset.Close();
		}
		/// <summary>
		/// Creates a table named after the category. FT_LINE tables get begin and end station,
		/// measure, equation-station and slope-station columns, while FT_POINT tables get single
		/// values. FTType is compared case-insensitively. An error whose message contains "already"
		/// still returns true; any other error shows a message and returns false.
		/// </summary>
		public bool BuildFTSubCodeTable(string category, string FTType = "")
		{
			try
			{
				string str = "";
				if (FTType.ToUpper() == "FT_LINE")
				{
					// The SQL Server form adds the configured schema prefix and uses identity and
					// nvarchar. The other branch uses Access/Jet types such as counter, LONG and
					// YESNO.
					if (LightningNexGen.Properties.Settings.Default.DBTypeSQL)
					{
						str = "CREATE TABLE " + LightningNexGen.Properties.Settings.Default.sSchemaName + "[" + category + "] (FTID  int identity(1,1) not null,AID int,MID int,Code nvarchar(50),Beg_Sta float,End_Sta float,Beg_Mea float,End_Mea float,BegEQSta float,EndEQSta float,BegSlopeSta float,EndSlopeSta float,FileName nvarchar(255),[User] nvarchar(255),[Active] bit DEFAULT 1,[LastModifiedDate] DATETIME, Source int,SourceOID int,Primary Key (FTID))";
					}
					else
					{
						str = "CREATE TABLE [" + category + "] (FTID  counter NOT NULL, AID LONG,MID LONG,Code TEXT(50),Beg_Sta DOUBLE,End_Sta DOUBLE,Beg_Mea DOUBLE,End_Mea DOUBLE,BegEQSta DOUBLE,EndEQSta DOUBLE,BegSlopeSta DOUBLE,EndSlopeSta DOUBLE,FileName TEXT(255),[User] TEXT(255),[Active] YESNO DEFAULT 1,[LastModifiedDate] DATETIME, Source LONG,SourceOID LONG,Primary Key (FTID))";
					}
				}
				else if (FTType.ToUpper() == "FT_POINT")
				{
					if (LightningNexGen.Properties.Settings.Default.DBTypeSQL)
					{
						str = "CREATE TABLE " + LightningNexGen.Properties.Settings.Default.sSchemaName + "[" + category + "] (FTID  int identity(1,1) not null,AID int,MID int,Code nvarchar(50),Station float,Measure float,EQSta float,SlopeSta float,FileName nvarchar(255),[User] nvarchar(255),[Active] bit DEFAULT 1,[LastModifiedDate] DATETIME, Source int,SourceOID int,Primary Key (FTID))";
					}
					else
					{
						str = "CREATE TABLE [" + category + "] (FTID  counter NOT NULL, AID LONG,MID LONG,Code TEXT(50),Station DOUBLE,Measure DOUBLE,EQSta DOUBLE,SlopeSta DOUBLE,FileName TEXT(255),[User] TEXT(255),[Active] YESNO DEFAULT 1,[LastModifiedDate] DATETIME, Source LONG,SourceOID LONG,Primary Key (FTID))";
					}
				}
				GlobalFunctions.ExecuteCommand(str, "");
			}
			catch (Exception ex)
			{
				if (!ex.Message.Contains("already"))
				{
					System.Windows.MessageBox.Show("Unable to Create " + category + ".", "Error");
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Maps a field type name to a column type for ALTER TABLE. Without SQL Server, only menu
		/// changes (to Text(255)) and every other name passes through unchanged. With SQL Server,
		/// names are lowercased and mapped: Long or TypeLong become INT, Double becomes FLOAT and
		/// YesNo becomes Bit. Any unlisted name, such as Currency, falls back to VARCHAR(255).
		/// </summary>
		public string TranslateFieldTypeSqlSvr(string typename)
		{
			if (!LightningNexGen.Properties.Settings.Default.DBTypeSQL)
			{
				if (typename.ToLower() == "menu")
				{
					return "Text(255)";
				}
				return typename;
			}
			else
			{
				if (LightningNexGen.Properties.Settings.Default.DBTypeSQL)
				{
					if (typename.ToLower() == "text255" | typename.ToLower() == "menu")
					{
						return "varchar(255)";
					}
					if (typename.ToLower() == "text50")
					{
						return typename.ToLower().Replace("text50", "varchar(50)");
					}
					switch (typename.ToLower())
					{
						case "text50":
							return "VARCHAR(50)";
						case "text255":
							return "VARCHAR(255)";
						case "autonumber":
							return "integer PRIMARY KEY";
						case "number":
							return "FLOAT";
						case "double":
							return "FLOAT";
						case "memo":
							return "VARCHAR(255)";
						case "date":
							return "DATETIME";
						case "typelong":
						case "long":
							return "INT";
						case "yesno":
							return "Bit";
					}
				}
				return "VARCHAR(255)";
			}
		}
		/// <summary>
		/// Adds one column. For example, AddField("Poles", "Height", "Double") on SQL Server runs
		/// ALTER TABLE [Poles] ADD [Height] FLOAT. Errors mentioning "already", "unique" or "Cannot
		/// find" are silenced, so adding a column that already exists stays quiet; any other error
		/// is shown.
		/// </summary>
		public void AddField(string txtTableName, string Txtfieldname, string FieldDatatype)
		{
			Connection connection = new ConnectionClass();
			Recordset recordset = new RecordsetClass();
			try
			{
				if (connection.State == (int)ObjectStateEnum.adStateClosed)
				{
					connection.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString, "", "", -1);
				}
				string text = string.Format("ALTER TABLE [{0}] ADD [{1}] {2}", txtTableName, Txtfieldname, this.TranslateFieldTypeSqlSvr(FieldDatatype));
				GlobalFunctions.ExecuteCommand(text, "");
			}
			catch (Exception ex)
			{
				if (!ex.Message.Contains("already") & !ex.Message.Contains("unique") & !ex.Message.Contains("Cannot find"))
				{
					System.Windows.MessageBox.Show(ex.Message);
				}
			}
			finally
			{
				if (connection.State == (int)ObjectStateEnum.adStateOpen)
				{
					connection.Close();
				}
			}
		}
		/// <summary>
		/// Looks the name up with Contains in whatever QuerySchema returns for an empty argument.
		/// </summary>
		public static bool TableExists(string tblName, string cnnStr = "")
		{
			if (GlobalFunctions.QuerySchema("").Contains(tblName))
			{
				return true;
			}
			return false;
		}
	}
}
