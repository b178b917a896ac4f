/*
 * Loads material categories, material descriptions and materials for one alignment from database
 * tables into three static observable collections, and gives a grid view model a command that
 * deletes selected materials. LoadAllMaterialData runs the loaders in the order categories,
 * descriptions, materials. That order matters because each description is linked to a category by
 * name, and each material to a description by MatKey, using the collection filled just before. The
 * static AID picks the alignment in the SQL queries and is copied onto loaded descriptions and
 * materials. Each loader catches its own exceptions and shows a message, so a failure leaves that
 * collection partly filled while later loaders still run.
 */
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LightningNexGen
{
    public class MaterialFunctions : ViewModelBase
    {
        /// <summary>
        /// Each load assigns a new collection rather than clearing this one, so anything still
        /// holding the previous instance keeps the old items.
        /// </summary>
        public static ObservableCollection<Material> MaterialList
        {
            get; set;
        }

        /// <summary>
        /// Filled by LoadMaterialCategories and read by LoadMaterialDescriptions, which must run
        /// after it to find categories by name.
        /// </summary>
        public static ObservableCollection<MaterialCategory> MaterialCategoryList
        {
            get; set;
        }

        /// <summary>
        /// Filled by LoadMaterialDescriptions and searched by MatKey in LoadMaterials.
        /// </summary>
        public static ObservableCollection<MaterialDescription> MaterialDescriptionList
        {
            get; set;
        }

        /// <summary>
        /// Enables deletion only while at least one material is selected, so an empty or null
        /// Selection disables the command.
        /// </summary>
        public bool CanDeleteSelectedMatRows()
        {
            return Selection != null && Selection.Count > 0;
        }

        bool CanAddMaterials()
        {
            return true;
        }

        void AddNewRow()
        {

        }

        public static void LoadMaterialCategories()
        {
            try
            {
                // Replaced before the query, so if the query throws, the property holds an empty
                // collection rather than the previous data.
                MaterialCategoryList = new ObservableCollection<MaterialCategory>();
                DataTable matCatTbl = GlobalFunctions.QueryDataTable($"SELECT * FROM [MatCategory]", "");
                foreach (DataRow dr in matCatTbl.Rows)
                {
                    MaterialCategory mc = new MaterialCategory(true);
                    // All four required columns must be non-null. If any is DBNull, the default
                    // category built just above is added in place of the row's data, so the list
                    // keeps one entry per table row.
                    if (dr["IncludeInBand"] is not DBNull & dr["IncludeInBOM"] is not DBNull & dr["MatEVENT"] is not DBNull & dr["MatCategory"] is not DBNull)
                    {
                        mc = new MaterialCategory(true)
                        {
                            MatEVENT = System.Convert.ToInt32(dr["MatEVENT"]),
                            MatCategory = dr["MatCategory"].ToString(),
                            IncludeInBand = (bool)dr["IncludeInBand"],
                            IncludeInBOM = (bool)dr["IncludeInBOM"],
                        };
                    }

                    if (mc != null)
                    {
                        mc.IsLoading = false;
                    }
                    MaterialCategoryList.Add(mc);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Loading Linear Material Categories.  " + ex.Message);
            }
        }

        public static void LoadMaterialDescriptions()
        {
            try
            {
                MaterialDescriptionList = new ObservableCollection<MaterialDescription>();
                var matDescTbl = GlobalFunctions.QueryDataTable($"SELECT * FROM [MatDesc]", "");
                // Reads the alignment's default MatKey. If no Alignment row matches AID, Rows[0]
                // throws, the catch below shows the error, and no descriptions are loaded.
                int alignmentdefaultmatkey = (int)GlobalFunctions.QueryDataTable($"SELECT * FROM [Alignment] Where AID = {AID}", "").Rows[0]["MatKey"];


                foreach (DataRow dr in matDescTbl.Rows)
                {
                    MaterialDescription md = new MaterialDescription(true);
                    // Only MatKey, MatDesc and MatCategory are checked here. MatNum, ShowNum and
                    // Secondary are cast without a DBNull check, so a null in ShowNum or Secondary
                    // throws and ends the whole loop at the outer catch.
                    if (dr["MatKey"] is not DBNull && dr["MatDesc"] is not DBNull && dr["MatCategory"] is not DBNull)
                    {
                        md = new MaterialDescription(true);
                        md.MatKey = (int)dr["MatKey"];
                        md.MatDesc = dr["MatDesc"].ToString();
                        md.Label = dr["MatNum"].ToString();
                        md.IsLabel = (bool)dr["ShowNum"];
                        md.Secondary = (bool)dr["Secondary"];
                        if (dr["MatUOM"] is not DBNull)
                        {
                            md.MatUOM = dr["MatUOM"].ToString();
                        }
                        if (dr["BOMOrder"] is not DBNull)
                        {
                            md.BOMOrder = (int)dr["BOMOrder"];
                        }
                        if (dr["DimPlacement"] is not DBNull)
                        {
                            md.DimPlacement = (int)dr["DimPlacement"];
                        }
                        if (dr["SymbolKey"] is not DBNull)
                        {
                            md.SymbolKey = dr["SymbolKey"].ToString();
                        }

                        // Categories are matched by name. If no name matches, the description
                        // keeps whatever category its constructor set.
                        MaterialCategory foundMatCat = MaterialCategoryList.FirstOrDefault(p => p.MatCategory == dr["MatCategory"].ToString());
                        if (foundMatCat != null)
                        {
                            md.MaterialCategory = foundMatCat;
                        }

                        // Every description gets the same collection instance, not a copy. A later
                        // LoadMaterialCategories replaces the static list, but these descriptions
                        // keep pointing at the old one.
                        md.MaterialCategories = MaterialCategoryList;
                        md.AID = (int)AID;

                        // Exactly the descriptions whose MatKey equals the alignment's MatKey are
                        // marked default. For example, if the Alignment row has MatKey 7, only
                        // descriptions with MatKey 7 get IsDefault true.
                        if (md.MatKey == alignmentdefaultmatkey)
                        {
                            md.IsDefault = true;
                        }
                        else
                        {
                            md.IsDefault = false;
                        }

                        // MatEVENT 1 resolves the key against point symbols and 0 against linear
                        // symbols. Any other value keeps the SymbolKey string from the row with no
                        // image or name.
                        if (md.MaterialCategory.MatEVENT == 1)
                        {
                            if (dr["StationTextColor"] is not DBNull)
                            {
                                md.StationColor = (int)dr["StationTextColor"];
                            }
                            if (dr["SymbolKey"] is not DBNull)
                            {
                                string tempsymbolkey = dr["SymbolKey"].ToString();
                                md.SymbolKey = tempsymbolkey;
                                // An empty key and a key not found in the point symbols both fall
                                // back to the first entry of Globals.PointSyms.
                                if (!string.IsNullOrEmpty(tempsymbolkey))
                                {
                                    SymbolStyleItem symbol = GlobalFunctions.GetMyPointSymbolFromPSYMS(tempsymbolkey);
                                    if (symbol != null)
                                    {
                                        md.SymbolKey = symbol.Key;
                                        md.Image = symbol.PreviewImage;
                                        md.Name = symbol.Name;
                                    }
                                    else
                                    {
                                        //Default to first symbol in list
                                        symbol = Globals.PointSyms[0];
                                        if (symbol != null)
                                        {
                                            md.SymbolKey = symbol.Key;
                                            md.Image = symbol.PreviewImage;
                                            md.Name = symbol.Name;
                                        }
                                    }

                                }
                                else
                                {
                                    //Default to first symbol in list
                                    SymbolStyleItem symbol = Globals.PointSyms[0];
                                    if (symbol != null)
                                    {
                                        md.SymbolKey = symbol.Key;
                                        md.Image = symbol.PreviewImage;
                                        md.Name = symbol.Name;
                                    }
                                }
                            }
                            else
                            {
                                //Default to first symbol in list
                                SymbolStyleItem symbol = Globals.PointSyms[0];
                                if (symbol != null)
                                {
                                    md.SymbolKey = symbol.Key;
                                    md.Image = symbol.PreviewImage;
                                    md.Name = symbol.Name;
                                }
                            }
                        }
                        else if (md.MaterialCategory.MatEVENT == 0)
                        {
                            if (dr["SymbolKey"] is not DBNull)
                            {
                                string tempsymbolkey = dr["SymbolKey"].ToString();
                                // md.SymbolKey was already set from this same column above, so
                                // this tests the row's key. An empty key uses the first linear
                                // symbol.
                                if (!string.IsNullOrEmpty(md.SymbolKey))
                                {
                                    // A non-empty key not found among the linear symbols falls
                                    // back to Globals.LinearSyms[0].
                                    SymbolStyleItem symbol = GlobalFunctions.GetMyLinearSymbolFromLSYMS(tempsymbolkey);
                                    if (symbol != null)
                                    {
                                        md.SymbolKey = symbol.Key;
                                        md.Image = symbol.PreviewImage;
                                        md.Name = symbol.Name;
                                    }
                                    else
                                    {
                                        //Default to first symbol in list
                                        symbol = Globals.LinearSyms[0];
                                        if (symbol != null)
                                        {
                                            md.SymbolKey = symbol.Key;
                                            md.Image = symbol.PreviewImage;
                                            md.Name = symbol.Name;
                                        }
                                    }
                                }
                                else
                                {
                                    //Default to first symbol in list
                                    SymbolStyleItem symbol = Globals.LinearSyms[0];
                                    if (symbol != null)
                                    {
                                        md.SymbolKey = symbol.Key;
                                        md.Image = symbol.PreviewImage;
                                        md.Name = symbol.Name;
                                    }
                                }
                            }
                            else
                            {
                                //Default to first symbol in list
                                SymbolStyleItem symbol = Globals.LinearSyms[0];
                                if (symbol != null)
                                {
                                    md.SymbolKey = symbol.Key;
                                    md.Image = symbol.PreviewImage;
                                    md.Name = symbol.Name;
                                }
                            }
                        }

                        // IsLoading is cleared only after every property is assigned, just before
                        // the description is added.
                        md.IsLoading = false;
                        MaterialDescriptionList.Add(md);
                    }
                    else
                    {
                        // A row missing a required field is reported and skipped, and the loop
                        // goes on with the next row, so one message appears per bad row.
                        MessageBox.Show("There is a Material Description that has null data in a required field! Check your database or call your Contoso support team.\nMatKey: " + dr["MatKey"].ToString(), "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Loading Material Descriptions.  " + ex.Message);
            }
        }

        /// <summary>
        /// The command is created on first access and then reused from the backing field below.
        /// </summary>
        public ICommand DeleteSelectedMaterials { get { return deleteSelectedMaterials ?? (deleteSelectedMaterials = new SimpleActionCommand(PerformDeleteSelectedMaterials)); } }
        /// <summary>
        /// Instance collection, starting empty, that holds the materials the delete command acts
        /// on.
        /// </summary>
        public ObservableCollection<Material> Selection { get; private set; } = new();

        void PerformDeleteSelectedMaterials(object commandParameter)
        {
            try
            {
                // The loop walks a copy of Selection, so it is not disturbed if Selection changes
                // while rows leave MaterialList.
                if (Selection != null)
                {
                    ((Selection).ToObservableCollection()).ForEach(m =>
                    {
                        // The SQL delete runs only when the material was actually in MaterialList.
                        // If the same material is selected twice, the second Remove returns false,
                        // so only one DELETE is issued.
                        if ((MaterialList).Remove(m))
                        {
                            // Any exception is swallowed by the empty catch. Materials removed
                            // before the failure stay removed, and the rest are left untouched.
                            GlobalFunctions.ExecuteCommand($"DELETE FROM [Material] WHERE [MID] = {m.MID}", "");
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }
        void PerformAddMaterial(object commandParameter)
        {
            ((Selection).ToObservableCollection()).ForEach(m =>
            {
                if ((MaterialList).Remove(m))
                {
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Material] WHERE [MID] = {m.MID}", "");
                }
            });
        }
        /// <summary>
        /// Backing field for the lazily created DeleteSelectedMaterials command.
        /// </summary>
        private SimpleActionCommand deleteSelectedMaterials;

        public static void LoadMaterials()
        {
            try
            {
                MaterialList = new ObservableCollection<Material>();
                // Only materials belonging to the current AID are queried.
                DataTable dt = GlobalFunctions.QueryDataTable($"SELECT * FROM [Material] WHERE [AID] = {AID}", "");
                foreach (DataRow dr in dt.Rows)
                {
                    Material mat = new Material(true);
                    // Stays -1 when the row's MatKey is null, so the lookup below then links the
                    // material only if some description has MatKey -1.
                    int MatKey = -1;
                    // With the default AID of -1, the material keeps whatever AID its constructor
                    // gave.
                    if (AID > -1)
                    {
                        mat.AID = (int)AID;
                    }
                    if (dr["MID"] is not DBNull)
                    {
                        mat.MID = (int)dr["MID"];
                    }
                    if (dr["MatKey"] is not DBNull)
                    {
                        MatKey = (int)dr["MatKey"];
                    }
                    if (dr["BegSta"] is not DBNull)
                    {
                        mat.BegSta = (double)dr["BegSta"];
                    }
                    if (dr["EndSta"] is not DBNull)
                    {
                        mat.EndSta = (double)dr["EndSta"];
                    }
                    if (dr["BegSlopeSta"] is not DBNull)
                    {
                        mat.BegSlopeSta = (double)dr["BegSlopeSta"];
                    }
                    if (dr["EndSlopeSta"] is not DBNull)
                    {
                        mat.EndSlopeSta = (double)dr["EndSlopeSta"];
                    }
                    if (dr["BegEquationSta"] is not DBNull)
                    {
                        mat.BegEquationSta = (double)dr["BegEquationSta"];
                    }
                    if (dr["EndEquationSta"] is not DBNull)
                    {
                        mat.EndEquationSta = (double)dr["EndEquationSta"];
                    }
                    if (dr["PIPELINEID"] is not DBNull)
                    {
                        mat.PIPELINEID = dr["PIPELINEID"].ToString();
                    }

                    // Needs MaterialDescriptionList already loaded. A MatKey with no matching
                    // description leaves MaterialDescription unset.
                    MaterialDescription foundMatDesc = MaterialDescriptionList.FirstOrDefault(x => x.MatKey == MatKey);
                    if (foundMatDesc != null)
                    {
                        mat.MaterialDescription = foundMatDesc;
                    }

                    mat.IsLoading = false;
                    MaterialList.Add(mat);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Loading Material.  " + ex.Message);
                // Errors go to the progress box as well as a message box, so they also appear in
                // the load log.
                Globals.ProgressBox.WriteLine("Error Loading Material.  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Each loader handles its own exceptions, so this catch only sees failures from the
        /// progress box writes or the loader calls themselves.
        /// </summary>
        public static void LoadAllMaterialData()
        {
            try
            {
                Globals.ProgressBox.WriteLine("Loading Material Categories...", false);
                LoadMaterialCategories();
                Globals.ProgressBox.WriteLine("Loading Material Descriptions...", false);
                LoadMaterialDescriptions();
                Globals.ProgressBox.WriteLine("Loading Materials...", false);
                LoadMaterials();
            }
            catch (Exception)
            {
            }
        }

        public static string PIPELINEID { get; set; } = "";

        /// <summary>
        /// Shared by all loaders and must be set before LoadAllMaterialData. It is cast to int when
        /// copied onto records.
        /// </summary>
        public static long AID { get; set; } = -1;
    }
}
