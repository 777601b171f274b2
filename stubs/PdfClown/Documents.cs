// Stand-in for the PDF Clown library: a document, its pages and its information
// (org.pdfclown.documents), read with PdfPig.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using org.pdfclown.documents.interaction.annotations;
using org.pdfclown.objects;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;

namespace org.pdfclown.documents
{
    public sealed class Document
    {
        internal Document(PdfDocument file)
        {
            Pages = Enumerable.Range(1, file.NumberOfPages).Select(number => new Page(file, file.GetPage(number))).ToList();
            Information = new Information(file.Information.GetModifiedDateTimeOffset()?.DateTime);
        }

        public IList<Page> Pages { get; }

        public Information Information { get; }
    }

    public sealed class Information
    {
        internal Information(DateTime? modificationDate)
        {
            ModificationDate = modificationDate;
        }

        /// <summary>
        /// The /ModDate of the Info dictionary, the date and time as written; null where it has none.
        /// </summary>
        public DateTime? ModificationDate { get; }
    }

    public sealed class Page
    {
        internal Page(PdfDocument file, UglyToad.PdfPig.Content.Page page)
        {
            Number = page.Number;
            PdfRectangle mediaBox = page.MediaBox.Bounds;
            Size = new SizeF((float)mediaBox.Width, (float)mediaBox.Height);
            PdfDictionary dictionary = (PdfDictionary)PdfObject.Wrap(page.Dictionary, file);
            PdfArray annotations = dictionary.Resolve(new PdfName("Annots")) as PdfArray;
            Annotations = annotations == null
                ? new List<Annotation>()
                : annotations.Items.Select(annotation => Annotation.Wrap(annotation, Size.Height)).ToList();
        }

        /// <summary>
        /// The page's /Annots in order.
        /// </summary>
        public IList<Annotation> Annotations { get; }

        public int Number { get; }

        /// <summary>
        /// The MediaBox width and height in points.
        /// </summary>
        public SizeF Size { get; }
    }
}
