/*
 * Every driver call here returns at once and keeps no state, and the two value-returning members
 * give fixed results, 1 and 0, whatever was printed before.
 */
namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>
/// No-op report sink; used when a command runs without a printer.
/// </summary>
public sealed class NullSAPrintReport : ISAPrintReport
{
    /// <summary>
    /// Reports success with 1, as the PDF driver does, but the path is not kept.
    /// </summary>
    public int SelectPrintToPdf(string pathName) => 1;

    public void SelectPrinter(int mode) { }

    public void StartDoc(string title) { }

    public void StartPage() { }

    public void SetHeaderCallback(Action headerCallback) { }

    public void SetFont(string name, int size) { }

    public void SetBold(int bold) { }

    public void Tab(double inches) { }

    public void Print(string text) { }

    public void PrintRight(double inches, string text) { }

    public void PrintCurrencyRight(double inches, decimal amount) { }

    public void PrintCenter(string text) { }

    public void NewLine() { }

    /// <summary>
    /// Stays at 0 because NewLine never advances the carriage.
    /// </summary>
    public double CurrentVertLocation => 0;

    public void ShadedRectangle(double top, double left, double bottom, double right, int brush) { }

    public void EndDoc() { }
}
