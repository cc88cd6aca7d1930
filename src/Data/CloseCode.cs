/*
 * Immutable row from the close-code list, holding its key, description and action.
 */
namespace MiroZo.Server.TrialDisbursement.Data;

public sealed record CloseCode(string CodesKey, string CodesDescrp, string CodesAction);
