namespace LightningNexGen
{
  // Numeric values as EnumToItemsSource lists them and the [Layer].[CrossingType] column stores them.
  public enum CrossingLayerType
  {
    Polygon = 1,
    Polyline = 2,
    Point = 3,
    /// <summary>
    /// Only these two event types cause CrossingLayerSelectionBox to list fields.
    /// </summary>
    LineEvent = 4,
    PointEvent = 5
  }
}
