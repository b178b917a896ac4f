namespace LightningNexGen
{
  // Numeric values as EnumToItemsSource lists them (Standard, Compressed, Decompressed) and the [Layer].[DogLegType] column stores them.
  public enum DogLegType
  {
    /// <summary>
    /// Explicit values, so reordering members keeps each name's stored number.
    /// </summary>
    Standard = 0,
    Compressed = 1,
    SpreadOut = 2
  }
}
