namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// The header scalars the Display Detail pass needs: the debtor description (<c>cs_debtordesc</c>); the
/// pre-confirmation distributions (<c>cpreTotDis</c>); the begin-funds base from
/// <c>Trustee.fieldBeginFunds</c>; and the fee-on-receipts status (<c>cTrusteeFeeOnRcpts</c>).
/// </summary>
/// <param name="DebtorName">The debtor description (<c>cs_debtordesc</c>).</param>
/// <param name="PreTotDisb">The pre-confirmation distributions total (<c>cpreTotDis</c>).</param>
/// <param name="BeginFunds">The begin-funds base from <c>Trustee.fieldBeginFunds</c>.</param>
/// <param name="TrusteeFeeOnReceipts"><c>cTrusteeFeeOnRcpts</c>: <c>1</c> = collected on receipts.</param>
public sealed record DisplayDetailHeader(
    string DebtorName,
    decimal PreTotDisb,
    decimal BeginFunds,
    int TrusteeFeeOnReceipts);
