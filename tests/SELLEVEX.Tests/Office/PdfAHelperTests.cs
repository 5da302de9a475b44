/*
 * Tests PdfAHelper. Convert must turn a generated three-page PDF into a PDF/A file beside the
 * source. IsPdfA1A2 must recognise part 1 or 2 in XMP metadata written as attributes or as
 * elements. Unsuitable extensions, bad paths and a conversion that never finishes must be refused.
 * Each test gets its own temp folder, created in the constructor and deleted recursively in
 * Dispose, which xUnit calls after every test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using SelleVex.Office.PDF;
using Xunit;

namespace SELLEVEX.Tests.Office
{
    /// <summary>Конвертация входящих файлов в PDF/A (PdfAHelper, часть 020).</summary>
    public class PdfAHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test has its own GUID-named folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pdfa_" + Guid.NewGuid().ToString("N"));

        public PdfAHelperTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>Обычный PDF: книжная, альбомная и повёрнутая (альбомная с /Rotate 90) страницы.</summary>
        private string MakePdf()
        {
            var path = Path.Combine(dir, "in.pdf");
            // SetPageSize applies from the next NewPage onward. The pages are therefore A5
            // portrait, 595x420 landscape, and then the rotated rectangle.
            var document = new Document(PageSize.A5);
            PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            document.Open();
            document.Add(new Paragraph("portrait"));
            document.SetPageSize(new Rectangle(595, 420));
            document.NewPage();
            document.Add(new Paragraph("landscape"));
            document.SetPageSize(new Rectangle(595, 420).Rotate());
            document.NewPage();
            document.Add(new Paragraph("rotated"));
            // Close finishes the document and closes the FileStream passed to PdfWriter, so the
            // file can be reopened.
            document.Close();
            return path;
        }

        [Fact]
        public void Convert_Pdf_GivesPdfA1bInSameFolder()
        {
            var source = MakePdf();
            // Plain iText output carries no PDF/A identification, so the source is expected not to
            // be PDF/A.
            Assert.False(PdfAHelper.IsPdfA1A2(source));

            var result = PdfAHelper.Convert(source, ".pdf");

            Assert.Equal(dir, Path.GetDirectoryName(result));
            Assert.True(PdfAHelper.IsPdfA1A2(result));
            var reader = new PdfReader(result);
            try
            {
                Assert.Equal(3, reader.NumberOfPages);
                // A4: книжная остаётся книжной, альбомная — альбомной, повёрнутая выводится книжной
                Assert.Equal(PageSize.A4.Height, reader.GetPageSizeWithRotation(1).Height, 0);
                Assert.Equal(PageSize.A4.Height, reader.GetPageSizeWithRotation(2).Width, 0);
                Assert.Equal(PageSize.A4.Height, reader.GetPageSizeWithRotation(3).Height, 0);
            }
            finally { reader.Close(); }
        }

        [Fact]
        public void Convert_RefusesUnsuitableExtension()
        {
            // The extension check ignores case. a.xls is never created, and Convert is expected to
            // throw a plain Exception for it.
            Assert.True(PdfAHelper.IsExtensionSuitable(".DOCX"));
            Assert.False(PdfAHelper.IsExtensionSuitable(".xls"));
            Assert.Throws<Exception>(() => PdfAHelper.Convert(Path.Combine(dir, "a.xls"), ".xls"));
        }

        [Fact]
        public void IsPdfA1A2_BadPathOrNotPdf()
        {
            // A whitespace path and a missing file both throw ArgumentNullException, while an
            // existing non-PDF file returns false.
            Assert.Throws<ArgumentNullException>(() => PdfAHelper.IsPdfA1A2(" "));
            Assert.Throws<ArgumentNullException>(() => PdfAHelper.IsPdfA1A2(Path.Combine(dir, "none.pdf")));
            var text = Path.Combine(dir, "a.txt");
            File.WriteAllText(text, "not a pdf");
            Assert.False(PdfAHelper.IsPdfA1A2(text));
        }

        /// <summary>PDF с метаданными XMP: description - атрибуты и содержимое rdf:Description.</summary>
        private string MakePdfWithXmp(string name, string description)
        {
            // description is spliced after the pdfaid namespace declaration. It either closes the
            // opening tag with attributes or closes it and adds child elements.
            var path = Path.Combine(dir, name);
            var document = new Document();
            var writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            // XmpMetadata is set before Open, so the writer embeds it in the document.
            writer.XmpMetadata = Encoding.UTF8.GetBytes("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
                + "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\"" + description + "</rdf:Description></rdf:RDF></x:xmpmeta>");
            document.Open();
            document.Add(new Paragraph("pdf/a"));
            document.Close();
            return path;
        }

        [Fact]
        public void IsPdfA1A2_ReadsThePart_WhenConformanceStandsFirst()
        {
            // In both forms conformance comes before part, and parts 1 and 2 are both accepted.
            Assert.True(PdfAHelper.IsPdfA1A2(MakePdfWithXmp("attributes.pdf", " pdfaid:conformance=\"B\" pdfaid:part=\"1\">")));
            Assert.True(PdfAHelper.IsPdfA1A2(MakePdfWithXmp("elements.pdf", "><pdfaid:conformance>B</pdfaid:conformance><pdfaid:part>2</pdfaid:part>")));
        }

        [Fact]
        public void Convert_WordDocumentNotConverted_Throws()
        {
            // Word здесь нет: преобразование не завершается до конца ожидания (сокращено до полсекунды)
            var timer = (System.Timers.Timer)typeof(PdfAHelper).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // 500 ms is used here; because the timer is static and shared, the finally block puts
            // back 60000.
            timer.Interval = 500;
            try
            {
                var text = Path.Combine(dir, "a.txt");
                File.WriteAllText(text, "text");
                // A .txt file has to go through the external conversion, which does not finish
                // within 500 ms, so Convert is expected to throw.
                Assert.Throws<Exception>(() => PdfAHelper.Convert(text, ".txt"));
            }
            finally { timer.Interval = 60000; }
        }
    }
}
