using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace pdfCheckApplication.Tests
{
    public class ProgramTests
    {
        private static string NewFolder()
        {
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
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(arg => "\"" + arg + "\"")));
            start.UseShellExecute = false;
            start.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                Assert.True(program.WaitForExit(60000));
                Assert.Equal(0, program.ExitCode);
            }
        }

        [Fact]
        public void FolderModeWritesARecordPerDrawingAndTheSignatureSummary()
        {
            string folder = NewFolder();
            string certificate = TestPdf.Certificate("signer.der");
            TestPdf.Write(Path.Combine(folder, "a.pdf"), new[] { TestPdf.Signature(TestPdf.ContHsec, certificate, "20151215100000") });
            TestPdf.Write(Path.Combine(folder, "b.pdf"), new[] { TestPdf.Signature(TestPdf.Reviewer, certificate, "20160310090000") });

            StartProgram(folder);

            foreach (string name in new[] { "a", "b" })
            {
                string[] record = System.IO.File.ReadAllLines(Path.Combine(folder, name + ".TXT"));
                Assert.Equal(4, record.Length);
                Assert.Equal("<?xml version=\"1.0\"?>", record[0]);
                Assert.Equal("<dmsDocRecord>", record[1]);
                Assert.StartsWith("    <Signature>", record[2]);
                Assert.EndsWith("</Signature>", record[2]);
                Assert.Equal("</dmsDocRecord>", record[3]);
            }
            string[] csv = System.IO.File.ReadAllLines(Path.Combine(folder, "Signatures.csv"));
            Assert.Equal(3, csv.Length);
            Assert.StartsWith("FILE, CONTDES,", csv[0]);
            Assert.Contains(Path.Combine(folder, "a.dgn") + ",,,,J.SMITH,12.15.15,,,,,12/6/2015 11:00:00 AM", csv);
            Assert.Contains(Path.Combine(folder, "b.dgn") + ",,,,,,J.SMITH,03.10.16,,,12/6/2015 11:00:00 AM", csv);
            Assert.Equal("SIGNATURES", System.IO.File.ReadLines(Path.Combine(folder, "Signatures.txt")).First());
        }
    }
}
