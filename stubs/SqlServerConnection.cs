// Stand-in for SQL Server: a connection that runs the library's T-SQL on PostgreSQL through Npgsql.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// A DbConnection that takes T-SQL and runs it on PostgreSQL. It keeps T-SQL's per-connection
/// SET ROWCOUNT, and reads month/day/year date literals as SQL Server does.
/// </summary>
public sealed class SqlServerConnection(string connectionString) : DbConnection
{
    /// <summary>The environment variable naming the PostgreSQL server; see <see cref="ServerConnectionString"/>.</summary>
    public const string ConnectionVariable = "TRUSTEE_PG_CONNECTION";

    internal NpgsqlConnection Inner { get; } = new(connectionString);

    /// <summary>The SET ROWCOUNT in force; 0 is none.</summary>
    internal int RowCount { get; set; }

    /// <summary>
    /// The server's maintenance database, from <see cref="ConnectionVariable"/> or else the local
    /// socket as the current user.
    /// </summary>
    public static string ServerConnectionString =>
        Environment.GetEnvironmentVariable(ConnectionVariable)
        ?? $"Host=/var/run/postgresql;Username={Environment.UserName};Database=postgres";

    [System.Diagnostics.CodeAnalysis.AllowNull]
    public override string ConnectionString
    {
        get => Inner.ConnectionString;
        set => Inner.ConnectionString = value;
    }

    public override string Database => Inner.Database;
    public override string DataSource => Inner.DataSource;
    public override string ServerVersion => Inner.ServerVersion;
    public override ConnectionState State => Inner.State;

    public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

    public override void Close() => Inner.Close();

    public override void Open()
    {
        Inner.Open();
        using var command = new NpgsqlCommand("SET DateStyle = 'ISO, MDY'", Inner);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Creates the database afresh from the trustee schema (src/Database/TrusteeSchema.sql) and
    /// returns its connection string.
    /// </summary>
    public static string CreateDatabase(string name)
    {
        using (var server = new NpgsqlConnection(ServerConnectionString))
        {
            server.Open();
            using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", server);
            drop.ExecuteNonQuery();
            // The C collation orders case numbers and codes byte by byte.
            using var create = new NpgsqlCommand($"CREATE DATABASE \"{name}\" TEMPLATE template0 LC_COLLATE 'C' LC_CTYPE 'C'", server);
            create.ExecuteNonQuery();
        }

        // Unpooled, so a closed connection leaves the server and many databases stay under its
        // connection limit.
        string connection = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = name, Pooling = false }.ConnectionString;
        using var database = new SqlServerConnection(connection);
        database.Open();
        using (var concat = new NpgsqlCommand("CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat)", database.Inner))
            concat.ExecuteNonQuery();
        using var schema = new StreamReader(typeof(SqlServerConnection).Assembly.GetManifestResourceStream("TrusteeSchema.sql")!);
        using var command = database.CreateCommand();
        command.CommandText = schema.ReadToEnd();
        command.ExecuteNonQuery();
        return connection;
    }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

    protected override DbCommand CreateDbCommand() => new SqlServerCommand(this);

    protected override void Dispose(bool disposing)
    {
        if (disposing) Inner.Dispose();
        base.Dispose(disposing);
    }
}
