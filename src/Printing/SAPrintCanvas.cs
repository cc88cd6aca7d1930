using MiroZo.Server.Reports.Printing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace MiroZo.Server.TrialDisbursement.Printing;

/// <summary>
/// Wraps a <see cref="ReportCanvas"/> with the SAPrint driver contract the
/// trial-disbursement reports print with: named font and bold state,
/// horizontal tabs, absolute vertical positioning, centred text on an
/// 8.5-inch page, right-aligned currency with negatives in red, shaded
/// bands, automatic page breaks and a page header callback.
/// </summary>
public sealed class SAPrintCanvas : IDisposable
{
    /// <summary>
    /// Runs once per process, before any canvas creates a font.
    /// </summary>
    static SAPrintCanvas()
    {
        // Resolve report fonts through the failsafe resolver unless a
        // resolver has already been set.
        GlobalFontSettings.FontResolver ??= new FailsafeFontResolver();
    }

    private const double PointsPerInch = 72;
    private const double PageWidthInches = 8.5;

    // A shaded rectangle is drawn as a line whose thickness is measured in
    // half-point units.
    private const double PointsPerThicknessUnit = 0.5;

    private readonly PdfDocument _document;
    private readonly ReportCanvas _canvas;
    /// <summary>
    /// Negative amounts waiting to be drawn in red on the current page.
    /// </summary>
    private readonly List<ColourDraw> _colourLayer = [];

    private bool _bold;
    private bool _italic;
    private string _fontFamily = "Times New Roman";
    private double _fontSize = 10;
    /// <summary>
    /// Stops a header callback that itself triggers a page break from re-entering the header.
    /// </summary>
    private bool _inHeaderCallback;
    private bool _disposed;

