// Stand-in for the PDF Clown library: page annotations (org.pdfclown.documents.interaction.annotations).
// The class follows the annotation's /Subtype.
using System;
using System.Drawing;
using System.Linq;
using org.pdfclown.objects;

namespace org.pdfclown.documents.interaction.annotations
{
    /// <summary>
    /// Every subtype not listed below, Widget and Text among them, comes back as a plain Annotation
    /// in this stub, whereas PDF Clown gives such annotations their own classes, such as Widget and
    /// Note.
    /// </summary>
    public class Annotation : PdfObjectWrapper
    {
        internal Annotation(PdfObject baseObject, RectangleF box) : base(baseObject)
        {
            Box = box;
        }

        /// <summary>
        /// The /Rect in points, measured from the top of the page.
        /// </summary>
        public RectangleF Box { get; }

        internal static Annotation Wrap(PdfObject baseObject, float pageHeight)
        {
            PdfDictionary dictionary = (PdfDictionary)PdfObject.Resolve(baseObject);
            float[] rect = ((PdfArray)dictionary.Resolve(new PdfName("Rect"))).Items
                .Select(number => (float)((PdfNumber)number).Value).ToArray();
            float left = Math.Min(rect[0], rect[2]);
            float top = Math.Max(rect[1], rect[3]);
            RectangleF box = new RectangleF(left, pageHeight - top, Math.Abs(rect[2] - rect[0]), Math.Abs(rect[3] - rect[1]));
            switch (Convert.ToString(dictionary.Resolve(new PdfName("Subtype"))))
            {
                case "Link":
                    return new Link(baseObject, box);
                case "Stamp":
                    return new Stamp(baseObject, box);
                case "Square":
                    return new Rectangle(baseObject, box);
                default:
                    return new Annotation(baseObject, box);
            }
        }
    }

    public sealed class Link : Annotation
    {
        internal Link(PdfObject baseObject, RectangleF box) : base(baseObject, box)
        {
        }
    }

    public sealed class Stamp : Annotation
    {
        internal Stamp(PdfObject baseObject, RectangleF box) : base(baseObject, box)
        {
        }
    }

    public sealed class Rectangle : Annotation
    {
        internal Rectangle(PdfObject baseObject, RectangleF box) : base(baseObject, box)
        {
        }
    }
}
