using System.Linq;
using MiroZo.Server.TrialDisbursement.Data;
using MiroZo.Server.TrialDisbursement.Support;

namespace MiroZo.Server.TrialDisbursement.Engine;

/// <summary>
/// Drops the session's single-user work tables.
/// </summary>
public static class WorkTableCleanup
{
	/// <summary>
	/// The per-session work-table stems that are dropped.
	/// </summary>
	public static IReadOnlyList<string> WorkTableStems { get; } = ["CurrDisburseWk", "disburseErrorList", "TrialCase", "TrialClaim", "DisbXFeeWork"];

	/// <summary>
	/// Checks and cleans a caller-supplied schema and work-table token, returning
	/// the schema the drop runs under and the sanitized token.
	/// </summary>
	internal static (string Schema, string Token) ResolveTarget(string tempSchema, string workTableToken)
	{
		// The token is sanitized before the blank check, so a token that sanitizes to nothing is
		// refused too.
		string token = WorkTableSuffix.Sanitize(workTableToken);

		// A blank token would name the shared unsuffixed work tables.
		if (token.Length == 0)
		{
			throw new ArgumentException("A blank work-table token names the shared unsuffixed work tables, which are not a single run's to drop.", nameof(workTableToken));
		}

		string schema = Pas.Trim(tempSchema);

		// One trailing dot is tolerated and removed.
		if (schema.EndsWith('.'))
		{
			// Only one trailing dot is removed; "dbo.." keeps a dot and fails the identifier
			// check.
			schema = schema[..^1];
		}

		if (schema.Length == 0)
		{
			throw new ArgumentException("The work-table schema is blank.", nameof(tempSchema));
		}

		// Only a plain identifier is accepted as a schema.
		if (!WorkTableSuffix.IsPlainName(schema))
		{
			throw new ArgumentException("The work-table schema must be a plain identifier.", nameof(tempSchema));
		}

		return (schema, token);
	}

	/// <summary>
	/// Drops the session's five work tables, folding each miss into a message.
	/// </summary>
	public static IReadOnlyList<string> Drop(TrusteeConnection connection, string tempSchema, string workTableToken)
	{
		ArgumentNullException.ThrowIfNull(connection);

		(string schema, string token) = ResolveTarget(tempSchema, workTableToken);

		var notes = new List<string>();

		// Each table is tried even after a failure, so one missing or locked table does not stop
		// the others from being dropped.
		foreach (string stem in WorkTableStems)
		{
			string name = stem + token;

			try
			{
				// The returned recordset is closed at once since nothing is read from it.
				connection.Execute($"execute dropTableIfExists '{name}', '{schema}'").Close();
			}
			catch (Exception e)
			{
				notes.Add($"{schema}.{name} could not be dropped: {e.Message}");
			}
		}

		return notes;
	}
}
