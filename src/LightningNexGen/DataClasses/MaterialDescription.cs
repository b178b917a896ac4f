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
      IsLoading = isLoading;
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

      if (!IsLoading)
      {
        GlobalFunctions.ExecuteCommand("INSERT INTO [MatDesc] ([MatDesc], [MatCategory], [MatNum], [MatUOM], [BOMOrder], [DimPlacement], [Secondary], [ShowNum], [StationTextColor], [SymbolKey]) VALUES ('" +
          (MatDesc ?? "").Replace("'", "''") + "', '" + (MaterialCategory?.MatCategory ?? "").Replace("'", "''") + "', '" + (Label ?? "").Replace("'", "''") + "', '" +
          (MatUOM ?? "").Replace("'", "''") + "', " + BOMOrder + ", " + DimPlacement + ", " + (Secondary ? 1 : 0) + ", " + (IsLabel ? 1 : 0) + ", " + StationColor + ", '" +
          (SymbolKey ?? "").Replace("'", "''") + "')", "");

        DataTable dtMatKey = GlobalFunctions.QueryDataTable("SELECT TOP 1 [MatKey] FROM [MatDesc] ORDER BY [MatKey] DESC", "");
        if (dtMatKey.Rows.Count > 0 && dtMatKey.Rows[0]["MatKey"] is not DBNull)
          MatKey = Convert.ToInt32(dtMatKey.Rows[0]["MatKey"]);
      }
    }

    public bool IsLoading { get; set; }
    public int MatKey { get; set; } = -1;
    public string MatDesc { get; set; } = "";
    public string Label { get; set; } = "";
    public bool IsLabel { get; set; }
    public bool Secondary { get; set; }
    public string MatUOM { get; set; } = "";
    public int BOMOrder { get; set; }
    public int DimPlacement { get; set; }
    public string SymbolKey { get; set; } = "";
    public ImageSource Image { get; set; }
    public string Name { get; set; } = "";
    public int StationColor { get; set; }
    public int AID { get; set; } = -1;
    public bool IsDefault { get; set; }
    public MaterialCategory MaterialCategory { get; set; }
    public ObservableCollection<MaterialCategory> MaterialCategories { get; set; }
  }
}
