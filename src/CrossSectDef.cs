namespace LightningNexGen
{
  public class CrossSectDef
  {
    // One point of a cross section: a row of [CrossSectDef]
    public int CSDID { get; set; } = -1;
    /// <summary>
    /// CSID ties the point to its cross section; -1 marks an id not read from a row.
    /// </summary>
    public int CSID { get; set; } = -1;
    public double Offset { get; set; }
    public double Elevation { get; set; }
  }
}
