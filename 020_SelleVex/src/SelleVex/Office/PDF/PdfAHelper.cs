/*
 * Checks whether a PDF declares PDF/A part 1 or 2 in its XMP metadata. It also converts PDF and
 * word-processor files into new PDF files with random names. Convert picks the route by extension.
 * PDF input is redrawn page by page through iTextSharp into a writer set to PDFA1B. The other
 * allowed types are exported by Word through late-bound automation on an STA thread. A single
 * static timer, shared by every call, is the watchdog: ConvertWordDocument starts it, the worker
 * stops it on success, and Time_Elapsed stops it after 60 seconds, which the caller treats as a
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace SelleVex.Office.PDF {
    public static class PdfAHelper {
        /// <summary>
        /// The watchdog whose Enabled flag ConvertWordDocument polls; the Word worker or
        /// Time_Elapsed stops it.
        /// </summary>
        private static System.Timers.Timer timer;

        /// <summary>
        /// An interval of 60000 ms gives 60 seconds per conversion; the timer is only set up here
        /// and is first started by ConvertWordDocument.
        /// </summary>
        static PdfAHelper()
        {
            timer = new System.Timers.Timer();
            timer.Elapsed += Time_Elapsed;
            timer.Interval = 60000;
        }
        /// <summary>
        /// Stopping inside Elapsed makes the timer fire at most once per Start even though
        /// AutoReset stays on. It also ends the polling loop in ConvertWordDocument with
        /// taskCompleted still false.
        /// </summary>
        private static void Time_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            timer.Stop();
        }

        /// <summary>
        /// Compared as a substring of lowercased names, so it matches both the attribute form
        /// pdfaid:part="1" and the element form &lt;pdfaid:part&gt;1&lt;/pdfaid:part&gt;.
        /// </summary>
        private const string PART_XML_NAME = "pdfaid:part";

        /// <summary>
        /// The argument checks throw before the try; any later failure in reading or parsing
        /// returns false. Returns true only for a part value of exactly "1" or "2": "2" gives true,
        /// while "3" or no value gives false.
        /// </summary>
        public static bool IsPdfA1A2(string filePath) {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException($"Передано неверный путь к файлу(filePath: {filePath})");

            if (!File.Exists(filePath))
                throw new ArgumentNullException($"Указаного файла не существует(filePath: {filePath})");

            try {
                PdfReader pdfReader = new PdfReader(filePath);
                
                // A PDF without an XMP metadata stream can't declare PDF/A here, so it gives
                // false.
                if (pdfReader.Metadata != null) {



                    // Decoded with Encoding.Default, so how any non-ASCII bytes are read depends
                    // on the platform's default encoding.
                    var xmlMetadataText = System.Text.Encoding.Default.GetString(pdfReader.Metadata);

                    // Characters before the first '<', such as a byte-order mark, would make
                    // LoadXml fail, so they are cut off first.
                    xmlMetadataText = RepairMetadata(xmlMetadataText);

                    XmlDocument xmlDocument = new XmlDocument();
                    // A null resolver stops LoadXml from fetching external DTDs or entities named
                    // in the metadata.
                    xmlDocument.XmlResolver = null;

                    xmlDocument.LoadXml(xmlMetadataText);

                    XmlElement root = xmlDocument.DocumentElement;
                    var result = IsPDFA1A2(root);

                    pdfReader.Dispose();
                    return result == "1" || result == "2" ? true : false;
                }

                pdfReader.Dispose();
                return false;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Drops one character at a time until the string starts with '&lt;'. Input with no '&lt;'
        /// shrinks to the empty string, where Substring(1) throws; IsPdfA1A2 turns that into false.
        /// </summary>
        private static string RepairMetadata(string metadata) {
            while (!metadata.StartsWith("<"))
                metadata = metadata.Substring(1);
            return metadata;
        }
        /// <summary>
        /// A depth-first search in document order. For each child it checks the attributes first,
        /// then an element whose own name holds the key and whose first child is text, then the
        /// descendants. The first non-blank value wins, and "" means nothing was found.
        /// </summary>
        private static string IsPDFA1A2(XmlNode root) {
            foreach (XmlNode node in root.ChildNodes) {


                if (node.Attributes != null) {
                    foreach (XmlAttribute attribute in node.Attributes)
                        if (attribute.Name.ToLower().Contains(PART_XML_NAME))
                            return attribute.Value;
                }


                if (node.NodeType == XmlNodeType.Element) {

                    if (node.Name.ToLower().Contains(PART_XML_NAME))
                        if (node.FirstChild?.NodeType == XmlNodeType.Text)
                            return node.FirstChild.Value;
                }
                var result = IsPDFA1A2(node);
                // A blank result from a subtree means scanning goes on with the next sibling.
                if (!string.IsNullOrWhiteSpace(result))
                    return result;
            }
            return "";
        }

        /// <summary>
        /// Entries include the leading dot and compare case-insensitively: ".DOCX" is accepted,
        /// "docx" is not.
        /// </summary>
        private static readonly HashSet<string> AllowgarbeVio = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            ".pdf", ".doc", ".docx", ".txt", ".rtf", ".odt" };

        public static bool IsExtensionSuitable(string ext) {
            return !string.IsNullOrWhiteSpace(ext) && AllowgarbeVio.Contains(ext);
        }
        /// <summary>
        /// The extension comes from the caller, not from filePath. ".pdf" in any case goes to
        /// iTextSharp and every other allowed extension goes to Word. The output lands in
        /// filePath's directory, and an unlisted extension throws before any file is touched.
        /// </summary>
        public static string Convert(string filePath, string extension) {
            if (!IsExtensionSuitable(extension))
                throw new Exception($"Расширение файла {extension} недоступно для конвертации");

            var directoryToUnload = Path.GetDirectoryName(filePath);

            if (extension.ToLower() == ".pdf")
                return ConvertPDF(filePath, directoryToUnload);
            return ConvertDocTxtRtfOdt(filePath, directoryToUnload);
        }
        private static string ConvertPDF(string fileToConvert, string directoryToUnload = "") {
            // GetRandomFileName yields a name with a random extension, so the output path does not
            // end in ".pdf".
            var newFilePath = Path.Combine(directoryToUnload, Path.GetRandomFileName());
            Document document = new Document();
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(newFilePath, FileMode.OpenOrCreate));
            writer.PdfxConformance = PdfWriter.PDFA1B;
            document.AddAuthor("Author");
            document.AddSubject("Subject");
            writer.ExtraCatalog.Put(PdfName.Lang, new PdfString("nl-nl"));
            document.AddCreationDate();
            writer.SetTagged();
            writer.CreateXmpMetadata();
            writer.CompressionLevel = 9;
            document.Open();

            PdfReader sourcePDF = null;
            PdfReader outputPDF = null;

            PdfContentByte docPdfAContentByte = writer.DirectContent;

            sourcePDF = new PdfReader(fileToConvert);

            PdfImportedPage importedPage;
            int pages = sourcePDF.NumberOfPages;
            // The loop counts from 0 while PdfReader numbers pages from 1, hence each
            // currentPageNum + 1.
            for (int currentPageNum = 0; currentPageNum < pages; currentPageNum++) {
                importedPage = writer.GetImportedPage(sourcePDF, currentPageNum + 1);
                // An unrotated page becomes A4 portrait when it is taller than wide and A4
                // landscape otherwise, so 595 × 842 gives portrait; the page is placed at the
                // origin without scaling.
                if (sourcePDF.GetPageRotation(currentPageNum + 1) == 0) {


                    if (importedPage.Height > importedPage.Width) {
                        document.SetPageSize(PageSize.A4);
                        document.NewPage();
                        docPdfAContentByte.AddTemplate(importedPage, 0, 0);
                    } else {
                        document.SetPageSize(PageSize.A4.Rotate());
                        document.NewPage();
                        docPdfAContentByte.AddTemplate(importedPage, 0, 0);
                    }

                //New page size default to A4 and Orientation to Portrait
                } else {
                    // A rotated page gets portrait A4 and the matrix (0, -1, 1, 0, 0, width),
                    // which maps (x, y) to (y, width − x). For a page 842 wide, x = 842 lands at y
                    // = 0 and x = 0 at y = 842. The same turn is applied whatever the rotation
                    // value.
                    document.SetPageSize(PageSize.A4);
                    document.NewPage();
                    docPdfAContentByte.AddTemplate(importedPage, 0, -1.0F, 1.0F, 0, 0, importedPage.Width);
                }
            }
            document.Close();
            writer.Close();
            if (sourcePDF != null)
                sourcePDF.Close();
            if (outputPDF != null)
                outputPDF.Close();

            return newFilePath;
        }
        /// <summary>
        /// Every non-PDF extension goes through Word, so .txt, .rtf and .odt depend on Word being
        /// able to open them.
        /// </summary>
        private static string ConvertDocTxtRtfOdt(string filePath, string directoryToUnload) {

            return ConvertWordDocument(filePath, directoryToUnload);
        }
        /// <summary>
        /// Runs Word on its own STA thread inside a task and blocks the caller until the shared
        /// timer stops. After exporting and closing Word, the worker stops the timer and sets
        /// taskCompleted. If the timer elapses first, the Word processes started for this call are
        /// killed and a timeout exception is thrown. Exceptions inside the worker are swallowed, so
        /// a failure shows up only as that timeout once the interval ends.
        /// </summary>
        public static string ConvertWordDocument(string filePath, string directoryToUnload = "") {
            var directoryName = Path.GetDirectoryName(filePath);
            var resultFilePath = Path.Combine(directoryToUnload, Path.GetRandomFileName());

            timer.Start();
            var cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;
            try {
                var taskCompleted = false;
                // Filled in by the worker and read after the wait, to know which WINWORD processes
                // to kill.
                var newPids = new List<int>(1);
                var task = Task.Factory.StartNew(() => {
                    var thread = new Thread(() => {
                        try {
                            var missingValues = Missing.Value;
                            // Ids taken before and after creating Word isolate the process this
                            // call launched: {100} before and {100, 204} after leaves {204}.
                            var launchedProcessPids = Process.GetProcessesByName("WINWORD").Select(p => p.Id).ToList();
                            // The ProgID lookup uses throwOnError true, so a machine without Word
                            // throws here and the worker ends without setting taskCompleted.
                            dynamic wordApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application", true));
                            var finalProcessPids = Process.GetProcessesByName("WINWORD").Select(p => p.Id).ToList();
                            newPids = finalProcessPids.Except(launchedProcessPids).ToList();

                            wordApplication.Visible = false;
                            var currentDirectory = Directory.GetCurrentDirectory();
                            dynamic word = wordApplication.Documents
                                .Open(filePath);
                            word
                                .ExportAsFixedFormat(resultFilePath, 17 /*WdExportFormat.wdExportFormatPDF*/,
                                    false,
                                    0 /*WdExportOptimizeFor.wdExportOptimizeForPrint*/,
                                    0 /*WdExportRange.wdExportAllDocument*/, 1, 1,
                                    0 /*WdExportItem.wdExportDocumentContent*/,
                                    false,
                                    true,
                                    0 /*WdExportCreateBookmarks.wdExportCreateNoBookmarks*/,
                                    true,
                                    true,
                                    true,
                                    Type.Missing);

                            // Closing the document and quitting Word before stopping the timer
                            // keeps the WINWORD process from outliving a successful call.
                            if (word != null)
                                word.Close(missingValues, missingValues, missingValues);
                            if (wordApplication != null)
                                wordApplication.Quit(missingValues, missingValues, missingValues);
                            timer.Stop();
                            taskCompleted = true;
                        } catch {
                        }
                    });
                    // Word's COM objects need a single-threaded apartment, hence the dedicated STA
                    // thread; Join keeps the task alive until the worker ends.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();
                }, cancellationToken);
                // Busy-waits on the calling thread until the worker or Time_Elapsed stops the
                // timer.
                while (timer.Enabled) { }
                if (!taskCompleted) {
                    cancellationTokenSource.Cancel();
                    // Only the recorded new process ids are ended, so Word instances that were
                    // running before this call are left alone.
                    KILL(newPids);
                    throw new Exception("Произошла ошибка таймаута при преобразовании файла");
                }
            } catch {
                throw;
            }
            return resultFilePath;
        }
        /// <summary>
        /// Both branches export the same way; they differ only in the third-from-last argument,
        /// which is true when saveAsPdfA is set.
        /// </summary>
        private static void SaveWordDocument(dynamic document, bool saveAsPdfA, string resultFilePath) {
            var missingValues = Type.Missing;
            if (saveAsPdfA) {
                document
                    .ExportAsFixedFormat(resultFilePath, 17 /*WdExportFormat.wdExportFormatPDF*/,
                        false,
                        0 /*WdExportOptimizeFor.wdExportOptimizeForPrint*/,
                        0 /*WdExportRange.wdExportAllDocument*/, 1, 1,
                        0 /*WdExportItem.wdExportDocumentContent*/,
                        false,
                        true,
                        0 /*WdExportCreateBookmarks.wdExportCreateNoBookmarks*/,
                        true,
                        true,
                        true,
                        missingValues);
            } else {
                document
                    .ExportAsFixedFormat(resultFilePath, 17 /*WdExportFormat.wdExportFormatPDF*/,
                        false,
                        0 /*WdExportOptimizeFor.wdExportOptimizeForPrint*/,
                        0 /*WdExportRange.wdExportAllDocument*/, 1, 1,
                        0 /*WdExportItem.wdExportDocumentContent*/,
                        false,
                        true,
                        0 /*WdExportCreateBookmarks.wdExportCreateNoBookmarks*/,
                        true,
                        true,
                        false,
                        missingValues);
            }
        }
        /// <summary>
        /// Each recorded id is looked up among the current winword processes. An id whose process
        /// has already ended is skipped, and failures to list or kill processes are ignored.
        /// </summary>
        private static void KILL(List<int> processIds) {
            try {
                Process[] processes = Process.GetProcessesByName("winword");
                foreach (int id in processIds) {
                    var windowProcess = processes.FirstOrDefault(x => x.Id == id);
                    try {
                        windowProcess?.Kill();
                    } catch {
                    }
                }
                
            } catch {
            }
        }
    }
}
