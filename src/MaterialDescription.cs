/*
 * Models one material description whose editable properties write straight through to its
 * [MatDesc] row. Each write uses MatKey as the row key, and writes happen only while IsLoading is
 * false. The full constructor sets every value with writes turned off. If the description is not
 * being loaded, it then inserts the row and takes the highest MatKey in the table as its own key,
 * so later edits reach that row.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Media;

namespace LightningNexGen
{
  public class MaterialDescription
  {
    // A material description: a row of [MatDesc], with its category and symbol
    public MaterialDescription(bool isLoading)
    {
      IsLoading = isLoading;
    }

    // A new description: written to [MatDesc] unless it is being loaded
    public MaterialDescription(bool isLoading, string label, string matDesc, string matUOM, MaterialCategory materialCategory, int bomOrder,
      int dimPlacement, string name, string symbolKey, ImageSource image, bool secondary, int stationColor, int aid)
    {
      // IsLoading is forced to true while the fields are assigned, so the write-through setters
      // issue no UPDATE while MatKey is still -1. The caller's flag is restored afterwards.
      IsLoading = true;
      Label = label;
      MatDesc = matDesc;
      MatUOM = matUOM;
      MaterialCategory = materialCategory;
      BOMOrder = bomOrder;
      DimPlacement = dimPlacement;
      Name = name;
      SymbolKey = symbolKey;
      Image = image;
      Secondary = secondary;
      StationColor = stationColor;
      AID = aid;
      IsLoading = isLoading;

      if (!IsLoading)
      {
        // Label goes into the MatNum column. IsLabel is never set by this constructor, so ShowNum
        // is written as 0. Name, Image and AID are kept in memory only. Quotes in text values are
        // doubled, and null text is written as an empty string.
        GlobalFunctions.ExecuteCommand("INSERT INTO [MatDesc] ([MatDesc], [MatCategory], [MatNum], [MatUOM], [BOMOrder], [DimPlacement], [Secondary], [ShowNum], [StationTextColor], [SymbolKey]) VALUES ('" +
          (MatDesc ?? "").Replace("'", "''") + "', '" + (MaterialCategory?.MatCategory ?? "").Replace("'", "''") + "', '" + (Label ?? "").Replace("'", "''") + "', '" +
          (MatUOM ?? "").Replace("'", "''") + "', " + BOMOrder + ", " + DimPlacement + ", " + (Secondary ? 1 : 0) + ", " + (IsLabel ? 1 : 0) + ", " + StationColor + ", '" +
          (SymbolKey ?? "").Replace("'", "''") + "')", "");

        // If the table returns no row, or a null key, MatKey stays -1 and later edits update
        // [MatKey] = -1.
        DataTable dtMatKey = GlobalFunctions.QueryDataTable("SELECT TOP 1 [MatKey] FROM [MatDesc] ORDER BY [MatKey] DESC", "");
        if (dtMatKey.Rows.Count > 0 && dtMatKey.Rows[0]["MatKey"] is not DBNull)
          MatKey = Convert.ToInt32(dtMatKey.Rows[0]["MatKey"]);
      }
    }

    private string label = "";
    private bool isLabel;
    private bool secondary;
    private string matUOM = "";
    private int bomOrder;
    private int dimPlacement;
    private string symbolKey = "";
    private int stationColor;
    private MaterialCategory materialCategory;

    /// <summary>
    /// Set this to true before filling a description from a row; otherwise each assignment sends an
    /// UPDATE.
    /// </summary>
    public bool IsLoading { get; set; }
    public int MatKey { get; set; } = -1;
    public string MatDesc { get; set; } = "";
    // Edits of a description that is not loading are written to its row of [MatDesc]
    public string Label { get => label; set { label = value; if (!IsLoading) GlobalFunctions.UpdateStringFieldUsingInt("MatDesc", "MatNum", "MatKey", MatKey, value); } }
    /// <summary>
    /// Booleans are written as 1 or 0. Every assignment sends an UPDATE, even when the value has
    /// not changed.
    /// </summary>
    public bool IsLabel { get => isLabel; set { isLabel = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("MatDesc", "ShowNum", "MatKey", MatKey, value ? 1 : 0); } }
    public bool Secondary { get => secondary; set { secondary = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("MatDesc", "Secondary", "MatKey", MatKey, value ? 1 : 0); } }
    public string MatUOM { get => matUOM; set { matUOM = value; if (!IsLoading) GlobalFunctions.UpdateStringFieldUsingInt("MatDesc", "MatUOM", "MatKey", MatKey, value); } }
    public int BOMOrder { get => bomOrder; set { bomOrder = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("MatDesc", "BOMOrder", "MatKey", MatKey, value); } }
    public int DimPlacement { get => dimPlacement; set { dimPlacement = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("MatDesc", "DimPlacement", "MatKey", MatKey, value); } }
    public string SymbolKey { get => symbolKey; set { symbolKey = value; if (!IsLoading) GlobalFunctions.UpdateStringFieldUsingInt("MatDesc", "SymbolKey", "MatKey", MatKey, value); } }
    /// <summary>
    /// Image, Name, AID, IsDefault and MaterialCategories have no write-through and exist in memory
    /// only.
    /// </summary>
    public ImageSource Image { get; set; }
    public string Name { get; set; } = "";
    public int StationColor { get => stationColor; set { stationColor = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("MatDesc", "StationTextColor", "MatKey", MatKey, value); } }
    public int AID { get; set; } = -1;
    public bool IsDefault { get; set; }
    /// <summary>
    /// Assigning null clears the field but writes nothing. A category is stored by its MatCategory
    /// text, not by a key.
    /// </summary>
    public MaterialCategory MaterialCategory { get => materialCategory; set { materialCategory = value; if (!IsLoading && value != null) GlobalFunctions.UpdateStringFieldUsingInt("MatDesc", "MatCategory", "MatKey", MatKey, value.MatCategory); } }
    public ObservableCollection<MaterialCategory> MaterialCategories { get; set; }
  }
}
