/*
 * Pairs an integer Value with its Description; the type boxes cast Value to CrossingLayerType.
 */
namespace LightningNexGen
{
    public class ValueDescription
    {
        public int Value { get; set; }
        public string Description { get; set; }
    }
}
