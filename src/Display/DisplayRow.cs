namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// One display detail row — the per-row arguments the legacy <c>AddDetailToPDF</c> received, one per legacy
/// parameter in order. The numeric families are concrete as <see cref="decimal"/>.
/// <see cref="Shortage"/> is a 3-state legacy display value (number, null-renders-as-blank-string, or
/// null-with-<see cref="ShowAmountToPay"/>).
/// </summary>
/// <param name="ClaimNumber">1=claimnumber.</param>
/// <param name="CreditorName">2=creditorname (already TrimRight'ed by the engine).</param>
/// <param name="Principal">3=principal amount.</param>
/// <param name="Interest">4=interest amount.</param>
/// <param name="Disbursed">5=total disbursed.</param>
/// <param name="IsLien">6=lien status (Boolean).</param>
/// <param name="Obj">7=objection/refund code.</param>
/// <param name="Class">8=disbursement class.</param>
/// <param name="Modify">9=modification flags.</param>
/// <param name="Seq">10=sequence number.</param>
/// <param name="Shortage">11=shortage amount: number, or null for the legacy numeric-coded blank/"None" values.</param>
/// <param name="ShowAmountToPay">12=showAmountToPay: legacy <c>True</c>/<c>False</c> indicator.</param>
/// <param name="RowPrinArrears">13=individual row prin arrears.</param>
/// <param name="RowAccruedInterest">14=individual row accrued interest.</param>
public sealed record DisplayRow(
    string ClaimNumber,
    string CreditorName,
    decimal Principal,
    decimal Interest,
    decimal Disbursed,
    bool IsLien,
    string Obj,
    string Class,
    string Modify,
    string Seq,
    decimal? Shortage,
    bool ShowAmountToPay,
    decimal RowPrinArrears,
    decimal RowAccruedInterest);
