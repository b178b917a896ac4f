/*
 * Holds shared static helpers: finding and stopping the licensing process by name, checking,
 * cleaning and lock-testing file names, scaling a value by a unit-dependent divisor, AES
 * round-tripping of strings and JSON-serialized objects, merging a list of PDFs into one file, and
 * building empty DataTable schemas. KillLPLH gets its process from GetProcess and stops quietly
 * when that returns null, because GetProcess has already shown the user a message. EncryptString
 * and DecryptString share one static key and IV, which is what lets one undo the other. MergePDFs
 * writes its progress and errors to Globals.ProgressBox.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using ArcGIS.Core.CIM;
using BSELicenseManagement;
using DevExpress.Pdf;
using LightningNexGen.Properties;
using Color = System.Drawing.Color;
using Path = System.IO.Path;

namespace LightningNexGen;

/// <summary>
///     Defines global functions and properties.
/// </summary>

public static partial class GlobalFunctions
{
    /// <summary>
    /// Created once, on first use of GlobalFunctions, and shared by every caller.
    /// </summary>
    public static Utilities licenseutilities = new();


    /// <summary>
    /// Created once, on first use of GlobalFunctions, and shared by every caller.
    /// </summary>
    public static DatabaseFunctions licenseManagement = new();

    /// <summary>
    /// Returns the first running process whose name is exactly "LNXServerLicensing", or null after
    /// showing an error box when none is found or listing processes fails. Callers must handle
    /// null.
    /// </summary>
    public static Process GetProcess()
    {
        try
        {
            // ProcessName has no ".exe" suffix and the comparison is case-sensitive. The where
            // clause and the inner if test the same name, so the first match in enumeration order
            // wins when several instances run.
            foreach (var theprocess in (from x in Process.GetProcesses().ToList()
                    where x.ProcessName == "LNXServerLicensing"
                    select x).ToList())
                if (theprocess.ProcessName == "LNXServerLicensing")
                    return theprocess;

            // Reached only when no process matched.
            MessageBox.Show(
                "Could not find the LNX Server Licensing process.\n\nIt doesn't appear to be running, or possibly does not have administrative privileges.",
                "Cannot License Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
        catch (Exception e)
        {
            MessageBox.Show(
                "An error occurred while attempting to find the licensing process.\n\nIt doesn't appear to be running, or possibly does not have administrative privileges.\n\n" +
                e.Message, "Cannot License Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
    }


    /// <summary>
    /// Kills the licensing process and waits for it to exit. Returns true only if it exited within
    /// about ten seconds; otherwise it shows an error box and returns false.
    /// </summary>
    public static bool KillLPLH()
    {
        try
        {
            var theprocess = GetProcess();

            if (theprocess == null)
                return false;

            // The executable path has to be read while the process is still alive, because
            // MainModule can no longer be read after exit. Reading it can also throw for a process
            // with higher privileges, which lands in the catch below before anything is killed.
            Settings.Default.LicenseHelperLocation = theprocess.MainModule.FileName;
            Settings.Default.Save();

            // Kill only requests termination, so the loop below waits for HasExited instead of
            // assuming the process is gone.
            theprocess.Kill();
            var startTimer = DateTime.Now;
            DateTime endTimer;
            TimeSpan scansw;

            // Polls every 100 ms. The loop ends as soon as the process exits or more than 10
            // seconds have passed since the kill.
            do
            {
                Thread.Sleep(100);
                endTimer = DateTime.Now;
                scansw = endTimer.Subtract(startTimer);
            } while (scansw.TotalSeconds <= 10d && !theprocess.HasExited);

            // HasExited is checked again because the loop can also end on the timeout.
            if (theprocess.HasExited)
                return true;

            MessageBox.Show(
                "An error occured.  You need to restart Lightning NexGen Licensing Helper.\n\nPlease be sure that LNX Server Licensing was installed correctly and up to date.",
                "Cannot License Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        catch (Exception e)
        {
            MessageBox.Show(
                "An error occured.  You need to restart Lightning NexGen Licensing Helper.\n\nPlease be sure that LNX Server Licensing was installed correctly and up to date.",
                "Cannot License Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// True only for 1 to 255 characters, none of which is \ / : * ? " &lt; &gt; |. For example,
    /// "Sheet 1.pdf" passes, while "a:b" and "" fail. Other characters and reserved names are not
    /// checked, and a null argument throws from IsMatch.
    /// </summary>
    public static bool IsValidFilename(string testName)
    {
        var containsABadCharacter = new Regex("^[^\\\\/:*?\"<>|]{1,255}$");

        if (containsABadCharacter.IsMatch(testName)) return true;
        return false;
    }

    /// <summary>
    /// Replaces each character from Path.GetInvalidFileNameChars with '_' one for one, so the
    /// length is unchanged; "a/b?.pdf" becomes "a_b_.pdf". Then it cuts the result to 260
    /// characters. A null name throws on the first Replace.
    /// </summary>
    public static string FixFileName(string fileName)
    {
        foreach (var invalidFilenameChar in Path.GetInvalidFileNameChars())
            fileName = fileName.Replace(invalidFilenameChar, '_');
        if (fileName.Length > 260) fileName = fileName.Substring(0, 260);
        return fileName;
    }

    /// <summary>
    /// Opening for read with FileShare.None succeeds only if no other handle is open, so any
    /// IOException counts as locked. UnauthorizedAccessException is not an IOException and passes
    /// to the caller.
    /// </summary>
    public static bool IsFileLocked(FileInfo file)
    {
        try
        {
            using (var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                stream.Close();
            }
        }
        catch (IOException)
        {
            //the file is unavailable because it is:
            //still being written to
            //or being processed by another thread
            //or does not exist (has already been processed)
            return true;
        }

        //file is not locked
        return false;
    }

    /// <summary>
    /// Divides d by 72 for esriInches and by 28.3465 for esriCentimeters. Any other unit, and a
    /// value of zero, come back unchanged. For example, 144 with esriInches returns 2, and 56.693
    /// with esriCentimeters returns about 2.
    /// </summary>
    public static double ConvertToPLUnits(double d, esriUnits u)
    {
        if (d != 0)
            switch (u)
            {
                case esriUnits.esriInches:
                    d = d / 72;
                    break;
                case esriUnits.esriCentimeters:
                    d = d / 28.3465;
                    break;
            }

        return d;
    }


    [Serializable]
    public class Message
    {
        public string Content { get; set; }
        public decimal Version { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Encrypts and decrypts with the static key and IV below, so text can only be decrypted by
    /// code that uses the same pair.
    /// </summary>
    public static class EncryptionHelper
    {
        /// <summary>
        /// Aes.Key accepts only 16, 24 or 32 bytes. This string must stay exactly 32 UTF-8 bytes,
        /// or the key assignment in EncryptString and DecryptString throws.
        /// </summary>
        private static readonly byte[] key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!"); // 256-bit key
        private static readonly byte[] iv = new byte[]
        {
            0x1A, 0x3C, 0x7B, 0x4F, 0x05, 0x09, 0x2D, 0x61, 0x1A, 0x3C, 0x7B, 0x4F, 0x05, 0x09, 0x2D, 0x61
        }; // 128-bit IV

        /// <summary>
        /// Serializes with default System.Text.Json options, which means public properties only.
        /// The JSON text is then encrypted and Base64-encoded by EncryptString.
        /// </summary>
        public static string EncryptObject(object obj)
        {
            var strObj = JsonSerializer.Serialize(obj);
            return EncryptString(strObj);
        }

        /// <summary>
        /// Reverses EncryptObject. Property names are matched case-sensitively by default, so T
        /// must have the same public property names that were serialized.
        /// </summary>
        public static T DecryptToObject<T>(string encryptedJson)
        {
            var strObj = DecryptString(encryptedJson);
            return JsonSerializer.Deserialize<T>(strObj);
        }


        /// <summary>
        /// Aes.Create defaults to CBC with PKCS7 padding, so the ciphertext is always a whole
        /// number of 16-byte blocks. A 5-character ASCII string gives 16 bytes, or 24 Base64
        /// characters, and an empty string still gives one 16-byte padding block.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer also disposes the CryptoStream, which writes the
                        // final padded block. The array is read only after this block closes;
                        // reading it earlier would lose the last block.
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }

                        return Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
        }

        public static string DecryptString(string encryptedText)
        {
            // Throws FormatException if the text is not valid Base64.
            var cipherText = Convert.FromBase64String(encryptedText);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // A different key or IV, or damaged data, usually fails here as a
                            // CryptographicException on bad padding, not as wrong text.
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Merges the files in lstPDFs, in list order, into one PDF named by mergedfilename. The caller
    /// sets the properties and then calls ProcessPDFList once.
    /// </summary>
    public class MergePDFs
    {
        /// <summary>
        /// Left empty, the name is built from the first source file's name.
        /// </summary>
        public string mergedfilename { get; set; } = string.Empty;
        public bool bOverwrite { get; set; } = true;
        public bool bDeleteSourceFiles { get; set; } = false;
        /// <summary>
        /// Must be set before ProcessPDFList runs. An empty list makes the method report and return
        /// without writing anything.
        /// </summary>
        public List<string> lstPDFs { get; set; }

        /// <summary>
        /// Written into the merged document's Title metadata.
        /// </summary>
        public string sGroupMergedTitle { get; set; } = string.Empty;


        /// <summary>
        /// Steps in order: pick the output name, load and append every source, set the title, clear
        /// any existing output file, save, and optionally delete the sources. A failed load returns
        /// early. A failed save keeps the source files.
        /// </summary>
        public void ProcessPDFList()
        {
            PdfDocumentProcessor myPDFProcessor = null;
            // Captured before the name is defaulted below, so the later check can tell a
            // caller-supplied name from a derived one.
            var bNameFromCaller = !string.IsNullOrEmpty(mergedfilename);
            var bMerged = false;
            try
            {
                var sOriginalFile = string.Empty;
                if (lstPDFs.Count > 0)
                {
                    if (mergedfilename.Length == 0)
                    {
                        // Only a "-001.pdf" suffix is replaced here; the fuller renaming happens
                        // once loading succeeds.
                        sOriginalFile = lstPDFs[0].ToString().Replace("-001.pdf", "-Merged.pdf");
                        mergedfilename = sOriginalFile;
                    }
                }
                else
                {
                    Globals.ProgressBox.WriteLine(
                        "There is no filename set for these pages to merge:  " + mergedfilename, false);
                    return;
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                myPDFProcessor = new PdfDocumentProcessor();

                // The entry at index 0 opens the document and each later entry is appended after
                // it, so page order follows list order.
                foreach (var pdf in lstPDFs)
                    if (lstPDFs.IndexOf(pdf) == 0)
                        myPDFProcessor.LoadDocument(pdf);
                    else
                        myPDFProcessor.AppendDocument(pdf);
                // Marks the load as successful; a failed save below clears it again so the source
                // files are kept.
                bMerged = true;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading or appending documents to merge PDFs.  " + ex.Message,
                    false);
                // The processor is disposed before the early return because nothing was saved.
                myPDFProcessor?.Dispose();
                return;
            }

            // Replaces a "-1", "-01", "-001" or "-0001" page suffix with "-Merged". For example,
            // "C:\Out\Sheet-001.pdf" becomes "C:\Out\Sheet-Merged.pdf", because only the third
            // Replace matches it. A name with none of these suffixes stays unchanged and becomes
            // the output path.
            if (!bNameFromCaller)
                mergedfilename = lstPDFs[0].ToString().Replace("-1.pdf", "-Merged.pdf").Replace("-01.pdf", "-Merged.pdf")
                    .Replace("-001.pdf", "-Merged.pdf").Replace("-0001.pdf", "-Merged.pdf");

            try
            {
                // A failure to set the title is ignored and does not stop the merge.
                myPDFProcessor.Document.Title = sGroupMergedTitle;
            }
            catch (Exception ex)
            {
            }

            try
            {
                // Repeats the delete while the target still exists and the user clicks OK.
                // Clicking Cancel ends the loop.
                do
                {
                    try
                    {
                        if (DeleteFile(mergedfilename))
                            Globals.ProgressBox.WriteLine("File deleted successfully.", false);
                        else
                        {
                            // Reads the Win32 error code left by the failed delete so it can be
                            // shown in the progress box.
                            var error = Marshal.GetLastWin32Error();
                            Globals.ProgressBox.WriteLine($"Failed to delete the file. Error code: {error}", false);
                        }
                    }
                    catch (Exception e)
                    {
                        Globals.ProgressBox.WriteLine("Error occurred attempting to delete " + mergedfilename + ": " +
                                                      e.Message, false);
                    }
                } while (File.Exists(mergedfilename) && MessageBox.Show("Could not save merged PDF file.\n\nThis likely because \"" + mergedfilename + "\" is open on your PC, or another PC is accessing this file.\n\nIf you have it open, you will need to close it.\n\nClick OK to try again.\nClick CANCEL to cancel merging  You can always try to merge again later.", "Lightning NexGen", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error deleting existing merged PDF.  " + ex.Message, false);
            }

            try
            {
                Globals.ProgressBox.WriteLine(
                    $"Merging {lstPDFs.Count} pdfs.  PDF file LNXtypeName:.  {mergedfilename}.", false);
                // Writes every loaded page to mergedfilename.
                myPDFProcessor.SaveDocument(mergedfilename);
            }
            catch (Exception ex)
            {
                // Cleared so the source PDFs are not deleted when no merged file was written.
                bMerged = false;
                Globals.ProgressBox.WriteLine("Error saving merged PDF.  " + ex.Message, false);
            }
            myPDFProcessor.Dispose();

            try
            {
                // Sources are removed only when the caller asked for it and both loading and
                // saving succeeded. Paths that no longer exist are skipped.
                if (bDeleteSourceFiles && bMerged)
                    foreach (var pdf in lstPDFs!)
                        if (File.Exists(pdf))
                            File.Delete(pdf);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error deleting original PDF source file(s).  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Scales imgPhoto to fit inside Width by Height with its aspect ratio kept, centres it,
        /// and fills the margins white. For example, a 200x100 source in a 100x100 box scales by
        /// 0.5 to 100x50 and is drawn at y = 25. Returns null if an error occurs before the bitmap
        /// is created.
        /// </summary>
        static Image FixedSize(Image imgPhoto, int Width, int Height)
        {
            Bitmap bmPhoto = null;
            try
            {
                var sourceWidth = imgPhoto.Width;
                var sourceHeight = imgPhoto.Height;
                var sourceX = 0;
                var sourceY = 0;
                var destX = 0;
                var destY = 0;
                float nPercent = 0;
                float nPercentW = 0;
                float nPercentH = 0;
                nPercentW = Width / (float)sourceWidth;
                nPercentH = Height / (float)sourceHeight;
                // The smaller of the two scale factors is used so that both sides fit. The
                // centring offset is applied on the axis that has spare room.
                if (nPercentH < nPercentW)
                {
                    nPercent = nPercentH;
                    destX = (int)Math.Round((Width -
                                             sourceWidth * nPercent) / 2);
                }
                else
                {
                    nPercent = nPercentW;
                    destY = (int)Math.Round((Height -
                                             sourceHeight * nPercent) / 2);
                }

                var destWidth = (int)Math.Round(sourceWidth * nPercent);
                var destHeight = (int)Math.Round(sourceHeight * nPercent);
                // The canvas always has the requested size, in 24-bit RGB with no alpha. The
                // source's DPI is copied so the printed size stays consistent.
                bmPhoto = new Bitmap(Width, Height,
                    PixelFormat.Format24bppRgb);
                bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                    imgPhoto.VerticalResolution);
                var grPhoto = Graphics.FromImage(bmPhoto);
                // White shows through wherever the scaled image does not cover the canvas.
                grPhoto.Clear(Color.White);
                grPhoto.InterpolationMode =
                    InterpolationMode.HighQualityBicubic;
                grPhoto.DrawImage(imgPhoto,
                    new Rectangle(destX, destY, destWidth, destHeight),
                    new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                    GraphicsUnit.Pixel);
                grPhoto.Dispose();
            }
            catch (Exception ex)
            {
            }

            // Holds the finished image, or null if Bitmap creation failed. A failure after
            // creation returns the partly drawn bitmap.
            return bmPhoto;
        }
    }

    /// <summary>
    /// Returns an empty, named table with a fixed set of typed columns. It has no rows and no
    /// primary key, so rows can be added with columns left at DBNull.
    /// </summary>
    public static System.Data.DataTable
        CreatePointEventLabelTable(
            string sName) //this is a set of empty columns to hold data being imported from Relief Management.xml and show it to user in wndLoadLayer on tabLabels
    {
        var dt = new System.Data.DataTable(sName);
        var column = new System.Data.DataColumn
        {
            ColumnName = "Station",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "PageX",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "TextStyle",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Type",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "AllText",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "WordWrap",
            DataType = Type.GetType("System.Boolean"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "MilePostPlusFootage",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "LayerName",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);
        column = new System.Data.DataColumn
        {
            ColumnName = "SymbolField",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);
        column = new System.Data.DataColumn
        {
            ColumnName = "EQStation",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        // With no ReadOnly setting, this column keeps the default of false, the same as the
        // columns that set it explicitly.
        column = new System.Data.DataColumn
        {
            ColumnName = "SortField",
            DataType = Type.GetType("System.Double")
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "DefAngle",
            DataType = Type.GetType("System.String")
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Latitude",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Longitude",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Northing",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Easting",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Description",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "CatNum",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "SymbolKey",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "SymbolFromMap",
            DataType = Type.GetType("System.Boolean"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "SymbolFromKey",
            DataType = Type.GetType("System.Boolean"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "LeaderLine",
            DataType = Type.GetType("System.Boolean"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        // A column name that starts with a digit must be written as [2D] in DataColumn
        // expressions, Select filters and sorts.
        column = new System.Data.DataColumn
        {
            ColumnName = "2D",
            DataType = Type.GetType("System.Boolean"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "SymbolLocation",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        return dt;
    }


    /// <summary>
    /// Builds a smaller empty table of the same kind. Here Station is a string, not a double, so
    /// values from the point-event table need converting before they are copied across.
    /// </summary>
    public static System.Data.DataTable CreatePITable(
        string sName)
    {
        var dt = new System.Data.DataTable(sName);
        var column = new System.Data.DataColumn
        {
            ColumnName = "SortField",
            DataType = Type.GetType("System.Double")
        };
        dt.Columns.Add(column);

        // Setting a value longer than 20 characters in this column throws ArgumentException.
        column = new System.Data.DataColumn
        {
            ColumnName = "Station",
            DataType = Type.GetType("System.String"),
            MaxLength = 20,
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "DefAngle",
            DataType = Type.GetType("System.String")
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Latitude",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Longitude",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Northing",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Easting",
            DataType = Type.GetType("System.Double"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "Description",
            DataType = Type.GetType("System.String"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        column = new System.Data.DataColumn
        {
            ColumnName = "UseSymbolFromMap",
            DataType = Type.GetType("System.Boolean"),
            ReadOnly = false
        };
        dt.Columns.Add(column);

        return dt;
    }
}
