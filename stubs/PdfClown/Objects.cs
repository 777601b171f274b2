// Stand-in for the PDF Clown library: the PDF objects that the checks read (org.pdfclown.objects),
// made from the tokens that PdfPig reads from the file. ToString gives each object's text form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;
using UglyToad.PdfPig.Util;

namespace org.pdfclown.objects
{
    public abstract class PdfObject
    {
        // Set on an object that was read as an indirect object.
        internal PdfReference reference;

        public virtual PdfReference Reference
        {
            get { return reference; }
        }

        internal static PdfObject Wrap(IToken token, PdfDocument file)
        {
            switch (token)
            {
                case NameToken name:
                    return new PdfName(name.Data);
                case NumericToken number:
                    return new PdfNumber(number.Double);
                case BooleanToken boolean:
                    return new PdfBoolean(boolean.Data);
                case HexToken hex:
                    return new PdfString("<" + hex.GetHexString().ToLowerInvariant() + ">", hex.Data);
                case StringToken text:
                    DateTimeOffset date;
                    if (text.Data.StartsWith("D:") && DateFormatHelper.TryParseDateTimeOffset(text.Data, out date))
                        return new PdfDate(text.Data, date.DateTime);
                    return new PdfString("(" + text.Data + ")", text.Data);
                case ArrayToken array:
                    return new PdfArray(array.Data.Select(item => Wrap(item, file)).ToList());
                case DictionaryToken dictionary:
                    return new PdfDictionary(dictionary.Data.Select(entry => new KeyValuePair<PdfName, PdfObject>(
                        new PdfName(entry.Key), Wrap(entry.Value, file))).ToList());
                // A stream gives only its dictionary in this stub, so its data is never read,
                // whereas PDF Clown keeps the body as part of a PdfStream object.
                case StreamToken stream:
                    return Wrap(stream.StreamDictionary, file);
                case IndirectReferenceToken reference:
                    return new PdfReference(reference.Data, file);
                default:
                    return null;
            }
        }

        // Follows a reference to its object.
        internal static PdfObject Resolve(PdfObject obj)
        {
            PdfReference reference = obj as PdfReference;
            return reference == null ? obj : reference.Resolve();
        }
    }

    public abstract class PdfObjectWrapper
    {
        protected PdfObjectWrapper(PdfObject baseObject)
        {
            BaseObject = baseObject;
        }

        public PdfObject BaseObject { get; }
    }

    public sealed class PdfReference : PdfObject
    {
        private readonly IndirectReference id;
        private readonly PdfDocument file;

        internal PdfReference(IndirectReference id, PdfDocument file)
        {
            this.id = id;
            this.file = file;
        }

        public override PdfReference Reference
        {
            get { return this; }
        }

        internal PdfObject Resolve()
        {
            PdfObject target = Wrap(file.Structure.GetObject(id).Data, file);
            if (target != null)
                target.reference = this;
            return target;
        }

        public override string ToString()
        {
            return id.ObjectNumber + " " + id.Generation + " R";
        }
    }

    public sealed class PdfName : PdfObject
    {
        public static readonly PdfName Contents = new PdfName("Contents");
        public static readonly PdfName M = new PdfName("M");
        public static readonly PdfName Name = new PdfName("Name");
        public static new readonly PdfName Reference = new PdfName("Reference");
        public static readonly PdfName Type = new PdfName("Type");

        private readonly string value;

        internal PdfName(string value)
        {
            this.value = value;
        }

        public override bool Equals(object obj)
        {
            PdfName other = obj as PdfName;
            return other != null && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value;
        }
    }

    public sealed class PdfDictionary : PdfObject
    {
        // The entries in file order.
        private readonly List<KeyValuePair<PdfName, PdfObject>> entries;

        internal PdfDictionary(List<KeyValuePair<PdfName, PdfObject>> entries)
        {
            this.entries = entries;
        }

        public ICollection<PdfName> Keys
        {
            get { return entries.Select(entry => entry.Key).ToList(); }
        }

        /// <summary>
        /// The value under the key, with a reference followed to its object; null where the key is
        /// missing.
        /// </summary>
        public PdfObject Resolve(PdfName key)
        {
            return Resolve(entries.FirstOrDefault(entry => entry.Key.Equals(key)).Value);
        }

        public override string ToString()
        {
            return "<< " + string.Concat(entries.Select(entry => entry.Key + " " + entry.Value + " ")) + ">>";
        }
    }

    public sealed class PdfArray : PdfObject
    {
        internal readonly List<PdfObject> Items;

        internal PdfArray(List<PdfObject> items)
        {
            Items = items;
        }

        public override string ToString()
        {
            return "[ " + string.Concat(Items.Select(item => item + " ")) + "]";
        }
    }

    public class PdfString : PdfObject
    {
        private readonly string text;

        // The string's text, decoded.
        internal readonly string Value;

        internal PdfString(string text, string value)
        {
            this.text = text;
            Value = value;
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// A literal string that holds a PDF date: its text is the date and time as written, in the
    /// current culture.
    /// </summary>
    public sealed class PdfDate : PdfString
    {
        internal PdfDate(string value, DateTime date) : base("(" + date + ")", value)
        {
        }
    }

    public sealed class PdfNumber : PdfObject
    {
        internal readonly double Value;

        internal PdfNumber(double value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public sealed class PdfBoolean : PdfObject
    {
        private readonly bool value;

        internal PdfBoolean(bool value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value ? "true" : "false";
        }
    }
}
