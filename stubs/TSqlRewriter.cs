// Stand-in for SQL Server: turns the T-SQL the library sends into PostgreSQL statements.
namespace SqlServerStandIn;

/// <summary>One T-SQL statement rewritten: PostgreSQL text, a procedure call, or a SET ROWCOUNT.</summary>
internal sealed record RewrittenStatement(string? Sql, string? Procedure, IReadOnlyList<string> Arguments, int? RowCount);

/// <summary>
/// Splits a T-SQL batch into statements and rewrites each into PostgreSQL. Only the constructs the
/// trial-disbursement library sends are handled, and never inside string literals.
/// </summary>
internal static class TSqlRewriter
{
    private enum Kind { Word, Temp, Str, Num, Sym, Space }

    private sealed record Tok(Kind Kind, string Text)
    {
        public bool Is(string word) => Kind == Kind.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
        /// <summary>The token as PostgreSQL gets it: a temporary table without its # marks.</summary>
        public override string ToString() => Kind == Kind.Temp ? Text.TrimStart('#') : Text;
    }

    /// <summary>The procedures a statement may name without EXEC.</summary>
    private static readonly HashSet<string> BareProcedures = new(StringComparer.OrdinalIgnoreCase) { "FeeOnReceiptUpdateReverse" };

    /// <summary>
    /// SELECT, SET and the other statement words are missing from this list, so such a statement on
    /// a new line without a semicolon stays joined to the one before it, unlike SQL Server, which
    /// finds statement boundaries by its grammar.
    /// </summary>
    private static readonly string[] StatementStarts = ["INSERT", "UPDATE", "DELETE", "DROP", "ALTER", "CREATE", "EXEC", "EXECUTE"];

    private static readonly string[] SelectListEnds = ["FROM", "INTO", "WHERE", "UNION", "GROUP", "ORDER", "HAVING"];

    /// <summary>
    /// The statements of a batch: split at semicolons, and before a line that starts a new
    /// statement, since T-SQL needs no separator.
    /// </summary>
    public static IEnumerable<string> Split(string batch)
    {
        var statement = new List<Tok>();
        int depth = 0;
        foreach (Tok tok in Tokenize(batch))
        {
            bool lineStart = statement.Count == 0 || (statement[^1].Kind == Kind.Space && statement[^1].Text.Contains('\n'));
            if (depth == 0 && ((tok.Kind == Kind.Sym && tok.Text == ";")
                    || (lineStart && StatementStarts.Any(tok.Is) && statement.Any(t => t.Kind != Kind.Space))))
            {
                if (statement.Any(t => t.Kind != Kind.Space)) yield return string.Concat(statement.Select(x => x.Text));
                statement = new List<Tok>();
                if (tok.Text == ";") continue;
            }

            depth += tok.Text == "(" ? 1 : tok.Text == ")" ? -1 : 0;
            statement.Add(tok);
        }

        if (statement.Any(t => t.Kind != Kind.Space)) yield return string.Concat(statement.Select(x => x.Text));
    }

