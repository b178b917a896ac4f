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
      IsReadingFromDB = isReadingFromDB;
    }

    public TextStyle(string textStyleName, string fontName, double fontSize, bool bold, bool italic, bool underline, double haloSize,
      double hotDogSize, int haloColor, int fontColor, int hotDogColor, bool fillHotDog, int hotDogFillColor, bool hotDogRounded,
      bool halo, bool hotDog)
    {
      // A new text style: written to [TSYMTable]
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

      GlobalFunctions.ExecuteCommand("INSERT INTO [TSYMTable] ([NAME], [Class], [Font], [FontSize], [Color], [Bold], [Italic], [Underline], [Halo], [HaloColor], [HaloSize], " +
        "[HotDog], [HotDogColor], [HotDogFillColor], [HotDogRounded], [HotDogSize], [FillHotDog]) VALUES ('" + (TextStyleName ?? "").Replace("'", "''") + "', 1, '" +
        (FontName ?? "").Replace("'", "''") + "', " + FontSize.ToString(CultureInfo.InvariantCulture) + ", " + FontColor + ", " + (Bold ? 1 : 0) + ", " + (Italic ? 1 : 0) + ", " +
        (Underline ? 1 : 0) + ", " + (Halo ? 1 : 0) + ", " + HaloColor + ", " + HaloSize.ToString(CultureInfo.InvariantCulture) + ", " + (HotDog ? 1 : 0) + ", " + HotDogColor + ", " +
        HotDogFillColor + ", " + (HotDogRounded ? 1 : 0) + ", " + HotDogSize.ToString(CultureInfo.InvariantCulture) + ", " + (FillHotDog ? 1 : 0) + ")", "");

      DataTable dtTSYMID = GlobalFunctions.QueryDataTable("SELECT TOP 1 [TSYMID] FROM [TSYMTable] ORDER BY [TSYMID] DESC", "");
      if (dtTSYMID.Rows.Count > 0 && dtTSYMID.Rows[0]["TSYMID"] is not DBNull)
        TSYMID = Convert.ToInt32(dtTSYMID.Rows[0]["TSYMID"]);
    }

    public bool IsReadingFromDB { get; set; }
    public int TSYMID { get; set; } = -1;
    public string TextStyleName { get; set; } = "";
    public string FontName { get; set; } = "";
    public double FontSize { get; set; }
    public int FontColor { get; set; }
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public bool Underline { get; set; }
    public bool Halo { get; set; }
    public double HaloSize { get; set; }
    public int HaloColor { get; set; }
    public bool HotDog { get; set; }
    public double HotDogSize { get; set; }
    public int HotDogColor { get; set; }
    public bool FillHotDog { get; set; }
    public int HotDogFillColor { get; set; }
    public bool HotDogRounded { get; set; }
  }
}
