/*
 * Loads every codes-list row whose key starts with CLOS into memory when the object is built,
 * sorted by description, and then serves the rows by index. Each field is kept untrimmed.
 */
using System.Collections.Generic;

namespace MiroZo.Server.TrialDisbursement.Data;

public sealed class CloseCodeList
{
    private readonly List<CloseCode> _items = new();

    public CloseCodeList(TrusteeConnection connection)
    {
        // A failure while reading reaches the caller, so a short list is never a failed read.
        var rs = connection.Execute("select * from codeslist where codeskey like 'CLOS%' order by codesdescrp asc");
        while (!rs.Eof)
        {
            _items.Add(new CloseCode(
                DbValue.GetString(rs, "CodesKey", useTrim: false),
                DbValue.GetString(rs, "CodesDescrp", useTrim: false),
                DbValue.GetString(rs, "CodesAction", useTrim: false)));
            rs.MoveNext();
        }
        rs.Close();
    }

    public int ItemCount => _items.Count;

    /// <summary>
    /// Indexes run from zero to ItemCount minus one, and an out-of-range index throws from the
    /// underlying list.
    /// </summary>
    public CloseCode this[int itemIndex] => _items[itemIndex];
}
