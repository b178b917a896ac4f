namespace LightningNexGen
{
  // The page units of the older ArcObjects esriUnits (same numeric values), as GlobalFunctions.ConvertToPLUnits takes them.
  public enum esriUnits
  {
    /// <summary>
    /// Keep these numbers as they are, because callers rely on the numeric value and not on the
    /// name.
    /// </summary>
    esriInches = 1,
    esriCentimeters = 8
  }
}
