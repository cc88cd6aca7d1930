namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>
/// What one <see cref="TrialDisburseEngine.Run"/> does. A single case runs when ToCase is blank or
/// "-", otherwise the range FromCase to ToCase; MthEnd makes it the month-end run.
/// </summary>
public sealed class TrialDisburseOptions
{
    public bool MthEnd { get; set; }
    public bool SecondDisb { get; set; }
    public bool TaxRun { get; set; }
    public bool DisbUnconf { get; set; }
    public bool DisbClosedUnconf { get; set; }
    public bool DisbConf { get; set; }
    public bool RunCloseConf { get; set; }
    public bool CurrentOnly { get; set; }
    public bool UseBackout { get; set; }
    public bool ExcludeRcpts { get; set; }
    public bool UseAltFile { get; set; }
    public bool ToPdf { get; set; }
    public bool RunSilent { get; set; }
    public bool PayUnsecBeforeBar { get; set; }

    public string FromCase { get; set; } = "";
    public string ToCase { get; set; } = "";

    /// <summary>The run date as "MM/dd/yyyy".</summary>
    public string RunForDate { get; set; } = "";
    public string UserID { get; set; } = "";
    public string ClaimsFile { get; set; } = "";
    public string CaseFile { get; set; } = "";
    public string PdfPathName { get; set; } = "";
    public string Switches { get; set; } = "";

    /// <summary>The DisburseRun key of a range run; blank takes <see cref="Switches"/>.</summary>
    public string RunParm { get; set; } = "";
    public string Idx { get; set; } = "";
    public string SecondRun { get; set; } = "";

    /// <summary>An extra amount added to each case's receipts and funds.</summary>
    public decimal TrialAmount { get; set; }

    /// <summary>
    /// Sets <see cref="Switches"/> to the names of the options that are on, in a fixed order and
    /// separated by spaces.
    /// </summary>
    public void BuildSwitches()
    {
        var on = new List<string>();
        void Add(bool value, string name) { if (value) on.Add(name); }
        Add(MthEnd, "MTHEND");
        Add(DisbClosedUnconf, "DISBCLOSEDUNCONF");
        Add(RunCloseConf, "RUNCLOSECONF");
        Add(DisbConf, "DISBCONF");
        Add(DisbUnconf, "DISBUNCONF");
        Add(SecondDisb, "SECONDDISB");
        Add(TaxRun, "TAXRUN");
        Add(CurrentOnly, "CURRENTONLY");
        Add(UseBackout, "USEBACKOUT");
        Add(ExcludeRcpts, "EXCLUDERCPTS");
        Add(PayUnsecBeforeBar, "PAYUNSECBEFOREBAR");
        Switches = string.Join(" ", on);
    }

    /// <summary>
    /// A month-end run selects its cases by group, so at least one group must be chosen.
    /// </summary>
    public bool ValidateForMonthEnd(out string message)
    {
        if (DisbClosedUnconf || RunCloseConf || DisbUnconf || DisbConf)
        {
            message = "";
            return true;
        }

        message = "Choose at least one group of cases for the month-end run: closing unconfirmed, closing confirmed, unconfirmed or confirmed.";
        return false;
    }
}
