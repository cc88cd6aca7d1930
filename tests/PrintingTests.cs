using MiroZo.Server.TrialDisbursement.Printing;
using UglyToad.PdfPig;

namespace MiroZo.Server.TrialDisbursement.Tests;

public class PrintingTests
{
    /// <summary>The words of every page of a PDF, separated by spaces.</summary>
    internal static string Text(byte[] pdf)
    {
        using var document = PdfDocument.Open(pdf);
        return string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    [Fact]
    public void OneDocumentBecomesOnePdfWithItsNegativeAmountInRed()
    {
        var report = new PdfSAPrintReport();
        // The path is given without an extension, and the document records it with .pdf added.
        report.SelectPrintToPdf("out/report");
        report.SetHeaderCallback(() => report.PrintCenter("Banner"));
        report.StartDoc("Title");
        report.StartPage();
        report.Tab(0.5);
        report.Print("Case 13-00001");
        report.PrintCurrencyRight(6.0, -12.5m);
        report.NewLine();
        report.EndDoc();

        var document = Assert.Single(report.Documents);
        Assert.Equal("Title", document.Title);
        Assert.Equal("out/report.pdf", document.RequestedPath);
        Assert.Empty(report.Failures);
        Assert.Contains("Banner", Text(document.Content));
        Assert.Contains("-$12.50", Text(document.Content));
        using var pdf = PdfDocument.Open(document.Content);
        // PdfPig gives colours on a 0-to-1 scale, so (1, 0, 0) is pure red.
        Assert.Contains(pdf.GetPage(1).Letters, l => l.Value == "$" && l.Color.ToRGBValues() == (1, 0, 0));
    }

    [Fact]
    public void AFaultedDocumentIsDroppedAndReported()
    {
        var report = new PdfSAPrintReport();
        report.StartDoc("Broken");
        // Nothing can be drawn before a page is started.
        report.Print("text");
        report.EndDoc();

        Assert.Empty(report.Documents);
        // A failure is reported as the document title, a colon, then the reason.
        Assert.Equal("Broken: No page has been started.", Assert.Single(report.Failures));
    }
}
