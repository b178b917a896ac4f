/*
 * Holds one bill-of-materials row of begin, end, slope and equation stations, a pipeline ID and a
 * material description, with equality judged only by that description. Sort reorders an observable
 * collection in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LightningNexGen
{
  public class BOMPageData : IEquatable<MaterialDescription>
  {
    public int MID { get; set; } = -1;
    public int AID { get; set; } = -1;

    /// <summary>
    /// Sorts by clearing and re-adding, so bound views get one reset and then one add per item; it
    /// reads no instance state.
    /// </summary>
    public void Sort<TSource, TKey>(
    ObservableCollection<TSource> source,
    Func<TSource, TKey> keySelector, bool isAZ)
    {
      if (isAZ)
      {
        // ToList runs the deferred ordering before Clear; without it the ordering would read the
        // emptied collection.
        List<TSource> sortedList = source.OrderBy(keySelector).ToList();
        source.Clear();
        foreach (var sortedItem in sortedList)
          source.Add(sortedItem);
      }
      else
      {
        List<TSource> sortedList = source.OrderByDescending(keySelector).ToList();
        source.Clear();
        foreach (var sortedItem in sortedList)
          source.Add(sortedItem);

      }
    }

    public bool Equals(MaterialDescription other)
    {
      // Two null descriptions count as equal here.
      return object.Equals(MaterialDescription, other);
    }

    public double BegSta { get; set; }
    public double EndSta { get; set; }
    public double BegSlopeSta { get; set; }
    public double EndSlopeSta { get; set; }
    public double BegEquationSta { get; set; }
    public double EndEquationSta { get; set; }
    public string PIPELINEID { get; set; }
    public MaterialDescription MaterialDescription { get; set; }
  }
}
