/*
 * Tests the checker in two ways. StartProgram runs the built executable under mono in a process of
 * its own, with the arguments a user would give. The in-process helpers set Program's static
 * reports (aReport, sReport, cReport) and pdfFile, then call checkDocument, Run, ResolveName or
 * IdentifyField directly. The tests that write files each use a fresh temporary folder, build
 * their PDFs with TestPdf, and assert on the report files read back as lines. The thread culture,
 * the console streams and Program's static fields are shared state, so UseReports and the console
 * redirection must come before the call they serve.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace pdfCheckApplication.Tests
{
    public class ProgramTests
    {
        private static string NewFolder()
        {
            // A GUID in "N" form is 32 hex digits without dashes, which makes each folder name
            // unique so one test's reports do not mix with another's.
            string folder = Path.Combine(Path.GetTempPath(), "pdfCheck-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Starts the built program as a user does, in a US English culture.
        /// </summary>
        private static void StartProgram(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdfCheckApplication.exe");
            // The command line is mono followed by the executable path and each argument, every
            // one wrapped in double quotes and joined by spaces, so a path with spaces stays a
            // single argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(arg => "\"" + arg + "\"")));
            start.UseShellExecute = false;
            // A US English locale makes the child program write dates in the month-first form with
            // AM/PM that the expected rows hold. MONO_IOMAP=all lets Mono accept backslash
            // separators and paths that differ only in case, which the list-mode report path uses.
            start.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                // The program gets 60000 ms to finish and must exit with code 0; a hang or a
                // failure stops the test here, before any report is read.
                Assert.True(program.WaitForExit(60000));
                Assert.Equal(0, program.ExitCode);
            }
        }

        /// <summary>
        /// Points the program's three reports into the folder, as Main does, for a check made in
        /// this process in a US English culture.
        /// </summary>
        private static void UseReports(string folder)
        {
            // The reports write dates through the current culture, so en-US gives the same
            // month-first AM/PM text that the in-process tests expect.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // checkDocument writes to these static fields: record.TXT gets the Signature and
            // Annotation lines, Signatures.txt the signer details, and Signatures.csv one summary
            // row per drawing.
            Program.aReport = new ReportWrite(Path.Combine(folder, "record.TXT"));
            Program.sReport = new ReportWrite(Path.Combine(folder, "Signatures.txt"));
            Program.cReport = new ReportWrite(Path.Combine(folder, "Signatures.csv"));
        }

        private static string[] Lines(string folder, string name)
        {
            return System.IO.File.ReadAllLines(Path.Combine(folder, name));
        }

        /// <summary>
        /// Writes drawing.pdf with the pages given and checks it in this process, as Main does.
        /// Returns the folder that holds the reports.
        /// </summary>
        private static string CheckDocument(params string[][] pages)
        {
            string folder = NewFolder();
            string drawing = Path.Combine(folder, "drawing.pdf");
            TestPdf.Write(drawing, pages);
            UseReports(folder);
            // Disposing the file after the check closes the PdfPig document that it holds open.
            using (org.pdfclown.files.File file = new org.pdfclown.files.File(drawing))
            {
                // checkDocument takes only the Document, so the path reaches it through the static
                // pdfFile. The expected rows name the drawing with .dgn in place of .pdf, so
                // drawing.pdf becomes drawing.dgn.
                Program.pdfFile = file.Path;
                new Program().checkDocument(file.Document);
            }
            return folder;
        }

        /// <summary>
        /// Writes a.pdf, signed at CONTHSEC, and b.pdf, signed at REVIEWER, and returns their CSV rows.
        /// </summary>
        private static string[] WriteTwoDrawings(string folder)
        {
            string certificate = TestPdf.Certificate("signer.der");
            // The two signatures differ in rect and in /M. The rows show each date in two-digit
            // month.day.year form, in a different pair of columns for each rect. The last column
            // is the /ModDate that TestPdf writes.
            TestPdf.Write(Path.Combine(folder, "a.pdf"), new[] { TestPdf.Signature(TestPdf.ContHsec, certificate, "20151215100000") });
            TestPdf.Write(Path.Combine(folder, "b.pdf"), new[] { TestPdf.Signature(TestPdf.Reviewer, certificate, "20160310090000") });
            return new[]
            {
                Path.Combine(folder, "a.dgn") + ",,,,J.SMITH,12.15.15,,,,,12/6/2015 11:00:00 AM",
                Path.Combine(folder, "b.dgn") + ",,,,,,J.SMITH,03.10.16,,,12/6/2015 11:00:00 AM",
            };
        }

        /// <summary>
        /// Asserts that the lines hold the given number of records, one after another.
        /// </summary>
        private static void AssertRecords(string[] lines, int records)
        {
            // Each record is exactly six lines, from the XML declaration to the closing tag, so
            // two records must give twelve lines. The page size line comes from TestPdf's 2384 by
            // 1684 point pages.
            Assert.Equal(records * 6, lines.Length);
            for (int i = 0; i < lines.Length; i += 6)
            {
                Assert.Equal("<?xml version=\"1.0\"?>", lines[i]);
                Assert.Equal("<dmsDocRecord>", lines[i + 1]);
                Assert.StartsWith("    <Signature>", lines[i + 2]);
                Assert.EndsWith("</Signature>", lines[i + 2]);
                Assert.Equal("    <Annotation>OK</Annotation>", lines[i + 3]);
                Assert.Equal("    <PageSize>33.11\"x23.38\"</PageSize>", lines[i + 4]);
                Assert.Equal("</dmsDocRecord>", lines[i + 5]);
            }
        }

        [Fact]
        public void FolderModeWritesARecordPerDrawingAndTheSignatureSummary()
        {
            string folder = NewFolder();
            string[] rows = WriteTwoDrawings(folder);

            // The program runs twice over the same folder. The CSV must still hold one header and
            // one row per drawing (three lines), and each drawing's report one record, so a second
            // run must not add to them.
            StartProgram(folder);
            StartProgram(folder);

            AssertRecords(Lines(folder, "a.TXT"), 1);
            AssertRecords(Lines(folder, "b.TXT"), 1);
            string[] csv = Lines(folder, "Signatures.csv");
            Assert.Equal(3, csv.Length);
            Assert.StartsWith("FILE, CONTDES,", csv[0]);
            // The rows are sorted before they are compared, so the order in which the folder's
            // drawings are processed is not pinned.
            Assert.Equal(rows, csv.Skip(1).OrderBy(row => row));
            Assert.Single(Lines(folder, "Signatures.txt"), line => line == "SIGNATURES");
        }

        [Fact]
        public void ListModeWritesTheRecordsIntoOneReport()
        {
            string folder = NewFolder();
            string[] rows = WriteTwoDrawings(folder);

            // In list mode the first argument is the report path, written here with a backslash,
            // and the rest are the drawings. Both records go into that one report, and the CSV
            // rows are compared unsorted, so they must come in argument order.
            StartProgram(folder + "\\report.xml", Path.Combine(folder, "a.pdf"), Path.Combine(folder, "b.pdf"));

            AssertRecords(Lines(folder, "report.xml"), 2);
            Assert.Equal(rows, Lines(folder, "signatures.csv").Skip(1));
        }

        [Fact]
        public void RunChecksThePathTypedIntoTheCallersReports()
        {
            string folder = NewFolder();
            string drawing = Path.Combine(folder, "c.pdf");
            TestPdf.Write(drawing, new[] { TestPdf.Signature(TestPdf.ContHsec, TestPdf.Certificate("signer.der"), "20151215100000") });
            UseReports(folder);
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // The typed input is the drawing path followed by two empty lines, and the captured
            // console output is searched for Finished! afterwards.
            Console.SetIn(new StringReader(drawing + "\n\n"));

            new Program().Run();

            // Run writes into the reports that UseReports set. The record line and a single CSV
            // row with no header line show that it opens no reports of its own.
            Assert.StartsWith("    <Signature>", Lines(folder, "record.TXT")[0]);
            Assert.Equal(Path.Combine(folder, "c.dgn") + ",,,,J.SMITH,12.15.15,,,,,12/6/2015 11:00:00 AM", Lines(folder, "Signatures.csv").Single());
            Assert.Contains("Finished!", output.ToString());
        }
    
        /// <summary>
        /// The text stops after /P. Each case completes it with a permission number and closes the
        /// TransformParams dictionary, the SigRef dictionary and the array.
        /// </summary>
        private const string SignedDocMdp = " /Reference [ << /Type /SigRef /TransformMethod /DocMDP /TransformParams << /Type /TransformParams /P ";

        /// <summary>
        /// The five cases differ only in certificate and /Reference: DocMDP with /P 3, DocMDP with
        /// /P 2, a UR3 reference, no reference at all, and a certificate from an unrecognised
        /// issuer. Each case expects its own status text.
        /// </summary>
        [Theory]
        [InlineData("signer.der", SignedDocMdp + "3 /V /1.2 >> >> ]", "OK%TIP%p1: John Smith%44 12/5/2015%44 Acme Engineering%44 GlobalSign")]
        [InlineData("signer.der", SignedDocMdp + "2 /V /1.2 >> >> ]",
            "[r]Locked%TIP%ERROR - signature does not allow MarkUp%10p1: John Smith%44 12/5/2015%44 Acme Engineering%44 GlobalSign")]
        [InlineData("signer.der", " /Reference [ << /Type /SigRef /TransformMethod /UR3 >> ]",
            "[r]Not Certified%TIP%ERROR - signature is not certifiedp1: John Smith%44 12/5/2015%44 Acme Engineering%44 GlobalSign")]
        [InlineData("signer.der", "", "[r]Invalid%TIP%INVALID not certified%10p1 John Smith%44 12/5/2015%44 Acme Engineering%44 GlobalSign Test CA")]
        [InlineData("unknown-issuer.der", SignedDocMdp + "3 /V /1.2 >> >> ]",
            "[r]Invalid%TIP%INVALID  p1 John Smith%44 12/5/2015%44 Acme Engineering%44 John Smith (unrecognised Issuer)")]
        public void CheckDocumentJudgesTheSignatureCertificate(string certificate, string reference, string status)
        {
            string folder = CheckDocument(new[] { TestPdf.Signature(TestPdf.ContHsec, TestPdf.Certificate(certificate), more: reference) });

            Assert.Equal("    <Signature>" + status + "</Signature>", Lines(folder, "record.TXT")[0]);
            string drawing = Path.Combine(folder, "drawing.dgn");
            // Whatever the status, the summary row still carries J.SMITH and the signing date
            // taken from /Name and /M. The detail report has two lines, the second naming the
            // signer, date and e-mail and ending with the CONTHSEC position.
            Assert.Equal(drawing + ",,,,J.SMITH,12.05.15,,,,,12/6/2015 11:00:00 AM", Lines(folder, "Signatures.csv").Single());
            string[] detail = Lines(folder, "Signatures.txt");
            Assert.Equal(2, detail.Length);
            Assert.StartsWith(drawing + ",John Smith,12.05.15,john.smith@acme.example,", detail[1]);
            Assert.EndsWith(",CONTHSEC", detail[1]);
        }

        [Fact]
        public void CheckDocumentTakesTheNameAloneFromAShortContents()
        {
            // <3082> is only two bytes, too short to be a certificate (Cert refuses it in a later
            // test), so the status is Not Found. The summary still resolves the signer from /Name,
            // and the detail report is then a lone comma.
            string folder = CheckDocument(new[] { TestPdf.Signature(TestPdf.ContHsec, "<3082>") });

            Assert.Equal("    <Signature>[r]Not Found%TIP%</Signature>", Lines(folder, "record.TXT")[0]);
            Assert.Equal(Path.Combine(folder, "drawing.dgn") + ",,,,J.SMITH,12.05.15,,,,,12/6/2015 11:00:00 AM", Lines(folder, "Signatures.csv").Single());
            Assert.Equal(",", Lines(folder, "Signatures.txt").Single());
        }

        [Fact]
        public void CheckDocumentReportsASignatureInARevisionBlock()
        {
            // A signature whose rect has its midpoint at 1000,23 puts an ERROR REVBLOCK text in
            // the row, ahead of the signer and date.
            string folder = CheckDocument(new[] { TestPdf.Signature("990 13 1010 33", TestPdf.Certificate("signer.der")) });

            Assert.Equal(Path.Combine(folder, "drawing.dgn") + ",,,,,,,,,,ERROR REVBLOCK 0 CONTAINS ELEC SIG , J.SMITH,12.05.15,12/6/2015 11:00:00 AM",
                Lines(folder, "Signatures.csv").Single());
        }

        [Fact]
        public void CheckDocumentListsThePagesWithComments()
        {
            // Page one mixes a link, the signature and a text field, and page two holds a single
            // Text note; the second record line must then report comments rather than OK.
            string folder = CheckDocument(
                new[]
                {
                    "<< /Type /Annot /Subtype /Link /Rect [10 10 20 20] >>",
                    TestPdf.Signature(TestPdf.ContHsec, TestPdf.Certificate("signer.der")),
                    "<< /Type /Annot /Subtype /Widget /FT /Tx /T (Text1) /Rect [30 30 40 40] >>",
                },
                new[] { "<< /Type /Annot /Subtype /Text /Rect [50 50 60 60] >>" });

            Assert.Equal("    <Annotation>[r]Comments%TIP%PDF must be flatttened%10Comments on p1%442</Annotation>",
                Lines(folder, "record.TXT")[1]);
        }

        [Fact]
        public void CheckDocumentFindsADrawingAlreadyStamped()
        {
            // A Square annotation alone on the page, which the stub wraps as Rectangle, makes the
            // Annotation line read Already Stamped.
            string folder = CheckDocument(new[] { "<< /Type /Annot /Subtype /Square /Rect [50 50 60 60] >>" });

            Assert.Equal("    <Annotation>Already Stamped</Annotation>", Lines(folder, "record.TXT")[1]);
        }

        [Fact]
        public void CertReadsTheCertificateFieldsAndRefusesOtherBytes()
        {
            // Cert takes the hex /Contents form, angle brackets included, exactly as
            // TestPdf.Certificate gives it.
            Cert cert = new Cert(TestPdf.Certificate("signer.der"));

            Assert.True(cert.LoadedOk);
            Assert.Equal(new[] { "GlobalSign Test CA", "John Smith", "Acme Engineering", "john.smith@acme.example" },
                new[] { cert.issuerCN, cert.subjectCN, cert.subjectO, cert.subjectE });
            // Names that hold commas come back whole.
            Cert quoted = new Cert(TestPdf.Certificate("quoted-names.der"));
            Assert.Equal(new[] { "Smith, John", "Acme, Inc." }, new[] { quoted.subjectCN, quoted.subjectO });
            Assert.False(new Cert("<3082>").LoadedOk);
        }

        /// <summary>
        /// The surname goes last and the given names become dotted initials, whether the name is
        /// written surname first with a comma or given name first. Smith JA gives J.A.SMITH, a
        /// trailing Jr is dropped, parentheses are ignored and an empty name stays empty.
        /// </summary>
        [Theory]
        [InlineData("Smith, John", "J.SMITH")]
        [InlineData("John Smith", "J.SMITH")]
        [InlineData("John Smith Jr", "J.SMITH")]
        [InlineData("Smith JA", "J.A.SMITH")]
        [InlineData("(John Smith)", "J.SMITH")]
        [InlineData("", "")]
        public void ResolveNameGivesTheInitialAndSurname(string name, string resolved)
        {
            Assert.Equal(resolved, new Program().ResolveName(name));
        }

        /// <summary>
        /// A midpoint maps to a region number; (10,10) lies in none of the regions and gives 0.
        /// </summary>
        [Theory]
        [InlineData(600.0, 58.0, 1)]
        [InlineData(300.0, 10.0, 10)]
        [InlineData(550.0, 30.0, 6)]
        [InlineData(10.0, 10.0, 0)]
        public void IdentifyFieldFindsTheRegionOfAMidpoint(double x, double y, int field)
        {
            Assert.Equal(field, new Program().IdentifyField(x, y));
        }
    }
}
