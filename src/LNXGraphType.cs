namespace LightningNexGen
{
  // The [Surface].[GraphType] column stores the numeric value (GlobalFunctions.GetLNXGraphTypeFromInt).
  public enum LNXGraphType
  {
    /// <summary>
    /// The column stores the numeric value, so keep this order: Linear = 0, Bar = 1, Point = 2.
    /// Reordering or inserting members changes the meaning of stored rows.
    /// </summary>
    Linear,
    Bar,
    Point
  }
}
