// Stand-in for SQL Server: a command that rewrites T-SQL for PostgreSQL and runs it statement by statement.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// Runs a T-SQL batch one statement at a time, so a failing statement leaves the ones before it
/// done, as in T-SQL. Stored procedure calls go to <see cref="StoredProcedures"/>. The reader
/// returned is the last statement's, Npgsql's own.
/// </summary>
public sealed class SqlServerCommand : DbCommand
{
    private readonly SqlServerConnection _connection;
    private readonly NpgsqlCommand _inner;

    internal SqlServerCommand(SqlServerConnection connection)
    {
        _connection = connection;
        _inner = connection.Inner.CreateCommand();
    }

    [System.Diagnostics.CodeAnalysis.AllowNull]
    public override string CommandText { get; set; } = "";

    public override int CommandTimeout
    {
        get => _inner.CommandTimeout;
        set => _inner.CommandTimeout = value;
    }

    public override CommandType CommandType { get; set; }
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }

    protected override DbConnection? DbConnection
    {
        get => _connection;
        set => throw new NotSupportedException();
    }

    protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
    protected override DbTransaction? DbTransaction { get; set; }

    public override void Cancel() => _inner.Cancel();

    public override void Prepare()
    {
    }

    protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

    public override int ExecuteNonQuery()
    {
        using DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default);
        return reader.RecordsAffected;
    }

    public override object? ExecuteScalar()
    {
        using DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default);
        return reader.Read() ? reader.GetValue(0) : null;
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
        // SQL Server's datetime has no time zone, which is PostgreSQL's timestamp.
        foreach (NpgsqlParameter parameter in _inner.Parameters)
            if (parameter.DbType == DbType.DateTime)
                parameter.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Timestamp;

        DbDataReader? reader = null;
        foreach (string text in TSqlRewriter.Split(CommandText))
        {
            reader?.Dispose();
            reader = null;
            RewrittenStatement statement = TSqlRewriter.Rewrite(text, _connection.RowCount);
            if (statement.RowCount is int rowCount)
                _connection.RowCount = rowCount;
            else if (statement.Procedure is not null)
                StoredProcedures.Run(_connection.Inner, statement.Procedure, statement.Arguments);
            else
            {
                _inner.CommandText = statement.Sql;
                reader = _inner.ExecuteReader(behavior);
            }
        }

        // A batch that ends in a procedure call or SET ROWCOUNT returns no rows.
        return reader ?? new DataTable().CreateDataReader();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) _inner.Dispose();
        base.Dispose(disposing);
    }
}
