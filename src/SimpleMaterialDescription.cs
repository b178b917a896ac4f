/*
 * A plain data holder pairing a name, a class label and an integer key with a found flag.
 */
using Microsoft.Win32;
using System.Data.OleDb;
using System.Windows;

namespace LightningNexGen
{
   public class SimpleMaterialDescription
   {
      public string Name { get; set; }
      public string MClass { get; set; }
      public int MKey { get; set; }

      public bool bFound { get; set; }
   }
}