    /// <summary>Rewrites one statement from <see cref="Split"/> under the connection's row count.</summary>
    public static RewrittenStatement Rewrite(string statement, int rowCount)
    {
        var t = Tokenize(statement.Trim());
        var words = t.Where(x => x.Kind != Kind.Space).ToList();
        string first = words[0].Text.ToUpperInvariant();

        // Only a literal number is read as the count; SQL Server also takes SET ROWCOUNT
        // @variable, which int.Parse here cannot read.
        if (first == "SET" && words.Count == 3 && words[1].Is("ROWCOUNT"))
            return new RewrittenStatement(null, null, [], int.Parse(words[2].Text));
        bool exec = first is "EXEC" or "EXECUTE";
        if (exec || (words.Count == 1 && BareProcedures.Contains(words[0].Text)))
        {
            int name = exec ? 1 : 0;
            var args = words.Skip(name + 1).Where(x => x.Text != ",")
                .Select(x => x.Kind == Kind.Str ? x.Text[1..^1].Replace("''", "'") : x.Text).ToList();
            return new RewrittenStatement(null, words[name].Text, args, null);
        }

        if (first == "INSERT" && !words[1].Is("INTO")) InsertAfter(t, t.IndexOf(words[0]), "INTO");
        if (first == "DELETE" && !words[1].Is("FROM")) InsertAfter(t, t.IndexOf(words[0]), "FROM");
        if (first == "CREATE") RewriteCreateIndex(t);
        if (first == "ALTER")
        {
            int column = t.FindIndex(x => x.Is("COLUMN"));
            if (column > 0 && t[column - 2].Is("ALTER")) InsertAfter(t, Next(t, column), "TYPE");
        }

        RewriteCalls(t);
        for (int i = 0; i < t.Count; i++)
        {
            Tok tok = t[i];
            // Only a #table after SELECT INTO is made TEMP; elsewhere, as in CREATE TABLE #name,
            // the # marks are just dropped and the table is an ordinary one, unlike SQL Server,
            // where # names a session temporary table and ## a global one.
            if (tok.Is("money")) t[i] = new Tok(Kind.Word, "numeric(19,4)");
            else if (tok.Is("datetime")) t[i] = new Tok(Kind.Word, "timestamp");
            else if (tok.Is("float")) t[i] = new Tok(Kind.Word, "double precision");
            else if (tok.Kind == Kind.Temp && first == "SELECT" && Prev(t, i) is int p && t[p].Is("INTO"))
                t[i] = new Tok(Kind.Word, "TEMP " + tok);
            // A datetime compared with 0 is compared with day 0, 01/01/1900.
            else if (tok.Kind == Kind.Num && tok.Text == "0" && Prev(t, i) is int op && t[op].Text is "=" or ">"
                     && Prev(t, op) is int col && t[col].Is("confirmdate"))
                t[i] = new Tok(Kind.Str, "'1900-01-01'");
            // rtrim returns text, where ' ' is not blank as it is for T-SQL.
            else if (tok.Kind == Kind.Str && tok.Text.Trim('\'').Trim().Length == 0 && tok.Text.Length > 2
                     && Prev(t, i) is int cmp && t[cmp].Text is "<>" or "!=" or "=" && Prev(t, cmp) is int close
                     && t[close].Text == ")" && Open(t, close) > 0 && t[Open(t, close) - 1].Is("rtrim"))
                t[i] = new Tok(Kind.Str, "''");
        }

        // Only the single token after TOP is taken as the limit, as in TOP 5; SQL Server's TOP
        // (n), TOP n PERCENT and WITH TIES forms are not handled here.
        int top = t.FindIndex(x => x.Is("TOP"));
        string limit = "";
        if (top > 0)
        {
            int count = Next(t, top);
            limit = " LIMIT " + t[count].Text;
            t.RemoveRange(top, count - top + 1);
        }

        for (int i = t.Count - 1; i >= 0; i--)
            if (t[i].Is("SELECT")) RewriteSelectList(t, i);
        // Unlike SQL Server, where SET ROWCOUNT also limits INSERT, DELETE and an UPDATE without a
        // WHERE, this stub limits only SELECT and an UPDATE that has a condition.
        if (first == "UPDATE") RewriteUpdate(t, rowCount);
        if (rowCount > 0 && first == "SELECT") limit = " LIMIT " + rowCount;

        return new RewrittenStatement(string.Concat(t) + limit, null, [], null);
    }

    /// <summary>A table name as the procedures receive it, brackets removed.</summary>
    public static string TableName(string name) => string.Concat(Tokenize(name));

