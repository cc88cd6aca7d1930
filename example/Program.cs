// Runs a single-case trial disbursement on a sample trustee database, as a caller does:
//   dotnet run --project example -- [case] [run date]
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Display;
using MiroZo.Server.TrialDisbursement.Engine;
using MiroZo.Server.TrialDisbursement.Printing;
using SqlServerStandIn;

// Without arguments the sample case runs for a fixed run date, given as month/day/year text as
// RunForDate expects.
string caseNo = args.Length > 0 ? args[0] : "13-00001";
string runDate = args.Length > 1 ? args[1] : "03/15/2024";

string database = SqlServerConnection.CreateDatabase("trustee_example");
using (var seed = new SqlServerConnection(database))
{
    seed.Open();
    using var command = seed.CreateCommand();
    // The embedded SampleTrustee.sql script seeds the new database and runs as one batch before
    // the engine connects.
    using var sample = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("SampleTrustee.sql")!);
    command.CommandText = sample.ReadToEnd();
    command.ExecuteNonQuery();
}

using var engine = new TrialDisburseEngine(new GradClaimPaymentUpdaterStandIn(), new MinToUnsecuredAdjusterStandIn(),
    new ArrearsInterestRecalculatorStandIn(), new DelinquencyUpdaterStandIn());
engine.OnShowMessage = Console.WriteLine;
// Connect takes three connections, and here all three open the same seeded database.
engine.Connect(new SqlServerConnection(database), new SqlServerConnection(database), new SqlServerConnection(database));
engine.LoadConfiguration("example");
// ToCase is left blank, so the run covers only the one case.
var options = new TrialDisburseOptions { FromCase = caseNo, RunForDate = runDate };
engine.Run(options);
// A run that stopped, such as for a case that does not exist, has shown its message and made no
// work tables.
if (!engine.DisburseOk)
    return;

using var connection = TrusteeConnection.Open(new SqlServerConnection(database));
// The detail is read from the work tables the run left behind, so this must follow a run whose
// DisburseOk is true.
TrialDisbursementDetail detail = new TrialDisbursementDetailReader().Read(connection, engine);
var report = new DisplayReportData(detail.Chapter, engine.UserID, engine.ConfirmCode, engine.PendingStatus, caseNo,
    engine.DebtorName, engine.InitialOnHand, engine.TotObjHeldIn, engine.TotBaseAmt, engine.PreTotDisb,
    engine.AmtHoldInCase, engine.ConfirmedDate, options.TrialAmount, runDate, detail.ClosingStatusY, engine.BeginFunds,
    "example");
string pdfPath = Path.GetFullPath("TrialDisburse.pdf");
// The PDF is built from the same work tables under engine.TempSchema and lists the detail's errors
// with them.
File.WriteAllBytes(pdfPath, new TrialDisburseReportGenerator().GenerateDisplayReport(connection, engine.TempSchema,
    false, report, detail.Errors));

foreach (DisplayRow row in detail.Rows)
    Console.WriteLine($"{row.ClaimNumber,-5} {row.CreditorName,-32} {row.Class} {row.Seq} {row.Principal,10:N2} {row.Interest,8:N2}");
// The disbursed total adds principal and interest, and so does the held total.
Console.WriteLine($"Disbursed {detail.Totals.TotalPrincipal + detail.Totals.TotalInterest:N2}, held "
    + $"{detail.Totals.TotalHeldPrincipal + detail.Totals.TotalHeldInterest:N2}, undisbursed {detail.Totals.Undisbursed:N2}");
foreach (string error in detail.Errors)
    Console.WriteLine(error);
Console.WriteLine($"Report: {pdfPath}");
// The work tables are dropped only after the detail and the report are done with them.
foreach (string note in WorkTableCleanup.Drop(connection, engine.TempSchema, engine.UserID))
    Console.WriteLine(note);
