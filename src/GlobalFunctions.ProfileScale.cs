using System;
using System.Collections.Generic;
using System.Globalization;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen;

public static partial class GlobalFunctions
{
    /// <summary>
    /// Smallest whole vertical scale (elevation units per page unit) at which the elevations of the surfaces,
    /// rounded out to the spacing of the major horizontal lines, fit in the band less its top and bottom offset.
    /// </summary>
    public static double GetMinimumVerticalScale(double dHorizSpacing, double dBottomValue, Envelope EnvBand, bool bConstantRange, bool bFlipData,
        double dOffsetPercentage, List<Surface> lstSurfaces)
    {
        double dMinimumZ = 0;
        double dMaximumZ = 0;
        GetMinMaxZFromMultipleSurfaces(lstSurfaces, ref dMinimumZ, ref dMaximumZ);
        if (bConstantRange)
        {
            dMinimumZ = dBottomValue;
        }

        // The offset percentage comes off both the top and the bottom. A band 5 high with an
        // offset of 10 leaves 5 - 5 * .01 * 10 * 2 = 4.
        double dUsableHeight = EnvBand.Height - (EnvBand.Height * .01 * dOffsetPercentage * 2);
        if (dHorizSpacing <= 0 || dUsableHeight <= 0)
        {
            // No finite scale fits when there is no spacing or when the offsets use up the whole
            // band.
            return double.PositiveInfinity;
        }

        // Rounding outward to whole spacings puts the end lines on the grid. Max 1037, min 982 and
        // spacing 10 give 1040 and 980, a range of 60, and with a usable height of 4 a scale of
        // 15.
        double dMaxZClosest = RoundUpToNearestValue(dMaximumZ, dHorizSpacing);
        double dMinZClosest = RoundDownToNearestValue(dMinimumZ, dHorizSpacing);
        double dRange = Math.Abs(dMaxZClosest - dMinZClosest);
        if (dRange == 0)
        {
            // A flat profile still gets one spacing of range, so the scale is never zero.
            dRange = dHorizSpacing;
        }

        //flipping the data turns the graph upside down, the range it needs stays the same
        return Math.Ceiling(dRange / dUsableHeight);
    }

    /// <summary>
    /// Spacing (in elevation units) of the major horizontal lines: a round step (1, 2, 2.5 or 5 times a power of ten)
    /// that splits the elevation range of the surfaces in about as many lines as fit in the band at .15 page units apart.
    /// nDecimals returns the number of decimal places of that spacing.
    /// </summary>
    public static double GetHorizontalSpacingWithoutMap(Envelope EnvBand, double dBottomValue, bool bConstantRange, bool bFlipData,
        double dOffsetPercentage, ref int nDecimals, List<Surface> lstSurfaces)
    {
        double dMinimumZ = 0;
        double dMaximumZ = 0;
        GetMinMaxZFromMultipleSurfaces(lstSurfaces, ref dMinimumZ, ref dMaximumZ);
        if (bConstantRange)
        {
            dMinimumZ = dBottomValue;
        }

        double dUsableHeight = EnvBand.Height - (EnvBand.Height * .01 * dOffsetPercentage * 2);
        // There is one line per .15 page units, with at least one. A usable height of 4 gives 26
        // lines.
        int iLines = Math.Max(1, (int)Math.Floor(dUsableHeight / .15));

        double dRange = Math.Abs(dMaximumZ - dMinimumZ);
        if (dRange == 0)
        {
            // A flat profile still needs a positive range, or Log10 of the step would not be
            // finite.
            dRange = 1;
        }

        double dRawStep = dRange / iLines;
        // A range of 60 over 26 lines is a raw step of about 2.31. The power is then 1, and the
        // first multiple not below the step is 2.5.
        double dPower = Math.Pow(10, Math.Floor(Math.Log10(dRawStep)));
        double dSpacing = 10 * dPower;
        foreach (double dMultiple in new[] { 1, 2, 2.5, 5, 10 })
        {
            if (dMultiple * dPower >= dRawStep)
            {
                dSpacing = dMultiple * dPower;
                break;
            }
        }

        dSpacing = Math.Round(dSpacing, 10);
        nDecimals = 0;
        // Invariant culture keeps '.' as the separator, so 0.25 counts 2 decimals.
        string[] vals = dSpacing.ToString(CultureInfo.InvariantCulture).Split(".");
        if (vals.Length > 1)
        {
            nDecimals = vals[1].Length;
        }
        return dSpacing;
    }

    /// <summary>
    /// Runs a command on the project database.  bVersioned: the project's data is versioned; the command still goes to the project connection.
    /// </summary>
    public static void ExecuteCommand(string sql, bool bVersioned)
    {
        ExecuteCommand(sql, "");
    }
}

/// <summary>
/// Band information: the band element of the layout and its bounds.
/// </summary>
public class BandInfo
{
    public Element pBandElement { get; set; }
    public Envelope EnvBand { get; set; }

    /// <summary>
    /// Reads the bounds of the band element (run on the MCT).
    /// </summary>
    public void ReadBounds()
    {
        EnvBand = pBandElement.GetBounds();
    }
}
