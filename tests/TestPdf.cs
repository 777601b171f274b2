/*
 * Builds a PDF as ASCII text. Objects 1 to 3 are fixed as the catalog, the page tree and the Info
 * dictionary. Each page then adds a page object followed by its annotation objects, and the text
 * ends with a cross-reference table of byte offsets and a trailer. Signature and Certificate
 * produce the annotation and /Contents text that callers pass into Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace pdfCheckApplication.Tests
{
    /// <summary>
    /// Writes small raw PDFs for the tests: A1 landscape pages (2384 x 1684 pt) holding the
    /// annotation dictionaries given, and an Info dictionary whose /ModDate is 12/6/2015 11:00:00.
    /// </summary>
    static class TestPdf
    {
        /// <summary>
        /// These are /Rect texts that place a signature at two positions on the drawing, the
        /// positions the tests call CONTHSEC and REVIEWER.
        /// </summary>
        public const string ContHsec = "1690 74 1710 94";
        public const string Reviewer = "1590 13 1610 33";

        /// <summary>
        /// The DER certificate in tests/data, as the hex string of a signature's /Contents.
        /// </summary>
        public static string Certificate(string name)
        {
            byte[] der = System.IO.File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name));
            // BitConverter gives pairs such as 30-82 in upper case; dropping the dashes leaves a
            // plain hex string.
            return "<" + BitConverter.ToString(der).Replace("-", "") + ">";
        }

        /// <summary>
        /// A signature widget signed by "Smith, John" at /M D:<paramref name="date"/>.
        /// </summary>
        public static string Signature(string rect, string contents, string date = "20151205100000", string more = "")
        {
            // more is appended inside the /V dictionary after /Contents, so extra entries such as
            // /Reference belong to the signature. The /M date carries a +01'00' offset.
            return "<< /Type /Annot /Subtype /Widget /FT /Sig /T (Signature1) /Rect [" + rect + "] /V << /Type /Sig"
                + " /Name (Smith, John) /M (D:" + date + "+01'00') /Contents " + contents + more + " >> >>";
        }

        public static void Write(string path, params string[][] pages)
        {
            // Slots 0 and 1 are filled after the loop, because the page tree needs the page
            // references first.
            List<string> objects = new List<string> { null, null, "<< /ModDate (D:20151206110000Z) >>" };
            List<string> kids = new List<string>();
            foreach (string[] annotations in pages)
            {
                // Object numbers start at 1, so the next page is Count + 1 and its annotations
                // take the numbers after it. With pages of three annotations and one, page 1 is
                // object 4 with annotations 5 to 7, and page 2 is object 8 with annotation 9.
                int page = objects.Count + 1;
                kids.Add(page + " 0 R");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 2384 1684] /Annots ["
                    + string.Join(" ", annotations.Select((annotation, i) => (page + 1 + i) + " 0 R")) + "] >>");
                objects.AddRange(annotations);
            }
            objects[0] = "<< /Type /Catalog /Pages 2 0 R >>";
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";

            StringBuilder pdf = new StringBuilder("%PDF-1.7\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Offsets are character counts, which equal byte counts because the text is
                // written as one-byte ASCII.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The table counts one more entry than there are objects, for the free object 0, and
            // pads every offset to ten digits as the xref format requires.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R /Info 3 0 R >>\nstartxref\n")
                .Append(xref).Append("\n%%EOF\n");
            System.IO.File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }
    }
}
