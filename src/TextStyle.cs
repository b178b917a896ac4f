/*
 * Models one text symbol whose properties write straight through to its [TSYMTable] row. Each
 * write uses TSYMID as the row key, and writes happen only while IsReadingFromDB is false. The
 * short constructor only sets that flag, for filling a style from a row. The full constructor sets
 * every value with writes turned off, turns writes on, inserts the row with Class 1 and then takes
 * the highest TSYMID in the table as its own key. From then on, every property assignment sends
 * its own UPDATE, even when the value has not changed.
 */
using System;
using System.Data;
using System.Globalization;

namespace LightningNexGen
{
  public class TextStyle
  {
    // A text symbol: a row of [TSYMTable] with [Class] = 1
    public TextStyle(bool isReadingFromDB)
    {
      // Pass true when the style will be filled from a row; otherwise each assignment sends an
      // UPDATE.
      IsReadingFromDB = isReadingFromDB;
    }

    public TextStyle(string textStyleName, string fontName, double fontSize, bool bold, bool italic, bool underline, double haloSize,
      double hotDogSize, int haloColor, int fontColor, int hotDogColor, bool fillHotDog, int hotDogFillColor, bool hotDogRounded,
      bool halo, bool hotDog)
    {
      // A new text style: written to [TSYMTable]
      IsReadingFromDB = true;
      // These assignments run while IsReadingFromDB is true, so none of them sends an UPDATE while
      // TSYMID is still -1.
      TextStyleName = textStyleName;
      FontName = fontName;
      FontSize = fontSize;
      Bold = bold;
      Italic = italic;
      Underline = underline;
      HaloSize = haloSize;
      HotDogSize = hotDogSize;
      HaloColor = haloColor;
      FontColor = fontColor;
      HotDogColor = hotDogColor;
      FillHotDog = fillHotDog;
      HotDogFillColor = hotDogFillColor;
      HotDogRounded = hotDogRounded;
      Halo = halo;
      HotDog = hotDog;
      // Writes are turned on only after every field is set and before the INSERT. Because of that,
      // TSYMID must not be assigned through a setter before the key is read below.
      IsReadingFromDB = false;

      // TextStyleName goes into NAME, FontName into Font and FontColor into Color. Booleans are
      // written as 1 or 0 and quotes are doubled. Sizes use the invariant culture, so a font size
      // of 8.5 is written as "8.5" and never "8,5", whatever the system's number format is.
      GlobalFunctions.ExecuteCommand("INSERT INTO [TSYMTable] ([NAME], [Class], [Font], [FontSize], [Color], [Bold], [Italic], [Underline], [Halo], [HaloColor], [HaloSize], " +
        "[HotDog], [HotDogColor], [HotDogFillColor], [HotDogRounded], [HotDogSize], [FillHotDog]) VALUES ('" + (TextStyleName ?? "").Replace("'", "''") + "', 1, '" +
        (FontName ?? "").Replace("'", "''") + "', " + FontSize.ToString(CultureInfo.InvariantCulture) + ", " + FontColor + ", " + (Bold ? 1 : 0) + ", " + (Italic ? 1 : 0) + ", " +
        (Underline ? 1 : 0) + ", " + (Halo ? 1 : 0) + ", " + HaloColor + ", " + HaloSize.ToString(CultureInfo.InvariantCulture) + ", " + (HotDog ? 1 : 0) + ", " + HotDogColor + ", " +
        HotDogFillColor + ", " + (HotDogRounded ? 1 : 0) + ", " + HotDogSize.ToString(CultureInfo.InvariantCulture) + ", " + (FillHotDog ? 1 : 0) + ")", "");

      // If the table returns no row, or a null key, TSYMID stays -1 and later edits update
      // [TSYMID] = -1.
      DataTable dtTSYMID = GlobalFunctions.QueryDataTable("SELECT TOP 1 [TSYMID] FROM [TSYMTable] ORDER BY [TSYMID] DESC", "");
      if (dtTSYMID.Rows.Count > 0 && dtTSYMID.Rows[0]["TSYMID"] is not DBNull)
        TSYMID = Convert.ToInt32(dtTSYMID.Rows[0]["TSYMID"]);
    }

