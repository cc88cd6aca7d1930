using System;
using System.Data;
using System.Data.Common;

namespace MiroZo.Server.TrialDisbursement.Data;

/// <summary>
/// Thin wrapper around a DbConnection exposing a small recordset-style surface.
/// The concrete provider is supplied by the caller; commands are built on the
/// connection directly.
/// </summary>
public sealed class TrusteeConnection : IDisposable
{
    public const int DefaultCommandTimeoutSeconds = 300;

    private readonly DbConnection _connection;
    private readonly int _commandTimeoutSeconds;
    private readonly bool _useClientCursor;
    private readonly bool _openedHere;
    private AdoRecordset? _openRecordset;

    private TrusteeConnection(DbConnection connection, int commandTimeoutSeconds,
        bool useClientCursor, bool openedHere)
    {
        _connection = connection;
        _commandTimeoutSeconds = commandTimeoutSeconds;
        _useClientCursor = useClientCursor;
        _openedHere = openedHere;
    }

    /// <summary>
    /// Wraps an already-built DbConnection. A supplied open connection is
    /// treated as borrowed and not closed on Dispose.
    /// </summary>
    public static TrusteeConnection Open(
        DbConnection connection, bool useClientCursor = false,
        int commandTimeoutSeconds = DefaultCommandTimeoutSeconds)
    {
        ArgumentNullException.ThrowIfNull(connection);
        // Only a connection this method opens is closed on Dispose; an already-open one stays with
        // the caller.
        bool openedHere = connection.State != ConnectionState.Open;
        if (openedHere)
            connection.Open();
        return new TrusteeConnection(connection, commandTimeoutSeconds, useClientCursor, openedHere);
    }

    /// <summary>Numeric connection state: 1 = open, 0 otherwise.</summary>
    public int State =>
        _connection.State == ConnectionState.Open ? 1 : 0;

    public DbConnection Underlying => _connection;

    /// <summary>Runs the SQL and returns its rows as a recordset.</summary>
    public AdoRecordset Execute(string sql)
    {
        // In server-cursor mode only one reader may be open on the connection, so the previous
        // recordset is closed before the next command; any recordset the caller still holds from
        // it becomes unusable.
        if (!_useClientCursor)
        {
            _openRecordset?.Close();
            _openRecordset = null;
        }

        var command = _connection.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = _commandTimeoutSeconds;
        DbDataReader? reader = null;
        AdoRecordset rs;
        // If ExecuteReader or the recordset's first read throws, the reader and command are
        // disposed here because no recordset exists to own them.
        try
        {
            reader = command.ExecuteReader();
            // From here the recordset owns both the command and the reader.
            rs = new AdoRecordset(command, reader, _useClientCursor);
        }
        catch { reader?.Dispose(); command.Dispose(); throw; }
        // Only a server-cursor recordset with rows is tracked; an empty one is not kept for
        // closing later.
        if (!_useClientCursor && !rs.Eof)
            _openRecordset = rs;
        return rs;
    }

    public void Dispose()
    {
        _openRecordset?.Close();
        _openRecordset = null;
        // Borrowed connections are left open; only the tracked recordset is closed.
        if (_openedHere)
            _connection.Close();
    }
}
