using System;
using System.IO;

namespace pdfCheckApplication
{
    /// <summary>
    /// A report file written a line at a time. Each line is appended to the file as it is written,
    /// so a report that is never closed still holds every line.
    /// </summary>
    class ReportWrite
    {
        private string reportPath;

        public ReportWrite(string path)
        {
            reportPath = path;
        }

        /// <summary>
        /// Appends the line to the report, creating the file where it does not exist.
        /// </summary>
        public void WriteLineToReport(string line)
        {
            File.AppendAllText(reportPath, line + Environment.NewLine);
        }

        public void DeleteReport()
        {
            if (File.Exists(reportPath))
                File.Delete(reportPath);
        }
    }
}
