namespace LightningNexGen
{
  // Numeric values as EnumToItemsSource lists them and the [Layer].[SymbolType] column stores them.
  public enum SymbolType
  {
    NoSymbol = 0,
    UseFromKey = 1,
    UseFromMap = 2
  }
}
