// Stand-in for the PDF Clown library: form fields (org.pdfclown.documents.interaction.forms).
using org.pdfclown.objects;

namespace org.pdfclown.documents.interaction.forms
{
    public sealed class Field
    {
        private static readonly PdfName FieldType = new PdfName("FT");
        private static readonly PdfName Parent = new PdfName("Parent");

        private readonly PdfDictionary dictionary;

        private Field(PdfDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// The field of a widget annotation; null for a null reference and for a dictionary that
        /// has no /FT, itself or up its /Parent chain.
        /// </summary>
        public static Field Wrap(PdfReference reference)
        {
            if (reference == null)
                return null;
            PdfDictionary dictionary = reference.Resolve() as PdfDictionary;
            return Inherited(dictionary, FieldType) == null ? null : new Field(dictionary);
        }

        /// <summary>
        /// The /T of the widget, or of its /Parent where it has none.
        /// </summary>
        public string Name
        {
            get { return ((PdfString)Inherited(dictionary, new PdfName("T")))?.Value; }
        }

        /// <summary>
        /// The resolved /V, inherited as the name is.
        /// </summary>
        public PdfObject Value
        {
            get { return Inherited(dictionary, new PdfName("V")); }
        }

        private static PdfObject Inherited(PdfDictionary dictionary, PdfName key)
        {
            for (; dictionary != null; dictionary = dictionary.Resolve(Parent) as PdfDictionary)
            {
                PdfObject value = dictionary.Resolve(key);
                if (value != null)
                    return value;
            }
            return null;
        }
    }
}
