/*
 * Checks PDF drawings for electronic signatures, loose comment annotations and page size, and
 * writes the results to three reports. Main reads the command line (either one folder of PDFs, or
 * a report path followed by PDF paths), opens each PDF and calls checkDocument, which runs
 * CheckForSignature, CheckForAnnotations and CheckPageSizes in that order. The static ReportWrite
 * fields are the shared outputs: a per-document XML-style record, a signatures CSV with one row
 * per PDF, and a signatures text file with one line per certificate-bearing signature. These
 * fields must be created before checkDocument runs. CheckForSignature places each first-page
 * signature into a title-block column through IdentifyField and shortens the signer's name with
 * ResolveName.
 */
using System;
using System.Collections.Generic;
using org.pdfclown.documents;
using org.pdfclown.objects;
using org.pdfclown.documents.contents;
using org.pdfclown.documents.contents.colorSpaces;
using org.pdfclown.documents.contents.layers;
using org.pdfclown.documents.contents.tokens;
using org.pdfclown.documents.contents.objects;
using org.pdfclown.documents.contents.xObjects;
using org.pdfclown.documents.interaction.forms;
using org.pdfclown.tokens;
using org.pdfclown.util;
using org.pdfclown.util.parsers;
using org.pdfclown.util.math.geom;
using org.pdfclown.documents.interaction.navigation.document;
using org.pdfclown.documents.interaction.actions;
using org.pdfclown.documents.interaction.annotations;
using org.pdfclown.bytes;
using org.pdfclown.files;
using org.pdfclown.documents.interaction.viewer;
using org.pdfclown.documents.multimedia;

using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using File = org.pdfclown.files.File;

namespace pdfCheckApplication
{
    class Program : pdfCheck
        {
       /// <summary>
       /// Window show codes for ShowWindow. Main passes SW_HIDE so the console stays hidden while
       /// it runs, and errors are reported through message boxes instead.
       /// </summary>
       const int SW_HIDE = 0;
       const int SW_SHOW = 5;
        /// <summary>
        /// Per-document report. Main writes the &lt;?xml&gt; and &lt;dmsDocRecord&gt; wrapper
        /// lines, and the checks write the Signature, Annotation and PageSize lines between them.
        /// In folder mode there is one .TXT file per PDF; in list mode one file holds every PDF's
        /// record.
        /// </summary>
        public static ReportWrite aReport;
        /// <summary>
        /// Signatures CSV. It gets the hCSV header line, then CheckForSignature adds one row per
        /// checked PDF.
        /// </summary>
        public static ReportWrite cReport;
        /// <summary>
        /// Signatures detail file. It starts with a SIGNATURES heading, gets a "," line from
        /// checkDocument for each document, and gets one line from CheckForSignature for each
        /// signature whose contents hold a certificate.
        /// </summary>
        public static ReportWrite sReport;
        /// <summary>
        /// Path of the PDF being checked. CheckForSignature turns it into the .dgn name that starts
        /// its CSV and detail lines.
        /// </summary>
        public static string pdfFile;
        /// <summary>
        /// Slots in CheckForSignature's arReportValues, and the values IdentifyField returns. Slots
        /// 1 to 9 follow the CSV columns after FILE. Slots 10 to 13 are revision-block areas that
        /// only produce errors. Slot 0 means no area matched and is later overwritten with the
        /// modification date.
        /// </summary>
        int iCONTDES = 1;
        int iCONTDRN = 2;
        int iCONTCHK = 3;
        int iCONTHSEC = 4;
        int iCONTDATE = 5;
        int iREVIEWER = 6;
        int iREVIEWDATE = 7;
        int iBHPSIGNED = 8;
        int iBHPDATE = 9;
        int iRev0BELDEVIA = 10;
        int iRev1BELDEVIA = 11;
        int iRev2BELDEVIA = 12;
        int iRev3BELDEVIA = 13;

