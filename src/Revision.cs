/*
 * Holds one revision entry. revDate is DateTime.MinValue until set, and the strings start empty.
 */
using System;

namespace LightningNexGen
{
  public class Revision
  {
    public int revID { get; set; }
    public string revNumber { get; set; } = "";
    public string revisionDescription { get; set; } = "";
    public string revBy { get; set; } = "";
    public DateTime revDate { get; set; }
  }
}