    /// <summary>
    /// The backing fields hold the values without any database write. Only the property setters
    /// below send updates.
    /// </summary>
    private string textStyleName = "";
    private string fontName = "";
    private double fontSize;
    private int fontColor;
    private bool bold;
    private bool italic;
    private bool underline;
    private bool halo;
    private double haloSize;
    private int haloColor;
    private bool hotDog;
    private double hotDogSize;
    private int hotDogColor;
    private bool fillHotDog;
    private int hotDogFillColor;
    private bool hotDogRounded;

    public bool IsReadingFromDB { get; set; }
    /// <summary>
    /// This is the key that every write-through UPDATE uses; it stays -1 until it is set.
    /// </summary>
    public int TSYMID { get; set; } = -1;
    // Edits of a style that is not being read from the database are written to its row of [TSYMTable]
    public string TextStyleName { get => textStyleName; set { textStyleName = value; if (!IsReadingFromDB) GlobalFunctions.UpdateStringFieldUsingInt("TSYMTable", "NAME", "TSYMID", TSYMID, value); } }
    public string FontName { get => fontName; set { fontName = value; if (!IsReadingFromDB) GlobalFunctions.UpdateStringFieldUsingInt("TSYMTable", "Font", "TSYMID", TSYMID, value); } }
    public double FontSize { get => fontSize; set { fontSize = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "FontSize", "TSYMID", TSYMID, value); } }
    /// <summary>
    /// The font colour is stored in the Color column as an int.
    /// </summary>
    public int FontColor { get => fontColor; set { fontColor = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "Color", "TSYMID", TSYMID, value); } }
    /// <summary>
    /// Each boolean property is written as 1 for true and 0 for false.
    /// </summary>
    public bool Bold { get => bold; set { bold = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "Bold", "TSYMID", TSYMID, value ? 1 : 0); } }
    public bool Italic { get => italic; set { italic = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "Italic", "TSYMID", TSYMID, value ? 1 : 0); } }
    public bool Underline { get => underline; set { underline = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "Underline", "TSYMID", TSYMID, value ? 1 : 0); } }
    public bool Halo { get => halo; set { halo = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "Halo", "TSYMID", TSYMID, value ? 1 : 0); } }
    /// <summary>
    /// Halo and HotDog are flags separate from their sizes and colours. Setting a size or colour
    /// does not turn the flag on.
    /// </summary>
    public double HaloSize { get => haloSize; set { haloSize = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "HaloSize", "TSYMID", TSYMID, value); } }
    public int HaloColor { get => haloColor; set { haloColor = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "HaloColor", "TSYMID", TSYMID, value); } }
    public bool HotDog { get => hotDog; set { hotDog = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "HotDog", "TSYMID", TSYMID, value ? 1 : 0); } }
    public double HotDogSize { get => hotDogSize; set { hotDogSize = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "HotDogSize", "TSYMID", TSYMID, value); } }
    public int HotDogColor { get => hotDogColor; set { hotDogColor = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "HotDogColor", "TSYMID", TSYMID, value); } }
    /// <summary>
    /// FillHotDog and HotDogFillColor are written independently; a fill colour is stored even while
    /// FillHotDog is false.
    /// </summary>
    public bool FillHotDog { get => fillHotDog; set { fillHotDog = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "FillHotDog", "TSYMID", TSYMID, value ? 1 : 0); } }
    public int HotDogFillColor { get => hotDogFillColor; set { hotDogFillColor = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "HotDogFillColor", "TSYMID", TSYMID, value); } }
    public bool HotDogRounded { get => hotDogRounded; set { hotDogRounded = value; if (!IsReadingFromDB) GlobalFunctions.UpdateNumberFieldUsingInt("TSYMTable", "HotDogRounded", "TSYMID", TSYMID, value ? 1 : 0); } }
  }
}
