// Stand-in for the PDF Clown library: a PDF file opened for reading (org.pdfclown.files), read
// with PdfPig.
using System;
using org.pdfclown.documents;
using UglyToad.PdfPig;

namespace org.pdfclown.files
{
    public sealed class File : IDisposable
    {
        private readonly PdfDocument file;

        public File(string path)
        {
            Path = path;
            file = PdfDocument.Open(path);
            Document = new Document(file);
        }

        public string Path { get; }

        public Document Document { get; }

        public void Dispose()
        {
            file.Dispose();
        }
    }
}
