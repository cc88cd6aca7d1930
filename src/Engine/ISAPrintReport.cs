/*
 * Defines the printing operations a report relies on. They cover choosing a printer or a PDF
 * target, opening a document and its pages, and setting fonts and bold. They also place text and
 * currency amounts at inch offsets, shade rectangles and end the document.
 */
using System;

namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>Report printing surface.</summary>
public interface ISAPrintReport
{
    /// <summary>Redirect printing to a PDF file.</summary>
    int SelectPrintToPdf(string pathName);

    void SelectPrinter(int mode);
    void StartDoc(string title);
    void StartPage();
    /// <summary>Sets the page header callback.</summary>
    void SetHeaderCallback(Action headerCallback);

    void SetFont(string name, int size);
    void SetBold(int bold);

    void Tab(double inches);
    void Print(string text);
    void PrintRight(double inches, string text);
    void PrintCurrencyRight(double inches, decimal amount);
    void PrintCenter(string text);
    void NewLine();
    double CurrentVertLocation { get; }
    void ShadedRectangle(double top, double left, double bottom, double right, int brush);
    void EndDoc();
}
