// Stand-ins for the four other programs the engine runs: they are not rebuilt here, change
// nothing and return no warning.
using MiroZo.Server.TrialDisbursement.ArrearsInterest;
using MiroZo.Server.TrialDisbursement.Delinquency;
using MiroZo.Server.TrialDisbursement.GradClaimPayment;
using MiroZo.Server.TrialDisbursement.MinToUnsecured;

namespace SqlServerStandIn;

public sealed class GradClaimPaymentUpdaterStandIn : IGradClaimPaymentUpdater
{
    public string? Run(string args) => null;
}

public sealed class MinToUnsecuredAdjusterStandIn : IMinToUnsecuredAdjuster
{
    public string? Run(string args) => null;
}

public sealed class ArrearsInterestRecalculatorStandIn : IArrearsInterestRecalculator
{
    public string? Run(string args) => null;
}

public sealed class DelinquencyUpdaterStandIn : IDelinquencyUpdater
{
    public string? Run(string args) => null;
}
