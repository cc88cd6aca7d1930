using MiroZo.Server.Reports.Printing;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Engine;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace MiroZo.Server.TrialDisbursement.Printing;

/// <summary>
/// PDF implementation of the SAPrint driver calls the trial-disbursement
/// engine issues while printing.
///
/// Each document drives its own <see cref="SAPrintCanvas"/>, and the
/// document is saved to a standalone PDF byte array when EndDoc fires.
///
/// Layout: Times New Roman 10 point, half-inch top and left margins, and a
/// header callback so every new page re-issues the report banner.
/// </summary>
public sealed class PdfSAPrintReport : ISAPrintReport, IDisposable
{
    /// <summary>
    /// Half-inch top margin; the canvas moves to this position at every page start, before the
    /// header callback runs.
    /// </summary>
    private const double TopMarginIn = 0.5;

    // Vertical position, in inches from the top of the page, past which
    // the next line starts a new page.
    private const double BottomMarginIn = 10.5;

    // Every printed line defaults to Times New Roman 10 point.
    private const double LeftMarginIn = 0.5;
    /// <summary>
    /// Default font for every document; the canvas applies it when it is constructed.
    /// </summary>
    private const string DefaultFontFamily = "Times New Roman";
    private const double DefaultFontPointSize = 10;

    /// <summary>
    /// Finished PDFs, one entry per document that ended unfaulted with at least one page.
    /// </summary>
    private readonly List<TrialDisburseReportDocument> _documents = [];
    /// <summary>
    /// One message per failure, prefixed with the document title; collected across all documents.
    /// </summary>
    private readonly List<string> _failures = [];

    private PdfDocument? _document;
    private SAPrintCanvas? _canvas;
    private Action? _headerCallback;
    private string _title = string.Empty;
    private string? _pdfPath;
    private bool _started;
    private bool _faulted;

    public IReadOnlyList<TrialDisburseReportDocument> Documents => _documents;

    public IReadOnlyList<string> Failures => _failures;

    // Print commands must not throw; a canvas failure is recorded in
    // Failures and further drawing for the document is skipped.
    private void Guard(Action operation)
    {
        // Once a document has faulted the canvas is null, so every later command for that document
        // is silently skipped.
        if (_canvas is null) return;
        try { operation(); }
        catch (Exception exc) { Fault(exc); }
    }

    private void Fault(Exception exc)
    {
        _faulted = true;
        _failures.Add($"{_title}: {exc.Message}");
        // Dropping the canvas stops further drawing; EndDoc still disposes the document.
        _canvas = null;
    }

    public int SelectPrintToPdf(string pathName)
    {
        _pdfPath = pathName ?? string.Empty;
        // Appends ".pdf" when missing, so "report" becomes "report.pdf"; a null path becomes
        // ".pdf".
        if (!_pdfPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            _pdfPath += ".pdf";
        return 1;
    }

    public void SelectPrinter(int mode) { }

    public void StartDoc(string title)
    {
        _title = title ?? string.Empty;
        // Resets fault state so one failed document does not suppress the next.
        _faulted = false;
        _canvas = null;
        _document = null;
        _started = true;

        try
        {
            _document = new PdfDocument();
            _document.Info.Title = _title;
            _document.Info.Creator = "MiroZo.Server.TrialDisbursement";
            // The header callback is captured here, so a callback set before StartDoc applies from
            // the first page.
            _canvas = new SAPrintCanvas(_document, LeftMarginIn, DefaultFontFamily, DefaultFontPointSize)
            {
                TopMarginInches = TopMarginIn,
                AutoPageBreakAtInches = BottomMarginIn,
                HeaderCallback = _headerCallback
            };
        }
        catch (Exception exc)
        {
            // A failure here leaves the canvas null, and the document then produces no PDF.
            Fault(exc);
        }
    }

    public void StartPage() => Guard(() => _canvas!.StartPage());

    public void SetHeaderCallback(Action headerCallback)
    {
        // Stored so later documents inherit it; also pushed to a live canvas for the current one.
        _headerCallback = headerCallback;
        Guard(() => _canvas!.HeaderCallback = headerCallback);
    }

    public void SetFont(string name, int size) => Guard(() => _canvas!.SetFont(name, size));

    public void SetBold(int bold) => Guard(() => _canvas!.SetBold(bold != 0));

    public void Tab(double inches) => Guard(() => _canvas!.Tab(inches));

    public void Print(string text) => Guard(() => _canvas!.Print(text));

    public void PrintRight(double inches, string text) => Guard(() => _canvas!.PrintRight(inches, text));

    public void PrintCurrencyRight(double inches, decimal amount) => Guard(() => _canvas!.PrintCurrencyRight(inches, amount));

    public void PrintCenter(string text) => Guard(() => _canvas!.PrintCenter(text));

    public void NewLine() => Guard(() => _canvas!.NewLine());

    public double CurrentVertLocation
    {
        get
        {
            // Reports 0 when there is no canvas or reading the position fails.
            var position = 0.0;
            Guard(() => position = _canvas!.VerticalPosition);
            return position;
        }
    }

    public void ShadedRectangle(double top, double left, double bottom, double right, int brush) =>
        Guard(() => _canvas!.ShadedRectangle(top, left, bottom, right, brush));

    public void EndDoc()
    {
        // EndDoc without a matching StartDoc, or a second EndDoc, is ignored.
        if (!_started)
            return;
        _started = false;

        try
        {
            // Disposing the canvas flushes buffered red amounts onto the last page, so it must
            // come before Save.
            _canvas?.Dispose();
            // Faulted or empty documents are dropped rather than saved.
            if (!_faulted && _document is not null && _document.PageCount > 0)
            {
                using var stream = new MemoryStream();
                // Keeps the stream open so ToArray can read it after Save.
                _document.Save(stream, closeStream: false);
                _documents.Add(new TrialDisburseReportDocument(
                    _title, _pdfPath ?? string.Empty, stream.ToArray()));
            }
        }
        catch (Exception exc)
        {
            Fault(exc);
        }
        finally
        {
            // Always releases the document, even when saving failed.
            _document?.Dispose();
            _document = null;
            _canvas = null;
            _pdfPath = null;
        }
    }

    public void Dispose()
    {
        // Guard skips this when there is no canvas and records any dispose failure.
        Guard(() => _canvas!.Dispose());
        _document?.Dispose();
        _canvas = null;
        _document = null;
        _started = false;
    }
}