        /// <summary>
        /// Gets the handle of this process's console window so Main can hide it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Main runs on a single-threaded apartment, which Windows Forms calls such as MessageBox
        /// expect.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // An instance is needed because checkDocument and the checks it calls are instance
            // methods.
            Program pdf = new Program();
            // CSV header. Each row fills FILE through BHPDATE, then the document modification date
            // under PDFTIME. Revision-block errors are appended to the BHPDATE value with their
            // own commas, so they add further cells to the row.
            string hCSV="FILE, CONTDES, CONTDRN, CONTCHK, CONTHSEC, CONTDATE, REVIEWER, REVIEWDATE, BHPSIGNED, BHPDATE,PDFTIME,REVBLOCK";
            IntPtr hWnd;
            hWnd = GetConsoleWindow();
            ShowWindow(hWnd, SW_HIDE);
            // One argument is a folder: every *.pdf directly inside it is checked, and all reports
            // are written into that folder.
            if (args.Length==1)
            {
                string signFile=args[0];
                 // Strips one trailing double quote from the folder argument; a quoted path that
                 // ends in a backslash can arrive with one left over.
                 if (signFile.EndsWith("\""))
                    signFile = signFile.Substring(0, signFile.Length - 1);
                signFile += "\\Signatures.txt";

                sReport = new ReportWrite(signFile);
                sReport.DeleteReport();
                sReport.WriteLineToReport("SIGNATURES");

                string cFile = args[0];
                if (cFile.EndsWith("\""))
                    cFile = cFile.Substring(0, cFile.Length - 1);
                // The PDF list is taken before cFile gets the CSV file name appended. Subfolders
                // are not searched.
                string[] dirlist = Directory.GetFiles(cFile, "*.pdf");
                cFile += "\\Signatures.csv";

                cReport = new ReportWrite(cFile);
                cReport.DeleteReport();

                cReport.WriteLineToReport(hCSV);
                for (int i = 0; i < dirlist.Length; i++)
                {
                    using (File file = new File(dirlist[i]))
                    {
                        Document document = file.Document;
                        string rfn = "";
                        pdfFile = file.Path;
                        // The report name replaces the extension with .TXT, so C:\d\a.pdf becomes
                        // C:\d\a.TXT. A path without a dot past index 1 is used as it stands.
                        if (file.Path.LastIndexOf('.')>1)
                            rfn = file.Path.Substring(0, file.Path.LastIndexOf('.')) + ".TXT";
                        else rfn = file.Path;
                        aReport = new ReportWrite(rfn);
                        aReport.DeleteReport();
                        aReport.WriteLineToReport("<?xml version=\"1.0\"?>");
                        aReport.WriteLineToReport("<dmsDocRecord>");
                        // Writes the Signature, Annotation and PageSize lines for this PDF between
                        // the dmsDocRecord wrapper lines.
                        pdf.checkDocument(document);
                        aReport.WriteLineToReport("</dmsDocRecord>");
                    }
                }
            }
            else if (args.Length > 1)
            {
                string cFile;
                // The signatures files go in the folder of the report file, found up to its last
                // backslash.
                if (args[0].LastIndexOf('\\') > 1)
                    cFile = args[0].Substring(0, args[0].LastIndexOf('\\'));
                else cFile = "?'????";

                // A missing folder stops the run before any report file is touched.
                if (!Directory.Exists(cFile))
                {
                    System.Windows.Forms.MessageBox.Show("Valridor Error, interim report file folder is missing \n" + args[0]);
                    return;
                }

                sReport = new ReportWrite(cFile +"\\signatures.txt");
                sReport.DeleteReport();

                sReport.WriteLineToReport("SIGNATURES");

                cReport = new ReportWrite(cFile + "\\signatures.csv");
                cReport.DeleteReport();
                cReport.WriteLineToReport(hCSV);

                // In this mode every PDF writes into this single report, each as its own
                // dmsDocRecord block.
                aReport = new ReportWrite(args[0]);
                aReport.DeleteReport();

                for (int fn = 1; fn < args.Length; fn++)
                {
                    // A missing PDF ends the whole run. Later PDFs are not checked, and the
                    // reports keep whatever was already written.
                    if (!System.IO.File.Exists(args[fn]))
                    {
                        System.Windows.Forms.MessageBox.Show("Valridor Error, input file cannot be opened \n" + args[fn]);
                        return;
                    }
                    using (File file = new File(args[fn]))
                    {
                        Document document = file.Document;
                        pdfFile = file.Path;
                        aReport.WriteLineToReport("<?xml version=\"1.0\"?>");
                        aReport.WriteLineToReport("<dmsDocRecord>");
                        pdf.checkDocument(document);
                        aReport.WriteLineToReport("</dmsDocRecord>");
                    }
                }
            }
            else {
                // With no arguments there is nothing to check, so only a message is shown.
                System.Windows.Forms.MessageBox.Show("Valridor Error, report file folder is not specified \n");

            }
        }
        /// <summary>
        /// Checks one PDF chosen through PromptFileChoice, then waits for Enter before returning.
        /// </summary>
        public override void Run()
        {
            string filePath = PromptFileChoice("Please select a PDF file");
            // Instantiate the PDF file!
            using (File file = new File(filePath))
            {
                Document document = file.Document;
                pdfFile = file.Path;
                checkDocument(document);
                Console.WriteLine("Finished!");
            }
            Console.ReadLine();                
        }

