/*
 * Plain holder for one project's settings: paths, projection, template, style, units and the
 * station format. Unlike Material, none of its setters writes to the database.
 */
namespace LightningNexGen
{
  public class LightningProject
  {
    // A project: a row of [Project]
    public LightningProject(bool isLoading)
    {
      // IsLoading is only stored; no member of this class reads it.
      IsLoading = isLoading;
    }

    public bool IsLoading { get; set; }
    /// <summary>
    /// ProjID stays -1 until it is set from the row.
    /// </summary>
    public int ProjID { get; set; } = -1;
    public string ProjectName { get; set; } = "";
    public string ProjectDescription { get; set; } = "";
    public bool Active { get; set; }
    public bool LastUsed { get; set; }
    public string ProjectPath { get; set; } = "";
    public string MDBFile { get; set; } = "";
    public string FileNameFormat { get; set; } = "";
    public int ProjectionNo { get; set; }
    public string Projection { get; set; } = "";
    public string ProjectionDesc { get; set; } = "";
    public string ProjectionDatum { get; set; } = "";
    public string ProjectionXML { get; set; } = "";
    public string GDBPath { get; set; } = "";
    public string SDEPath { get; set; } = "";
    public string MXD { get; set; } = "";
    public string TemplatePath { get; set; } = "";
    public string MapFrame { get; set; } = "";
    public string StyleName { get; set; } = "";
    /// <summary>
    /// iUnits and Units are set independently, and nothing here keeps them in step.
    /// </summary>
    public int iUnits { get; set; }
    public string Units { get; set; } = "";
    public string StationFormat { get; set; } = "";
  }
}
