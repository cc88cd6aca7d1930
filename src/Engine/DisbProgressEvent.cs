/*
 * Progress callback carrying a caption and an optional level that defaults to zero.
 */
namespace MiroZo.Server.TrialDisbursement.Engine;

public delegate void DisbProgressEvent(string caption, int level = 0);
