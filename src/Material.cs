namespace LightningNexGen
{
  public class Material
  {
    // A material event along an alignment: a row of [Material]
    public Material(bool isLoading)
    {
      // Set in the constructor, before any initializer runs, so that assigning BegSta or EndSta
      // while loading never writes back to the table.
      IsLoading = isLoading;
    }

    private double begSta;
    private double endSta;

    public bool IsLoading { get; set; }
    public int MID { get; set; } = -1;
    public int AID { get; set; } = -1;
    // Edits of a material that is not loading are written to its row of [Material]
    public double BegSta { get => begSta; set { begSta = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("Material", "BegSta", "MID", MID, value); } }
    /// <summary>
    /// Same write-back rule as BegSta. The other station fields are held in memory only.
    /// </summary>
    public double EndSta { get => endSta; set { endSta = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("Material", "EndSta", "MID", MID, value); } }
    public double BegSlopeSta { get; set; }
    public double EndSlopeSta { get; set; }
    public double BegEquationSta { get; set; }
    public double EndEquationSta { get; set; }
    public string PIPELINEID { get; set; } = "";
    public MaterialDescription MaterialDescription { get; set; }
  }
}
