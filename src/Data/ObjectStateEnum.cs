namespace MiroZo.Server.TrialDisbursement.Data;

/// <summary>
/// ADO's recordset states, as <see cref="AdoRecordset.State"/> reports them.
/// </summary>
public enum ObjectStateEnum
{
    adStateClosed = 0,
    adStateOpen = 1
}