        /// <summary>
        /// Runs the three checks for one document in order, after writing a "," line to the detail
        /// file. If a check throws, the exception is printed to the console and the remaining
        /// checks for that document are skipped, so its record can lack lines.
        /// </summary>
        public void checkDocument(Document document)
        {
            try
            {
                sReport.WriteLineToReport(",");
                bool sigFound = CheckForSignature(document);
                CheckForAnnotations(document);
                CheckPageSizes(document);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Maps a point to a title-block area by testing fixed rectangles in order and returning
        /// the index of the first one that contains it, or 0 if none does. The coordinates are in
        /// the units CheckForSignature passes: millimetres, with Y taken as 596 minus the height.
        /// Bounds are strict, so a point on an edge belongs to neither neighbour. For example,
        /// (600, 54) misses both CONTDES and CONTDRN and returns 0, while (600, 50) returns
        /// iCONTDRN.
        /// </summary>
        public int IdentifyField (double x, double y)
            {
            string[] lbl = {"ZERO","CONTDES" ,"CONTDRN" ,"CONTCHK" ,"CONTHSEC" ,"CONTDATE" ,"REVIEWER",
                            "REVIEWDATE" ,"BHPSIGNED" ,"BHPDATE","","","","","","","",""};

           double totalWidth = 640.0;
           
          double left = 550.0;
          double bottom = 54.0;
           double right = totalWidth;
           double top = 63.0;
           //CONTDES
           if (x > left && x < right && y < top && y > bottom)
               return iCONTDES;

           //CONTDRN
           left = 550.0;
           bottom = 47.0;
           right = totalWidth;
           top = 54.0;
           if (x > left && x < right && y < top && y > bottom)
               return iCONTDRN;

           //CONTCHK
           left = 550.0;
           bottom = 40.0;
           right = totalWidth;
           top = 47.0;
           if (x > left && x < right && y < top && y > bottom)
               return iCONTCHK;

           //CONTHSEC
           left = 550.0;
           bottom = 26.0;
           right = totalWidth;
           top = 40.0;
           if (x > left && x < right && y < top && y > bottom)
               return iCONTHSEC;

           //REVIEWER
           left = 510.0;
           bottom = 0.0;
           right = 597.1;
           top = 67.0;
           if (x > left && x < right && y < top && y > bottom)
               return iREVIEWER;

           //BELDEVIA
           left = 400.0;
           bottom = 0.0;
           right = 512.0;
           top = 67;
           if (x > left && x < right && y < top && y > bottom)
               return iBHPSIGNED;

            //block0
            left = 276.0;
            bottom = 0.0;
            right = 400.0;
            top = 25.0;
            if (x > left && x < right && y < top && y > bottom)
                return iRev0BELDEVIA;

            left = 276.0;
            bottom = 0.0;
            right = 400.0;
            top = 37.0;
            if (x > left && x < right && y < top && y > bottom)
                return iRev1BELDEVIA;

            left = 276.0;
            bottom = 00.0;
            right = 400.0;
            top = 49.0;
            if (x > left && x < right && y < top && y > bottom)
                return iRev2BELDEVIA;

            left = 276.0;
            bottom = 00.0;
            right = 400.0;
            top = 181.0;
            if (x > left && x < right && y < top && y > bottom)
                return iRev3BELDEVIA;

            // With no match the caller stores the name in slot 0, which is later overwritten by
            // the modification date, so that name is dropped.
            return 0;

            }


        /// <summary>
        /// Turns a signer name into an initial, a dot and an upper-cased surname, choosing the
        /// surname from commas, spaces, single letters and dots. Traced through the code, Smith,
        /// John gives J.SMITH, John A Smith gives J.SMITH, Smith JA gives J.A.SMITH, John Smith
        /// gives J.SMITH, and a single word such as Smith gives S.SMITH.
        /// </summary>
        public string ResolveName(string inPutName)
            {
            string outputName;
            string iPN=inPutName;
            
                // An empty name returns at once, before any character is indexed.
                if (iPN=="")
                    return "";

                // Only the first "(" and the first ")" are removed.
                if (iPN.Contains("(") )
                    iPN = iPN.Remove(iPN.IndexOf("("),1);

                if (iPN.Contains(")") )
                    iPN = iPN.Remove(iPN.IndexOf(")"),1);

            // lastComma ends up as the index where the surname starts, and lastSpc as the index
            // where it ends. Both stay 0 until a comma or space sets them.
            int i;
            int lastSpc=0;
            int lastComma=0;
            for (i=0;i<iPN.Length;i++)
            {
                // A comma marks surname-first order. The initial is the first character after the
                // comma and one optional space. For Smith, John the comma is at 5, i moves to 7,
                // and the result is J plus . plus SMITH.
                if (iPN[i]==',') //Smith, blah
                {
                    lastComma=i;
                    i++;
                    if (iPN[i]==' ')
                        i++;

                    outputName =iPN.Substring(i, 1).ToUpper();
                    outputName +=".";
                    outputName +=iPN.Substring(0, lastComma).ToUpper();
                    return outputName;

                }

                if (iPN[i]==' ') //check for two names
                { //lastComma not yet selected so this is true initially
                    // At the first space the surname is assumed to start at the next word, unless
                    // the tests below move it.
                    if (lastComma==0)
                    {
                        lastComma=i+1;
                             if (iPN.Length > (i + 2) )
                             {  //three characters.

                                // If the next word is a single letter, it is taken as a middle
                                // initial and the surname starts after it. For John A Smith: space
                                // at 4, index 6 is a space, so lastComma becomes 7 and the loop's
                                // increment resumes at 8.
                                if (iPN[i+2]==' ')
                                { //is choice between two middle names or one first name.
                                    i= i+3;
                                    lastComma=i;
                                    continue;
                                }
                                // If the second word is exactly two characters and ends the
                                // string, the name is read as surname then two initials. Smith JA
                                // gives J.A.SMITH.
                                if (iPN.Length == (i + 3))
                                { //just two names , so to initial + larger lastnames.
                                    outputName =iPN.Substring(lastComma, 1).ToUpper();
                                    outputName +=".";
                                    outputName +=iPN.Substring(lastComma+1, 1).ToUpper();
                                    outputName +=".";
                                    outputName +=iPN.Substring(0, lastComma-1).ToUpper();
                                    return outputName;
                                }
                                // If the character three past the space is a dot, the surname
                                // start moves to four past the space.
                                if (iPN.Length >(i + 4))
                                if (iPN[i+3]=='.')
                                    { //one name  next name is mid initial
                                        lastComma=i+4;
                                    }
                              }
                    }
                    else
                    {
                       // A later space ends the surname. Only the first such space is kept, so
                       // John Smith Jr still gives J.SMITH.
                       if (lastSpc==0)
                       {
                           lastSpc=i;
                       }
                    
                    }
                }
            }
            // With no ending space the surname runs to the end of the string. For John Smith,
            // lastComma is 5 and lastSpc is 10, giving SMITH. With no space at all lastComma stays
            // 0, so the whole string becomes the surname.
            if (lastSpc==0)
                lastSpc=i;
            outputName =iPN.Substring(0, 1).ToUpper();
            outputName +=".";
            outputName +=iPN.Substring(lastComma,lastSpc-lastComma).ToUpper(); //the last name
            return outputName;

            }


        /// <summary>
        /// Reads the signature fields on the first page only, fills one CSV row and writes the
        /// Signature report line. It returns false when a certificate-bearing signature is invalid,
        /// locked against markup or not certified. status starts as [r]Not Found and becomes OK on
        /// the first valid signature, unless an error status has already replaced it.
        /// </summary>
        public bool CheckForSignature(Document document)
        {
            bool result = true;
            int gotSig = 0;
            string status="[r]Not Found";
            string signatureStatus="";
            Page page = document.Pages[0];
            string SigDate="";
            string sigDatum = "";

            // Indexed by IdentifyField results. Only slots 0 to 13 are ever written.
            string[] arReportValues = {"","","","","",
                                    "","","","","", "","" ,"" ,"" ,"" ,"" ,"" ,"" ,"","",
                                    "","","",""};
            string outputFile = pdfFile;
            // C:\d\a.pdf becomes C:\d\a.dgn. A path of four characters or fewer is kept unchanged.
            if (outputFile.Length>4)
                outputFile = outputFile.Substring(0, outputFile.Length - 4)+".dgn";

            for (int counter = 0; counter < page.Annotations.Count; counter++)
            {
                Annotation annotation = page.Annotations[counter];
                string type = annotation.GetType().Name;
                // A non-null Field means the annotation belongs to a form field. Only fields whose
                // name contains Signature are read here.
                Field field = Field.Wrap(page.Annotations[counter].BaseObject.Reference);
                if (field != null)
                {
                    if (field.Name.Contains("Signature") )
                    {
                        // The field value is the signature dictionary. A null value (an unsigned
                        // field) is skipped.
                        PdfDictionary t = (PdfDictionary)field.Value;
                        if (t != null)
                        {
                            // The /M text loses its first character and is cut at the first space.
                            // With no space, or a space at the very start, the first 9 characters
                            // are kept.
                            string sigDate = t.Resolve(PdfName.M).ToString().Substring(1);
                            int ij = sigDate.IndexOf(" ");
                            if (ij <=0)
                                ij = 9;
                            sigDate = sigDate.Substring(0, ij);
                            string sigName;
                            if (t.Keys.Contains(PdfName.Name))
                            {
                                sigName = t.Resolve(PdfName.Name).ToString();
                                // Strips enclosing parentheses. If the closing one is missing,
                                // only the opening one is dropped.
                                if (sigName[0] == '(')
                                {
                                    if (sigName[sigName.Length - 1] == ')')
                                        sigName = sigName.Substring(1, sigName.Length - 2);
                                    else
                                        sigName = sigName.Substring(1, sigName.Length - 1);
                                }
                            }
                            else
                            {
                                // With no /Name the placeholder goes through ResolveName and
                                // becomes X.XXXX.
                                sigName = "XXXX";
                            }

                            string resolvedName = ResolveName(sigName);

                            // Only dictionaries that carry /Type are counted; others leave no
                            // trace in any report.
                            if ( t.Keys.Contains(PdfName.Type))
                            {
                                string sigContents =t.Resolve(PdfName.Contents).ToString();
                                // Contents under 90 characters hold no certificate: the name
                                // comes only from /Name, and no line goes to the signatures
                                // detail file. Longer ones are read with Cert.
                                if (sigContents.Length <  90)
                                {
                                    //date
                                    if (sigDate[1] == '/')
                                        sigDatum = "0" + sigDate;
                                    else
                                        sigDatum = sigDate;

                                    // Pads the month and day to two digits, keeps two digits of
                                    // the year and switches to dots. 3/5/2021 becomes 03/5/2021,
                                    // then 03/05/21, then 03.05.21. 12/15/2021 becomes 12/15/21,
                                    // then 12.15.21.
                                    if (sigDatum[4] == '/')
                                        sigDatum = sigDatum.Substring(0, 3) + "0" + sigDatum.Substring(3, 2) + sigDatum.Substring(7, 2);
                                    else
                                        sigDatum = sigDatum.Substring(0, 6) + sigDatum.Substring(8, 2);
                                    sigDatum = sigDatum.Substring(0, 2) + "." + sigDatum.Substring(3, 2) + "." + sigDatum.Substring(6, 2);

                                    string[] arLabels = {"","CONTDES" ,"CONTDRN" ,"CONTCHK" ,"CONTHSEC" ,"CONTDATE" ,"REVIEWER",
                                    "REVIEWDATE" ,"BHPSIGNED" ,"BHPDATE","","ERR1","","","","" };
                                // Takes the midpoint of the annotation box and converts it from
                                // points to millimetres. A box from 1560 to 1640 has its middle at
                                // 1600 points, which is 564.4 mm. Y is then flipped as 596 minus
                                // its millimetre value.
                                double midPointX = (page.Annotations[counter].Box.Left + page.Annotations[counter].Box.Right) / 2.0;
                                midPointX = midPointX / 72.0 * 25.4;
                                double midPointY = (page.Annotations[counter].Box.Bottom +page.Annotations[counter].Box.Top) / 2.0;
                                midPointY = 596.0-midPointY / 72.0 * 25.4;
                                int wFld = IdentifyField(midPointX, midPointY);
                                // A later signature in the same area overwrites an earlier one.
                                arReportValues[wFld] = resolvedName.ToUpper();
                                // Only these three areas have a paired date column, and the
                                // signature date fills it.
                                if (wFld==iCONTHSEC)
                                    arReportValues[iCONTDATE] = sigDatum;
                                if (wFld==iREVIEWER)
                                    arReportValues[iREVIEWDATE] = sigDatum;
                                if (wFld==iBHPSIGNED)
                                    arReportValues[iBHPDATE] = sigDatum;

                                // Holds the date of the last signature processed; the
                                // revision-block error text uses it.
                                SigDate = sigDatum;
                                }
                                else { 
                                    // Contents of 90 characters or more are parsed by Cert. Its
                                    // subject, issuer and Valid flag drive the detail line, the
                                    // legend and the status.
                                    Cert c = new Cert(sigContents);
                                    string issuer = c.issuerCN;
                                    // The issuer is cut to its first word. If it has no space, the
                                    // first 9 characters are kept.
                                    int iof = issuer.IndexOf(" ");
                                    string subjectCN;
                                    subjectCN = c.subjectCN;
                                    int subjectCNi = c.subjectCN.IndexOf(" ");
                                    if (subjectCNi>0)
                                        subjectCN =  c.subjectCN.Substring(0,1)+"." + c.subjectCN.Substring(subjectCNi+1, c.subjectCN.Length-subjectCNi-1);

                                    // The CSV column takes the name ResolveName built from /Name.
                                    // The certificate subject still goes to the detail line and
                                    // the legend.
                                    subjectCN = resolvedName;

                                    if (iof <= 0)
                                        iof = 9;
                                    issuer = issuer.Substring(0, iof);

                                    //date
                                    if (sigDate[1] == '/')
                                        sigDatum = "0" + sigDate;
                                    else
                                        sigDatum = sigDate;

                                    if (sigDatum[4] == '/')
                                        sigDatum = sigDatum.Substring(0, 3) + "0" + sigDatum.Substring(3, 2) + sigDatum.Substring(7, 2);
                                    else
                                        sigDatum = sigDatum.Substring(0, 6) + sigDatum.Substring(8, 2);
                                    sigDatum = sigDatum.Substring(0, 2) + "." + sigDatum.Substring(3, 2) + "." + sigDatum.Substring(6, 2);

                                // arLabels turns the area index into the label at the end of the
                                // detail line. Indexes 10, 12 and 13 give empty labels and 11
                                // gives ERR1.
                                string[] arLabels = {"","CONTDES" ,"CONTDRN" ,"CONTCHK" ,"CONTHSEC" ,"CONTDATE" ,"REVIEWER",
                                "REVIEWDATE" ,"BHPSIGNED" ,"BHPDATE","","ERR1","","","","" };
                                double midPointX = (page.Annotations[counter].Box.Left + page.Annotations[counter].Box.Right) / 2.0;
                                midPointX=midPointX/72.0*25.4;
                                double midPointY = (page.Annotations[counter].Box.Bottom +page.Annotations[counter].Box.Top) / 2.0;
                                midPointY=596.0-midPointY/72.0*25.4;

                                int wFld =IdentifyField(midPointX, midPointY);

                                    arReportValues[wFld] = subjectCN.ToUpper();
                                if (wFld==iCONTHSEC)
                                    arReportValues[iCONTDATE] = sigDatum;
                                if (wFld==iREVIEWER)
                                    arReportValues[iREVIEWDATE] = sigDatum;
                                  if (wFld==iBHPSIGNED)
                                    arReportValues[iBHPDATE] = sigDatum;
                                // In the BHPSIGNED column, one fixed surname is replaced by a
                                // fixed initialed form.
                                if (wFld==iBHPSIGNED)
                                {
                                    if ( subjectCN.ToUpper()=="DOE")
                                        arReportValues[wFld] = "J.DOE";
                                }

                                SigDate = sigDatum;

                                    // One detail line per certificate signature: .dgn name,
                                    // subject CN, date, email, issuer CN, millimetre X and Y, and
                                    // area label.
                                    sReport.WriteLineToReport(outputFile + "," + c.subjectCN + "," + sigDatum + "," + c.subjectE + "," + c.issuerCN + "," + midPointX.ToString() +
                                        "," + midPointY.ToString() + "," + arLabels[wFld]);
                                    // Describes this signature and is appended to signatureStatus.
                                    // The %44 and %10 markers are written literally into the
                                    // report text.
                                    string legend = "p" + page.Number.ToString() + ": " + c.subjectCN + "%44 " + sigDate + "%44 " +
                                                         c.subjectO + "%44 " + issuer;

                                    if (gotSig > 1)
                                        legend = "p" + page.Number.ToString() + ": " + c.subjectCN + "%44 " + sigDate + "%44 " +
                                                     c.subjectO + "%44 " + issuer;

                                    // A valid certificate increments gotSig. status moves from Not
                                    // Found to OK only if no error status was set before.
                                    if (c.Valid)
                                    {

                                        gotSig++;
                                        if (status == "[r]Not Found")
                                            status = "OK";
                                        // /Reference is matched as text. The P 3 TransformParams
                                        // forms, or text ending in 0 R ], are accepted. Any other
                                        // TransformParams means markup is locked, and anything
                                        // else means not certified. Both of those set result to
                                        // false.
                                        if (t.Keys.Contains(PdfName.Reference))
                                        {
                                            string rr = t.Resolve(PdfName.Reference).ToString();
                                            if (rr.Contains("TransformParams P 3") || rr.EndsWith(" 0 R ]") || rr.Contains("P 3 Type TransformParams"))
                                            {
                                                signatureStatus = signatureStatus + legend;
                                            }
                                            else if (rr.Contains("TransformParams"))
                                            {
                                                status = "[r]Locked";
                                                signatureStatus = signatureStatus + "ERROR - signature does not allow MarkUp%10" + legend;
                                                result = false;
                                            }
                                            else
                                            {
                                                status = "[r]Not Certified";
                                                signatureStatus = signatureStatus + "ERROR - signature is not certified" + legend;
                                                result = false;
                                            }
                                        }
                                        else
                                        {

                                            // A valid signature without /Reference is marked
                                            // Invalid when it is the first valid one. Later ones
                                            // are numbered instead: the second prefixes 1. to the
                                            // text so far, and each later one adds a new numbered
                                            // entry.
                                            if (gotSig == 1)
                                            {
                                                legend = "INVALID not certified%10p" + page.Number.ToString() + " " + c.subjectCN + "%44 " + sigDate + "%44 " +
                                                                 c.subjectO + "%44 " + c.issuerCN;
                                                
                                                status = "[r]Invalid";
                                                result = false;
                                                signatureStatus += legend;


                                            }
                                            else
                                            {
                                                if (gotSig == 2)
                                                    signatureStatus = "1. " + signatureStatus + "%102. " + legend;
                                                else
                                                    signatureStatus = signatureStatus + "%10" + gotSig.ToString() + ". " + legend;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // For an invalid certificate, when more than one valid
                                        // signature is already counted the legend is just appended
                                        // after AND. Otherwise the whole status becomes Invalid
                                        // with an unrecognised Issuer note and result turns false.
                                        if (gotSig > 1)
                                            signatureStatus = signatureStatus + "AND " + legend;
                                        else
                                        {
                                            legend = " p" + page.Number.ToString() + " " + c.subjectCN + "%44 " + sigDate + "%44 " +
                                                             c.subjectO + "%44 " + c.issuerCN;
                                            signatureStatus += legend;
                                            signatureStatus = "INVALID " + signatureStatus + " (unrecognised Issuer)";
                                            status = "[r]Invalid";
                                            result = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // With two or more valid signatures, a [sN] count marker is appended, for example
            // [s3].
            if (gotSig >= 2)
                signatureStatus = signatureStatus + "[s" + gotSig.ToString() + "]";

            aReport.WriteLineToReport("    <Signature>" + status + "%TIP%" + signatureStatus + "</Signature>");


            arReportValues[0] = "";
            // Slot 0 now holds the modification date, replacing any name from a signature that
            // matched no area.
            arReportValues[0] += document.Information.ModificationDate.ToString();

            // A signature inside a revision-block area is an error. Its text is appended to the
            // BHPDATE value with the name and SigDate, which is the date of the last signature
            // processed, not necessarily this one.
            if (arReportValues[iRev0BELDEVIA] != "")
                arReportValues[iBHPDATE] = arReportValues[iBHPDATE] + ",ERROR REVBLOCK 0 CONTAINS ELEC SIG , " + arReportValues[iRev0BELDEVIA] + ","+SigDate;
            if (arReportValues[iRev1BELDEVIA] != "")
                arReportValues[iBHPDATE] = arReportValues[iBHPDATE] + ",ERROR REVBLOCK 1 CONTAINS ELEC SIG , " + arReportValues[iRev1BELDEVIA] + ","+SigDate;
            if (arReportValues[iRev2BELDEVIA] != "")
                arReportValues[iBHPDATE] = arReportValues[iBHPDATE] + ",ERROR REVBLOCK 2 CONTAINS ELEC SIG , " + arReportValues[iRev2BELDEVIA] + ","+SigDate;
            if (arReportValues[iRev3BELDEVIA] != "")
                arReportValues[iBHPDATE] = arReportValues[iBHPDATE] + ",ERROR REVBLOCK 3 CONTAINS ELEC SIG , " + arReportValues[iRev3BELDEVIA] + ","+SigDate;


            // The row is the .dgn name, the nine title-block values and the modification date.
            cReport.WriteLineToReport(outputFile + "," + arReportValues[iCONTDES] + "," + arReportValues[iCONTDRN] + "," + arReportValues[iCONTCHK]
                +"," + arReportValues[iCONTHSEC] + "," + arReportValues[iCONTDATE] + "," + arReportValues[iREVIEWER] 
                + "," + arReportValues[iREVIEWDATE] + "," + arReportValues[iBHPSIGNED]  + "," + arReportValues[iBHPDATE] 
                + "," + arReportValues[0] );

            return result;
        }

        /// <summary>
        /// Flags every annotation other than signature fields and links, on all pages, and writes
        /// one Annotation line listing their page numbers. Returns false if anything was flagged. A
        /// Stamp or Rectangle annotation ends the check at once with an Already Stamped line
        /// instead.
        /// </summary>
        public bool CheckForAnnotations(Document document)
        {
            string annotationFailures = "";
            string annotationStatus = "OK";
            bool result = true;
            foreach (Page page in document.Pages)
            {
                //iterate through annotations
                for (int counter = 0; counter < page.Annotations.Count; counter++)
                {
                    Annotation annotation = page.Annotations[counter];
                    Field field = Field.Wrap(page.Annotations[counter].BaseObject.Reference);
                    if (field != null)
                    {
                        string type = page.Annotations[counter].GetType().Name;
                        if (field.Name.Contains("Signature"))
                        {

                        }
                        else
                        {
                            // After recording the page, counter jumps past the end. A
                            // non-signature field therefore lists its page once, and the rest of
                            // that page's annotations are not examined.
                            if (annotationFailures.Length > 0)
                                annotationFailures = annotationFailures + "%44" + page.Number.ToString();
                            else
                                annotationFailures = page.Number.ToString();

                            counter = page.Annotations.Count;
                            // The message replaces the status only while it is still OK, that is,
                            // shorter than 5 characters.
                            if (annotationStatus.Length < 5)
                            {
                                annotationStatus = "[r]Comments%TIP%PDF" + " must be flatttened%10Comments on p";
                            }

                            result = false;

                        }
                    }
                    else
                    {
                        // The type is the runtime class name of the annotation object, so Link,
                        // Stamp and Rectangle are matched against those class names.
                        string type = page.Annotations[counter].GetType().Name;
                        if (type.Contains("Link"))
                        {

                        }
                        else
                        {

                            if (page.Annotations[counter] != null)
                            {
                                // Returns the result found so far and writes only Already Stamped,
                                // so page numbers gathered before this point are not reported.
                                if (type == "Stamp" || type == "Rectangle")
                                {
                                    aReport.WriteLineToReport("    <Annotation>Already Stamped</Annotation>");
                                    return result;
                                }
                                // The message is longer than 20 characters, so it is set once and
                                // kept.
                                if (annotationStatus.Length < 20)
                                {
                                    annotationStatus = "[r]Comments%TIP%PDF" + " must be flatttened%10Comments on p";
                                }
                                // Each flagged annotation adds its page. A page with two comments
                                // followed by page 3 gives 2%442%443.
                                if (annotationFailures.Length > 0)
                                    annotationFailures = annotationFailures + "%44" + page.Number.ToString();
                                else
                                    annotationFailures = page.Number.ToString();

                                result = false;
                            }
                        }
                    }
                }
            }
            // The page list is cut to 170 characters followed by ...etc.
            if (annotationFailures.Length > 170 && !annotationFailures.Contains("...etc"))
            {
                annotationFailures = annotationFailures.Substring(0, 170) + " ...etc";
            }
            aReport.WriteLineToReport("    <Annotation>" + annotationStatus + annotationFailures + "</Annotation>");
            return result;
        }

        /// <summary>
        /// Reports the page size in inches as W"xH". The loop overwrites pageSize for each page, so
        /// the last page's size is the one written. Returns true.
        /// </summary>
        public bool CheckPageSizes(Document document)
        {

            double maxHeight = 0;
            double maxWidth = 0;
            string pageSize = "OK";
            string errors = "";
            bool pageSizeCheck = true;

            foreach (Page page in document.Pages)
            {
                maxWidth = page.Size.Width / 72;
                // Truncates rather than rounds: 1190.55 points is 16.535 inches, written as 16.53.
                // 612 by 792 points gives 8.5"x11".
                maxWidth = (int)(maxWidth * 100.0) / 100.0;

                maxHeight = page.Size.Height / 72;
                maxHeight = (int)(maxHeight * 100.0) / 100.0;

                pageSize = maxWidth.ToString() + "\"x" + maxHeight.ToString() + "\"";

            }

            // pageSize still holds OK only when the document has no pages; it is then written as
            // 0"x0".
            if (pageSize.Contains("OK"))
                pageSize = maxWidth.ToString() + "\"x" + maxHeight.ToString() + "\"";

            if (errors.Length > 170 && !errors.Contains("...etc"))
                errors = errors.Substring(0, 170) + " ...etc";

            aReport.WriteLineToReport("    <PageSize>" + pageSize + errors + "</PageSize>");

            return pageSizeCheck;
        }


        /// <summary>
        /// Walks a content stream level by level and reports whether any XObject's box falls in one
        /// of several fixed regions, measured in inches as the box divided by 72. foundSig is
        /// carried through the recursion and is only ever set to true, so one hit is kept to the
        /// end.
        /// </summary>
        private bool doCheckForStamp(ContentScanner level, Page page, bool foundSig)
        {
            try
            {
                // A null level, such as a missing child level, returns the flag unchanged.
                if (level == null)
                {
                    return foundSig;
                }

                while (level.MoveNext())
                {
                    ContentObject content = level.Current;
                    // Containers are scanned by recursing into their child level, and the result
                    // is carried forward.
                    if (content is ContainerObject)
                    {
                        foundSig = doCheckForStamp(level.ChildLevel, page, foundSig);
                    }

                    else
                    {
                        ContentScanner.GraphicsObjectWrapper objectWrapper = level.CurrentWrapper;
                        // Content without a graphics wrapper cannot be located and is skipped.
                        if (objectWrapper is null)
                        {
                            continue;
                        }

                        //iterate through objects
                        SizeF? pos;

                        if (objectWrapper is ContentScanner.XObjectWrapper)
                        {
                            ContentScanner.XObjectWrapper xObjectWrapper = (ContentScanner.XObjectWrapper)objectWrapper;
                            // Box edges are converted from points to inches for the region tests
                            // below.
                            double left = objectWrapper.Box.Value.Left / 72.0;
                            double right = objectWrapper.Box.Value.Right / 72.0;
                            double top = objectWrapper.Box.Value.Top / 72.0;
                            double bottom = objectWrapper.Box.Value.Bottom / 72.0;

                            //identify signatures
                            const double TOP_SIG = 3.0;
                            const double BOT_SIG = 6.0;
                            if (left > 0.0 && right < 1.0 && top > TOP_SIG && bottom < BOT_SIG)
                            {
                                foundSig = true;
                            }

                            if (left > 14.5 && right < 25.0 && top > 19.0 && bottom < 30.0)
                            {
                                foundSig = true;
                            }

                            if (left < 1 & right < 2 &&
                                   top > 12 && top < 22 &&
                                   bottom > 12 && bottom < 22)
                            {
                                //probably a watermark
                            }

                            if (left > 0.0 && right < 1.0 && top > TOP_SIG && bottom < BOT_SIG)
                            {
                                foundSig = true;
                            }

                            if (left > 0.0 && right <= 1.0 && top> 32.0)
                            {
                                foundSig = true;
                            }

                            // Image and form XObjects each have their own extra regions on top of
                            // the shared ones.
                            if (xObjectWrapper.XObject is ImageXObject)
                            {
                                if (left > 17.0 && right < 25.0 && top > 19.0 && bottom < 30.0)
                                {
                                    foundSig = true;
                                }
                                pos = xObjectWrapper.XObject.Size;
                            }
                            else if (xObjectWrapper.XObject is FormXObject)
                            {
                                if (left > 21.5 && right < 25.0 && top > 19.2 && bottom < 30.0)
                                {
                                    foundSig = true;
                                }

                                if (left > 10.0 && right < 25.0 && top > 0.0 && bottom < 2.5)
                                {
                                    foundSig = true;
                                }

                                // For a form whose box starts beyond 1402 by 2190 points, its size
                                // is transformed by the form matrix and added to the box origin to
                                // get its far corner. The region matches when that corner's width
                                // is under 1965 and its height is over 1425.
                                if (objectWrapper.Box.Value.Left > 1402 && objectWrapper.Box.Value.Bottom > 2190)
                                {
                                    float width = 0;
                                    float height = 0;
                                    PointF point = new PointF(xObjectWrapper.XObject.Size.Width, xObjectWrapper.XObject.Size.Height);

                                    PointF[] mP = { point };
                                    Matrix m = xObjectWrapper.XObject.Matrix;
                                    m.TransformPoints(mP);

                                    width = objectWrapper.Box.Value.Left + mP[0].X;
                                    height = objectWrapper.Box.Value.Bottom + mP[0].Y;

                                    if (width < 1965 && height > 1425)
                                    {
                                        foundSig = true;
                                    }
                                }
                            }
                        }
                    }
                }
                return foundSig;
            }
            catch (Exception e)
            {
                // An exception ends the scan of this level. The flag found so far is still
                // returned, and an outer level keeps scanning.
                Console.WriteLine(e);
                return foundSig;
            }
        }
        }
    }
