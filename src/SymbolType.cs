namespace LightningNexGen
{
  // Numeric values as EnumToItemsSource lists them and the [Layer].[SymbolType] column stores them.
  public enum SymbolType
  {
    /// <summary>
    /// These numbers are stored in the database, so existing values must not change.
    /// </summary>
    NoSymbol = 0,
    UseFromMap = 1,
    UseFromKey = 2
  }
}
