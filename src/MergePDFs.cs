/*
 * Merges a list of PDF files into one output file with DevExpress, sets its title, removes any
 * existing output file (asking the user to retry while it stays locked), saves it, and can then
 * delete the source files. ProcessPDFList reads the public properties, so they must be set before
 * it is called. It reports progress and errors through Globals.ProgressBox and catches exceptions
 * rather than throwing them. A private helper scales an image onto a fixed-size white canvas,
 * keeping its aspect ratio.
 */
using DevExpress.Pdf;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace LightningNexGen
{
    public class MergePDFs
    {
         public bool bOverwrite { get; set; } = true;
        
        
        /// <summary>
        /// When true, each file in lstPDFs is deleted, but only after the merged file has been
        /// saved.
        /// </summary>
        public bool bDeleteSourceFiles { get; set; }
        /// <summary>
        /// The output path; any file already at this path is deleted before the merged document is
        /// saved over it.
        /// </summary>
        public string mergedfilename { get; set; } = "";

        /// <summary>
        /// The order of this list sets the page order of the merged output.
        /// </summary>
        public List<string> lstPDFs { get; set; }
        /// <summary>
        /// Written to the merged document's Title before it is saved.
        /// </summary>
        public string sGroupMergedTitle { get; set; } = "";

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error return the Win32 code when the delete
        /// fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool DeleteFile(string lpFileName);

        public void ProcessPDFList()
        {
            PdfDocumentProcessor mergedpdfDocumentProcessor = null;

            try
            {
                // An empty output name stops the merge whether or not there are inputs; with no
                // inputs but a name set, control carries on.
                if (lstPDFs.Count > 0)
                {
                    if (mergedfilename.Length == 0)
                    {
                        Globals.ProgressBox.WriteLine("There is no filename set for merged document filename:  " + mergedfilename, false);
                        return;
                    }
                }
                else
                {
                    if (mergedfilename.Length == 0)
                    {
                        Globals.ProgressBox.WriteLine("There are no files to merge", false);

                        return;
                    }

                }
            }
            catch (Exception) { }

            try
            {
                mergedpdfDocumentProcessor = new PdfDocumentProcessor();
                // The path at index 0 opens the processor's document and later paths are appended
                // to it.
                foreach (var pdfpath in lstPDFs ) {

                    if (lstPDFs.IndexOf(pdfpath) == 0)
                    {
                        mergedpdfDocumentProcessor.LoadDocument(pdfpath);
                    }
                    else {
                        mergedpdfDocumentProcessor.AppendDocument(pdfpath);
                    }
                }
 
            }
            catch (Exception e) {

                Globals.ProgressBox.WriteLine("Error loading or appending documents to merge PDFs.  " + e.Message, false);
                // If any load or append fails, the merge stops before the existing output file is
                // touched.
                mergedpdfDocumentProcessor?.Dispose();
                return;

            }

             try
            {
                // A failure to set the title is ignored, and the document is still saved.
                mergedpdfDocumentProcessor.Document.Title = sGroupMergedTitle;
            }

            catch (Exception e) { 
            
            }
            try
            {
                // The delete runs at least once. It repeats while the file still exists and the
                // user clicks OK. On Cancel the loop ends and the save below is still attempted.
                do
                {
                    try
                    {

                        bool success = DeleteFile(mergedfilename);

                        if (success)
                        {
                            Globals.ProgressBox.WriteLine("File deleted successfully.", false);
                    
                        }
                        else
                        {
                            // Only meaningful right after DeleteFile returns false, because of
                            // SetLastError.
                            int errorCode = Marshal.GetLastWin32Error();

                            Globals.ProgressBox.WriteLine($"Failed to delete the file. Error code: {errorCode}", false);

                        }

                    }
                    catch (Exception e)
                    {

                        Globals.ProgressBox.WriteLine("Error occurred attempting to delete " + mergedfilename + ": " + e.Message, false);
                    }
                }
                while (System.IO.File.Exists(mergedfilename) && System.Windows.MessageBox.Show("Could not save merged PDF file.\n\nThis likely because \"" + mergedfilename + "\" is open on your PC, or another PC is accessing this file.\n\nIf you have it open, you will need to close it.\n\nClick OK to try again.\nClick CANCEL to cancel merging  You can always try to merge again later.", "Lightning NexGen", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK);
                 
                 
            }
            catch (Exception e) {
                Globals.ProgressBox.WriteLine("Error deleting existing merged PDF.  " + e.Message, false);
            }


            //Process the list of PDF files
            try
            {
                Globals.ProgressBox.WriteLine($"Merging {lstPDFs.Count} pdfs.  PDF file name:.  {mergedfilename}.", false);
                // The processor is disposed only after the save succeeds; on failure the catch
                // below disposes it.
                mergedpdfDocumentProcessor.SaveDocument(mergedfilename);
                mergedpdfDocumentProcessor.Dispose();

                //delete the temporary files right away
                try {
                    // This sits inside the save's try block, so sources are removed only after a
                    // successful save. The first failed delete skips the remaining files.
                    if (bDeleteSourceFiles)
                    {
                        foreach (var pdfpath in lstPDFs)
                        {

                            if (System.IO.File.Exists(pdfpath))
                            { System.IO.File.Delete(pdfpath); }
                        }
                    }
                }
                catch (Exception e)
                {
                    Globals.ProgressBox.WriteLine("Error deleting original PDF source file(s).  " + e.Message, false);
                }
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Error saving merged PDF.  " + e.Message, false);
                mergedpdfDocumentProcessor?.Dispose();
            }
        }


        /// <summary>
        /// Scales imgPhoto to fit inside Width by Height, keeping its proportions, and centres it
        /// on a white canvas. For example, 400x200 into 100x100 gives ratios 0.25 and 0.5, so the
        /// scale is 0.25, the drawn size is 100x50, and destY is (100-50)/2 = 25.
        /// </summary>
        private static System.Drawing.Image FixedSize(System.Drawing.Image imgPhoto, int Width, int Height)
        {
            System.Drawing.Bitmap bmPhoto = null;
            try
            {
                int sourceWidth=imgPhoto.Width;
                int sourceHeight = imgPhoto.Height;
                int sourceX = 0;
                int sourceY = 0;
                int destX = 0;
                int destY = 0;
                float nPercent = 0;
                float nPercentW = 0;
                float nPercentH = 0;

                nPercentW = ((float)Width / (float)sourceWidth);
                nPercentH = ((float)Height / (float)sourceHeight);
                // The smaller ratio is used so both sides fit. The leftover space on the other
                // axis is split evenly to centre the image.
                if (nPercentH < nPercentW)
                {
                    nPercent = nPercentH;
                    destX = (int)System.Math.Round
                              ((Width - (sourceWidth * nPercent)) / 2);
                }
                else
                {
                    nPercent = nPercentW;
                    destY = (int)System.Math.Round
                              ((Height - (sourceHeight * nPercent)) / 2);
                }

                int destWidth = (int)System
                                  .Math.Round(sourceWidth * nPercent);
                int destHeight = (int)System
                                  .Math.Round(sourceHeight * nPercent);


                // The canvas always has the full requested size, so areas outside the scaled image
                // stay white after Clear.
                bmPhoto = new System.Drawing.Bitmap(Width, Height,
                                  System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                               imgPhoto.VerticalResolution);

                System.Drawing.Graphics grPhoto
                      = System.Drawing.Graphics.FromImage(bmPhoto);
                grPhoto.Clear(System.Drawing.Color.White);
                grPhoto.InterpolationMode =
            System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                grPhoto.DrawImage(imgPhoto,
                    new System.Drawing.Rectangle(destX, destY, destWidth, destHeight),
                    new System.Drawing.Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                    System.Drawing.GraphicsUnit.Pixel);

                grPhoto.Dispose();
            }
            catch (Exception e) { }
            // Returns null if an exception occurs before the canvas is created.
            return bmPhoto;
        }


    }
}
