namespace LightningNexGen
{
  public class Material
  {
    // A material event along an alignment: a row of [Material]
    public Material(bool isLoading)
    {
      IsLoading = isLoading;
    }

    public bool IsLoading { get; set; }
    public int MID { get; set; } = -1;
    public int AID { get; set; } = -1;
    public double BegSta { get; set; }
    public double EndSta { get; set; }
    public double BegSlopeSta { get; set; }
    public double EndSlopeSta { get; set; }
    public double BegEquationSta { get; set; }
    public double EndEquationSta { get; set; }
    public string PIPELINEID { get; set; } = "";
    public MaterialDescription MaterialDescription { get; set; }
  }
}