    private static List<Tok> Tokenize(string s)
    {
        var tokens = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            int start = i;
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                // A comment counts as the line break that ends it.
                while (i < s.Length && s[i] != '\n') i++;
                tokens.Add(new Tok(Kind.Space, "\n"));
            }
            else if (char.IsWhiteSpace(c))
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                tokens.Add(new Tok(Kind.Space, s[start..i]));
            }
            else if (c == '\'')
            {
                i++;
                while (i < s.Length && (s[i] != '\'' || (i + 1 < s.Length && s[i + 1] == '\'')))
                    i += s[i] == '\'' ? 2 : 1;
                i++;
                tokens.Add(new Tok(Kind.Str, s[start..Math.Min(i, s.Length)]));
            }
            else if (c == '[')
            {
                // The name ends at the first ], so T-SQL's ]] escape for a bracket inside a name
                // is not handled here.
                i = s.IndexOf(']', i) + 1;
                string name = s[(start + 1)..(i - 1)];
                // Names are folded to lower case, as PostgreSQL folds the unquoted ones.
                tokens.Add(new Tok(Kind.Word, name.All(ch => char.IsLetterOrDigit(ch) || ch == '_')
                    ? name : "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\""));
            }
            else if (c == '#' || char.IsLetter(c) || c == '_' || c == '@')
            {
                while (i < s.Length && s[i] == '#') i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '$')) i++;
                tokens.Add(new Tok(c == '#' ? Kind.Temp : Kind.Word, s[start..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                tokens.Add(new Tok(Kind.Num, s[start..i]));
            }
            else
            {
                i += i + 1 < s.Length && s.Substring(i, 2) is "<=" or ">=" or "<>" or "!=" ? 2 : 1;
                tokens.Add(new Tok(Kind.Sym, s[start..i]));
            }
        }

        return tokens;
    }

    private static int Next(List<Tok> t, int i)
    {
        do i++; while (i < t.Count && t[i].Kind == Kind.Space);
        return i;
    }

    private static int? Prev(List<Tok> t, int i)
    {
        do i--; while (i >= 0 && t[i].Kind == Kind.Space);
        return i >= 0 ? i : null;
    }

    /// <summary>The index of the "(" that the ")" at close matches.</summary>
    private static int Open(List<Tok> t, int close)
    {
        for (int depth = 0, i = close; i >= 0; i--)
        {
            depth += t[i].Text == ")" ? 1 : t[i].Text == "(" ? -1 : 0;
            if (depth == 0) return i;
        }

        return 0;
    }

    /// <summary>The index of the ")" that the "(" at open matches.</summary>
    private static int Close(List<Tok> t, int open)
    {
        for (int depth = 0, i = open; i < t.Count; i++)
        {
            depth += t[i].Text == "(" ? 1 : t[i].Text == ")" ? -1 : 0;
            if (depth == 0) return i;
        }

        return t.Count - 1;
    }

    private static void InsertAfter(List<Tok> t, int i, string text) =>
        t.InsertRange(i + 1, [new Tok(Kind.Space, " "), new Tok(Kind.Word, text)]);

    /// <summary>Index names are per schema in PostgreSQL, so the name is dropped, and CLUSTERED with it.</summary>
    private static void RewriteCreateIndex(List<Tok> t)
    {
        int index = t.FindIndex(x => x.Is("INDEX"));
        if (index < 0) return;
        int on = t.FindIndex(index, x => x.Is("ON"));
        t.RemoveRange(index + 1, on - index - 1);
        t.Insert(index + 1, new Tok(Kind.Space, " "));
        t.RemoveAll(x => x.Is("CLUSTERED") || x.Is("NONCLUSTERED"));
    }

    /// <summary>convert(type, expr) becomes a CAST, and DATEADD(day, n, date) date arithmetic.</summary>
    private static void RewriteCalls(List<Tok> t)
    {
        for (int i = t.Count - 1; i >= 0; i--)
        {
            if (!t[i].Is("convert") && !t[i].Is("DATEADD")) continue;
            int open = Next(t, i), close = Close(t, open);
            var args = SplitList(t, open + 1, close);
            string Arg(int n) => string.Concat(t.GetRange(args[n].Start, args[n].End - args[n].Start));
            // DATEADD's first argument is never read, so n always counts days, whereas SQL Server
            // honours month, year and the other units; a third convert argument, SQL Server's
            // style code, is dropped too.
            string type = Arg(0).Trim();
            string text = t[i].Is("convert")
                ? "CAST(" + Arg(1) + " AS " + (type.Equals("float", StringComparison.OrdinalIgnoreCase) ? "numeric" : type) + ")"
                : "(CAST(" + Arg(2) + " AS timestamp) + (" + Arg(1) + ") * interval '1 day')";
            t.RemoveRange(i, close - i + 1);
            t.InsertRange(i, Tokenize(text));
        }
    }

    /// <summary>The comma-separated parts of t[from..to) at its own paren depth.</summary>
    private static List<(int Start, int End)> SplitList(List<Tok> t, int from, int to, params string[] ends)
    {
        var parts = new List<(int, int)>();
        int depth = 0, start = from, i = from;
        for (; i < to; i++)
        {
            if (t[i].Text == "(") depth++;
            else if (t[i].Text == ")" && --depth < 0) break;
            else if (depth == 0 && t[i].Text == ",") { parts.Add((start, i)); start = i + 1; }
            else if (depth == 0 && ends.Any(t[i].Is)) break;
        }

        parts.Add((start, i));
        return parts;
    }

    /// <summary>T-SQL's "alias = expr" select items become "expr AS alias".</summary>
    private static void RewriteSelectList(List<Tok> t, int select)
    {
        int start = Next(t, select);
        if (start < t.Count && t[start].Is("DISTINCT")) start = Next(t, start);
        var items = SplitList(t, start, t.Count, SelectListEnds);
        for (int n = items.Count - 1; n >= 0; n--)
        {
            int alias = items[n].Start < t.Count && t[items[n].Start].Kind == Kind.Space ? Next(t, items[n].Start) : items[n].Start;
            if (alias >= items[n].End || t[alias].Kind != Kind.Word) continue;
            int eq = Next(t, alias);
            if (eq >= items[n].End || t[eq].Text != "=") continue;
            int end = items[n].End;
            while (t[end - 1].Kind == Kind.Space) end--;
            t.InsertRange(end, [new Tok(Kind.Space, " "), new Tok(Kind.Word, "AS"), new Tok(Kind.Space, " "), t[alias]]);
            t.RemoveRange(alias, eq - alias + 1);
        }
    }

    /// <summary>
    /// PostgreSQL's UPDATE takes neither its target again in FROM nor a qualified SET column; a
    /// target joined in FROM gives its join condition to WHERE, and a row count limits the rows
    /// updated.
    /// </summary>
    private static void RewriteUpdate(List<Tok> t, int rowCount)
    {
        string Text(int from, int to) => string.Concat(t.GetRange(from, to - from)).Trim();
        string Key(int from, int to) => string.Concat(t.GetRange(from, to - from).Where(x => x.Kind != Kind.Space)).ToLowerInvariant();

        int set = t.FindIndex(x => x.Is("SET"));
        string target = Text(1, set);
        var assignments = SplitList(t, set + 1, t.Count, "FROM", "WHERE");
        int after = assignments[^1].End;
        var tables = after < t.Count && t[after].Is("FROM") ? SplitList(t, after + 1, t.Count, "WHERE") : [];
        int where = tables.Count > 0 ? tables[^1].End : after;

        var sets = assignments.Select(a =>
        {
            string text = Text(a.Start, a.End);
            string column = text[..text.IndexOf('=')];
            return column[(column.LastIndexOf('.') + 1)..].Trim() + " " + text[text.IndexOf('=')..];
        });
        var kept = new List<string>();
        var conditions = new List<string>();
        foreach (var (start, end) in tables)
        {
            int join = t.FindIndex(start, end - start, x => x.Is("JOIN"));
            if (Key(start, join < 0 ? end : join) != Key(1, set)) kept.Add(Text(start, end));
            else if (join >= 0)
            {
                int on = t.FindIndex(join, end - join, x => x.Is("ON"));
                kept.Add(Text(join + 1, on));
                conditions.Add(Text(on + 1, end));
            }
        }

        if (where < t.Count) conditions.Add(Text(where + 1, t.Count));
        string condition = conditions.Count > 1 ? "(" + string.Join(") AND (", conditions) + ")" : conditions.FirstOrDefault() ?? "";
        if (rowCount > 0 && condition != "")
            condition = "ctid IN (SELECT ctid FROM " + target + " WHERE " + condition + " LIMIT " + rowCount + ")";

        string sql = "UPDATE " + target + " SET " + string.Join(", ", sets) + (kept.Count > 0 ? " FROM " + string.Join(", ", kept) : "")
                     + (condition != "" ? " WHERE " + condition : "");
        t.Clear();
        t.AddRange(Tokenize(sql));
    }
}
