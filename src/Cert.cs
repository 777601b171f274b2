/*
 * Turns a hex-encoded certificate string into an X.509 certificate and copies its issuer common
 * name, several subject fields and its validity date strings into public fields. The constructor
 * decodes the hex with ParseAsBytes, loads the certificate, then pulls each field out of the
 * distinguished-name text with parseCertData before calling validate. A failure while loading or
 * reading the certificate leaves LoadedOk false instead of throwing.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace pdfCheckApplication
{
    public class Cert
    {
        private bool loadedOk = false;
        private bool valid = false;

        public string issuerCN = "";
        public string subjectCN = "";
        public string subjectO = "";
        public string subjectL = "";
        public string subjectS = "";
        public string subjectC = "";
        public string subjectE = "";
        public string Date1 = "";
        public string Date2 = "";

        public Cert(string rawPdfContentStr)
        {
            // Drops the first character, so the hex digits start at the second character of the
            // input.
            rawPdfContentStr = rawPdfContentStr.Substring(1, rawPdfContentStr.Length - 1);
            byte[] certBytes = ParseAsBytes(rawPdfContentStr);

            try
            {
                X509Certificate cert = new X509Certificate(certBytes, "");
                if (cert != null)
                {
                    issuerCN = parseCertData("CN", cert.Issuer);
                    subjectCN = parseCertData("CN", cert.Subject);
                    // parseCertData keeps a quoted value's opening quote, so it is removed here;
                    // the same is done for O below.
                    if (subjectCN.StartsWith("\""))
                    {
                        subjectCN = subjectCN.Substring(1);
                    }
                    // Only the text before the first plus sign is kept as the common name.
                    if (subjectCN.Contains("+"))
                        subjectCN = subjectCN.Substring(0, subjectCN.IndexOf("+"));
                    subjectO = parseCertData("O", cert.Subject);
                    if (subjectO.StartsWith("\""))
                    {
                        subjectO = subjectO.Substring(1);
                    }
                    subjectL = parseCertData("L", cert.Subject);
                    subjectS = parseCertData("S", cert.Subject);
                    subjectC = parseCertData("C", cert.Subject);
                    subjectE = parseCertData("E", cert.Subject);
                    Date1 = cert.GetEffectiveDateString();
                    Date2 = cert.GetExpirationDateString();
                    // Must follow the issuerCN assignment, since validate reads that field.
                    valid = validate();
                    loadedOk = true;
                }
                else
                    loadedOk = false;
            }
            catch
            {
                loadedOk = false;
            }
        }

        public bool LoadedOk
        {
            get { return loadedOk; }
        }

        public bool Valid
        {
            get { return valid; }
        }

        public bool validate()
        {
            // These are substring matches, so any issuer CN containing one of these names counts
            // as valid.
            if (issuerCN.Contains("Adobe") || issuerCN.Contains("GlobalSign") || issuerCN.Contains("Post.Trust") || issuerCN.Contains("Entrust") ||
                        issuerCN.Contains("Keynectis") || issuerCN.Contains("Symantec"))
            {
                return true;
            }
            else
                return false;
        }

        public string parseCertData(string key, string certData)
        {
            int n = -1;
            int p = -1;
            key = key + "=";
            // The trailing comma lets the last field end like the others. Example: key O on
            // "CN=Foo, O=Bar" finds n=8 and p=13, and returns the 3 characters "Bar".
            certData = certData + ",";
            n = certData.IndexOf(key);
            if (n > -1)
            {
                p = certData.IndexOf(",", n);
                // A quoted value may hold commas: it runs to its closing quote, which is left off.
                if (certData[n + key.Length] == '"')
                    p = certData.IndexOf("\",", n);
                return certData.Substring(n + key.Length, p - n - key.Length);
            }
            else
                return "";
        }

        /// <summary>
        /// Reads two hex digits per byte; with an odd length the last digit is ignored, and a
        /// non-hex pair throws.
        /// </summary>
        private static byte[] ParseAsBytes(string s)
        {
            //s should have an even length
            return Enumerable.Range(0, s.Length / 2)
                .Select(i => byte.Parse(s.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier))
                .ToArray();
        }
    }
}
