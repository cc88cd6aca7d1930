// Stand-in for ReportCanvas of the MiroZo.Server.Reports library, which is not available here. It
// holds only the members SAPrintCanvas calls and draws through PDFsharp.
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MiroZo.Server.Reports.Printing;

/// <summary>
/// Writes text on Letter pages of a PDF document through a carriage. Positions are inches from the
/// page's left and top edges; text sits on its baseline at the carriage. The left margin is where
/// a new line starts.
/// </summary>
public sealed class ReportCanvas : IDisposable
{
    private const double PointsPerInch = 72;

    private readonly PdfDocument _document;
    private XGraphics? _graphics;
    private XFont _font = new("Times New Roman", 10);
    private string _fontName = "Times New Roman";
    private double _fontSize = 10;
    private bool _bold;
    private double _leftMargin;
    private double _x;

    public ReportCanvas(PdfDocument document)
    {
        _document = document;
    }

    public double VerticalPosition { get; private set; }

    public double LineHeight => _font.GetHeight() / PointsPerInch;

    public int PageCount { get; private set; }

    /// <summary>
    /// The current page's drawing surface. After <see cref="Dispose"/> it is opened again on the
    /// last page, drawing over what is there.
    /// </summary>
    private XGraphics Graphics => _graphics ??= PageCount > 0
        ? XGraphics.FromPdfPage(_document.Pages[_document.PageCount - 1], XGraphicsPdfPageOptions.Append)
        : throw new InvalidOperationException("No page has been started.");

    public void SetLeftMargin(double inches)
    {
        _leftMargin = inches;
        _x = inches;
    }

    /// <summary>A name ending in " Italic" selects the italic face of the family before it.</summary>
    public void SetFont(string name, double sizePt)
    {
        _fontName = name;
        _fontSize = sizePt;
        BuildFont();
    }

    public void SetBold(bool on)
    {
        _bold = on;
        BuildFont();
    }

    public void Tab(double inches) => _x = inches;

    public void VTab(double deltaInches) => VerticalPosition += deltaInches;

    public void Print(string text)
    {
        Graphics.DrawString(text, _font, XBrushes.Black, _x * PointsPerInch, VerticalPosition * PointsPerInch);
        _x += MeasureInches(text);
    }

    public void PrintRight(double rightInches, string text)
    {
        _x = rightInches - MeasureInches(text);
        Print(text);
    }

    public double MeasureInches(string text) =>
        (_graphics ?? XGraphics.CreateMeasureContext(new XSize(612, 792), XGraphicsUnit.Point, XPageDirection.Downwards))
            .MeasureString(text, _font).Width / PointsPerInch;

    public void NewLine()
    {
        VerticalPosition += LineHeight;
        _x = _leftMargin;
    }

    public void StartPage()
    {
        Dispose();
        PdfPage page = _document.AddPage();
        page.Size = PageSize.Letter;
        _graphics = XGraphics.FromPdfPage(page);
        PageCount++;
        VerticalPosition = 0;
        _x = _leftMargin;
    }

    /// <summary>
    /// A black rule across the carriage row, offset down by offsetInches; thickness is in half
    /// points.
    /// </summary>
    public void Line(double leftInches, double rightInches, double offsetInches, int thickness)
    {
        double y = (VerticalPosition + offsetInches) * PointsPerInch;
        Graphics.DrawLine(new XPen(XColors.Black, thickness * 0.5), leftInches * PointsPerInch, y,
            rightInches * PointsPerInch, y);
    }

    /// <summary>Releases the current page's drawing surface; the canvas stays usable.</summary>
    public void Dispose()
    {
        _graphics?.Dispose();
        _graphics = null;
    }

    private void BuildFont()
    {
        var style = _bold ? XFontStyleEx.Bold : XFontStyleEx.Regular;
        string family = _fontName;
        if (family.EndsWith(" Italic", StringComparison.OrdinalIgnoreCase))
        {
            family = family[..^" Italic".Length];
            style |= XFontStyleEx.Italic;
        }

        _font = new XFont(family, _fontSize, style);
    }
}