    public SAPrintCanvas(PdfDocument document, double leftMarginInches,
        string defaultFontFamily, double defaultFontPointSize)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
        _canvas = new ReportCanvas(document);
        _canvas.SetLeftMargin(leftMarginInches);
        SetFont(defaultFontFamily, defaultFontPointSize);
    }

    public double TopMarginInches { get; init; } = 0.5;

    /// <summary>
    /// Vertical position, in inches from the top of the page, past which a
    /// new line starts a new page. Null = never break automatically.
    /// </summary>
    public double? AutoPageBreakAtInches { get; init; }

    /// <summary>
    /// Invoked after every page start to print the report banner. Calls
    /// made while the callback is already running do not re-enter it.
    /// </summary>
    public Action? HeaderCallback { get; set; }

    /// <summary>
    /// Vertical carriage position in inches from the top edge of the page.
    /// </summary>
    public double VerticalPosition => _canvas.VerticalPosition;

    public double LineHeight => _canvas.LineHeight;

    public int PageCount => _canvas.PageCount;

    public void SetFont(string name, double size)
    {
        ArgumentNullException.ThrowIfNull(name);

        // A trailing " Italic" in the font name selects the italic style;
        // the family is the name without that suffix.
        var family = name;
        if (family.EndsWith(" Italic", StringComparison.OrdinalIgnoreCase))
        {
            // "Arial Italic" becomes family "Arial". The full name, suffix included, still goes to
            // the inner canvas.
            family = family[..^" Italic".Length];
            _italic = true;
        }
        else
        {
            _italic = false;
        }

        _fontFamily = family;
        _fontSize = size;
        _canvas.SetFont(name, size);
    }

    public void SetBold(bool on)
    {
        _bold = on;
        _canvas.SetBold(on);
    }

    public void Tab(double inches) => _canvas.Tab(inches);

    /// <summary>
    /// Moves the carriage to an absolute vertical position in inches from
    /// the top of the page.
    /// </summary>
    public void VPosition(double inches) =>
        _canvas.VTab(inches - _canvas.VerticalPosition);

    public void Print(string text) => _canvas.Print(text);

    public void PrintRight(double rightInches, string text) => _canvas.PrintRight(rightInches, text);

    /// <summary>
    /// Centres the text on a fixed 8.5-inch page.
    /// </summary>
    public void PrintCenter(string text)
    {
        // Null or empty text prints nothing and leaves the carriage where it is.
        if (string.IsNullOrEmpty(text))
            return;

        // A 2-inch-wide text tabs to 3.25 inches. Text wider than the page gets a negative tab.
        _canvas.Tab((PageWidthInches - _canvas.MeasureInches(text)) / 2);
        _canvas.Print(text);
    }

    /// <summary>
    /// Prints a currency amount right-aligned at <paramref name="rightInches"/>.
    /// Non-negative amounts print directly; negative amounts are buffered
    /// and drawn in red when the page is flushed, and the carriage moves to
    /// the right edge of the amount.
    /// </summary>
    public void PrintCurrencyRight(double rightInches, decimal amount)
    {
        var text = FormatCurrency(amount);
        // Zero prints directly, so only strictly negative amounts are drawn in red.
        if (amount >= 0)
        {
            _canvas.PrintRight(rightInches, text);
            return;
        }

        // Position is taken now, with the current font, because drawing happens at page flush.
        var left = rightInches - _canvas.MeasureInches(text);
        _colourLayer.Add(new ColourDraw(left, _canvas.VerticalPosition, text, BuildFont()));
        // The carriage advances as if the text were printed, so following output does not overlap
        // it.
        _canvas.Tab(rightInches);
    }

    /// <summary>
    /// Formats an amount with a dollar sign, thousands separators and two
    /// decimals; negatives carry a leading minus sign.
    /// </summary>
    public static string FormatCurrency(decimal amount) =>
        amount.ToString("$#,##0.00;-$#,##0.00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Advances one line and starts a new page once the carriage is past
    /// <see cref="AutoPageBreakAtInches"/>.
    /// </summary>
    public void NewLine()
    {
        _canvas.NewLine();
        // The check comes after advancing, so the line that crosses the limit is followed by a
        // page start.
        if (AutoPageBreakAtInches is double breakAt && _canvas.VerticalPosition > breakAt)
            StartPage();
    }

    /// <summary>
    /// Flushes pending coloured text, starts a new page, moves to the top
    /// margin and runs the header callback.
    /// </summary>
    public void StartPage()
    {
        // Red text must land on the page it belongs to, so it is flushed before a new page begins.
        FlushColourLayer();
        _canvas.StartPage();
        // The header prints from the top margin, not from wherever the previous page ended.
        VPosition(TopMarginInches);

        if (HeaderCallback is null || _inHeaderCallback)
            return;

        _inHeaderCallback = true;
        try
        {
            HeaderCallback();
        }
        finally
        {
            _inHeaderCallback = false;
        }
    }

    /// <summary>
    /// Fills a band between <paramref name="top"/> and <paramref name="bottom"/>
    /// (inches from the top of the page) by drawing a line at the band's
    /// vertical centre whose thickness covers the band, then restores the
    /// carriage position.
    /// </summary>
    public void ShadedRectangle(double top, double left, double bottom, double right, int brush)
    {
        var saved = _canvas.VerticalPosition;
        // The line is centred in the band, so its thickness spreads evenly up and down.
        VPosition((top + bottom) / 2);

        // A band 0.25 inch tall gives 36 units. The result is at least 1, and swapped top and
        // bottom give the same value.
        var thicknessPdfUnits = Math.Max(1,
            (int)Math.Round(Math.Abs(bottom - top) * PointsPerInch / PointsPerThicknessUnit));
        _canvas.Line(left, right, 0, thicknessPdfUnits);

        VPosition(saved);
    }

    private void FlushColourLayer()
    {
        if (_colourLayer.Count == 0)
            return;

        // Release the canvas's drawing surface, then draw the buffered red
        // text onto the last page.
        _canvas.Dispose();
        // Append mode draws over the page's existing content instead of replacing it.
        using (var gfx = XGraphics.FromPdfPage(_document.Pages[_document.PageCount - 1], XGraphicsPdfPageOptions.Append))
        {
            foreach (var draw in _colourLayer)
                gfx.DrawString(draw.Text, draw.Font, XBrushes.Red,
                    draw.XInches * PointsPerInch, draw.YInches * PointsPerInch);
        }
        _colourLayer.Clear();
    }

    private XFont BuildFont()
    {
        var style = XFontStyleEx.Regular;
        if (_bold)
            style |= XFontStyleEx.Bold;
        if (_italic)
            style |= XFontStyleEx.Italic;

        return new XFont(_fontFamily, _fontSize, style);
    }

    public void Dispose()
    {
        // A second Dispose must not flush or dispose again.
        if (_disposed)
            return;
        _disposed = true;

        FlushColourLayer();
        _canvas.Dispose();
    }

    private sealed record ColourDraw(double XInches, double YInches, string Text, XFont Font);
}
