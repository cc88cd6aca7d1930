/*
 * Carries one claim's creditor identifiers, status text and payment amounts as a display-detail
 * input, with amounts split between double and decimal fields.
 */
namespace MiroZo.Server.TrialDisbursement.Display;

/// <summary>
/// As a positional record, its equality compares all eighteen components by value.
/// </summary>
public sealed record DisplayDetailInput(
    string ClaimNumber,
    string CreditorNumber,
    string CreditorName,
    string CreditorPetitionName,
    string FundsToClerk,
    string PendingStatus,
    double DisbursedPrincipal,
    double DisbursedInterest,
    double Arrears,
    double AccruedInterest,
    string Obj,
    string Class,
    string Modify,
    string Seq,
    decimal AmtToPay,
    double DirectAmt,
    decimal PrinPdToDate,
    string Fee);
