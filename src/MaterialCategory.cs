/*
 * Describes a material category. One constructor only sets the loading flag. The other constructor
 * inserts a new [MatCategory] row from its arguments.
 */
namespace LightningNexGen
{
  public class MaterialCategory
  {
    // A material category: a row of [MatCategory]
    public MaterialCategory(bool isLoading)
    {
      IsLoading = isLoading;
    }

    // A new category: written to [MatCategory]
    public MaterialCategory(bool includeInBOM, int matEVENT, string matCategory, bool includeInBand)
    {
      IncludeInBOM = includeInBOM;
      MatEVENT = matEVENT;
      MatCategory = matCategory;
      IncludeInBand = includeInBand;

      // Single quotes in the name are doubled so the value stays one SQL string; a null name is
      // written as an empty string. Booleans are written as 1 or 0. No key is read back, and
      // IsLoading keeps its default of false.
      GlobalFunctions.ExecuteCommand("INSERT INTO [MatCategory] ([MatCategory], [MatEvent], [IncludeInBOM], [IncludeInBand]) VALUES ('" +
        (MatCategory ?? "").Replace("'", "''") + "', " + MatEVENT + ", " + (IncludeInBOM ? 1 : 0) + ", " + (IncludeInBand ? 1 : 0) + ")", "");
    }

    public bool IsLoading { get; set; }
    public string MatCategory { get; set; } = "";
    public int MatEVENT { get; set; }
    public bool IncludeInBOM { get; set; }
    public bool IncludeInBand { get; set; }
  }
}
