// Replaces DevExpress.Pdf: PdfDocumentProcessor as the PDF merge uses it (load, append, title, save, dispose), handing on to PDFsharp.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace DevExpress.Pdf
{
    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Inner = new PdfSharp.Pdf.PdfDocument();

        public string Title
        {
            get { return Inner.Info.Title; }
            set { Inner.Info.Title = value; }
        }
    }

    public class PdfDocumentProcessor : System.IDisposable
    {
        public PdfDocument Document { get; private set; }

        public void LoadDocument(string path)
        {
            // Copies only the pages into a new document, dropping the file's title, whereas
            // DevExpress loads the document with its metadata.
            Document = new PdfDocument();
            AppendDocument(path);
        }

        public void AppendDocument(string path)
        {
            if (Document == null)
                Document = new PdfDocument();
            using (PdfSharp.Pdf.PdfDocument source = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                foreach (PdfPage page in source.Pages)
                    Document.Inner.AddPage(page);
            }
        }

        public void SaveDocument(string path)
        {
            Document.Inner.Save(path);
        }

        public void Dispose()
        {
            Document?.Inner.Dispose();
        }
    }
}
