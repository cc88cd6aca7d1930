/*
 * Wraps a data reader as a cursor with Eof, MoveNext and by-name Value lookup, in one of two modes
 * chosen at construction. Buffered mode copies every row into memory with DBNull turned into null,
 * then disposes the reader and command, so MoveFirst can rewind. Forward-only mode keeps the
 * reader and command, reads one row ahead, and releases both once Read returns false or Close
 * runs. Callers test Eof before Value and call MoveNext to advance.
 */
using System.Data;
using System.Data.Common;

namespace MiroZo.Server.TrialDisbursement.Data;

/// <summary>
/// An ADO-like recordset over a <see cref="DbDataReader"/>. In forward-only mode the recordset owns the
/// reader and its <see cref="DbCommand"/>; in buffered mode all rows are read up front.
/// </summary>
public sealed class AdoRecordset : IDisposable
{
    private DbCommand? _command;
    private DbDataReader? _reader;

    private readonly string[] _fieldNames;
    private readonly Dictionary<string, int> _ordinals;

    // Buffered-mode state (client-cursor emulation; see the buffered constructor).
    private readonly List<object?[]>? _bufferedRows;
    private int _bufferIndex;

    private object?[]? _currentRow;
    private bool _eof;
    private bool _closed;

    internal AdoRecordset(DbCommand command, DbDataReader reader, bool bufferAll)
    {
        _fieldNames = new string[reader.FieldCount];
        // Case-insensitive, so "NAME" and "name" resolve to the same column.
        _ordinals = new Dictionary<string, int>(reader.FieldCount, StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < reader.FieldCount; i++)
        {
            _fieldNames[i] = reader.GetName(i);
            // First-wins, matching rs.Fields(name).
            _ordinals.TryAdd(_fieldNames[i], i);
        }

        if (bufferAll)
        {
            _bufferedRows = [];
            // One scratch array is reused by GetValues for every row, so each row is copied into
            // its own array before buffering.
            var values = new object?[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                var copy = new object?[reader.FieldCount];
                for (var i = 0; i < values.Length; i++)
                {
                    copy[i] = values[i] is DBNull ? null : values[i];
                }

                _bufferedRows.Add(copy);
            }

            // Reader and command are disposed here and never stored, so ReleaseReader has nothing
            // to free in buffered mode.
            reader.Dispose();
            command.Dispose();

            _bufferIndex = 0;
            _eof = _bufferedRows.Count == 0;
            _currentRow = _eof ? null : _bufferedRows[0];
        }
        else
        {
            _command = command;
            _reader = reader;
            // Reading ahead makes the first row current at once; an empty result sets Eof and
            // frees the reader immediately.
            _eof = !reader.Read();
            if (_eof)
            {
                ReleaseReader();
            }
        }
    }

    public bool Eof => _eof;

    public int State => _closed ? (int)ObjectStateEnum.adStateClosed : (int)ObjectStateEnum.adStateOpen;

    public void MoveNext()
    {
        if (_bufferedRows != null)
        {
            // The index stops at Count, so extra MoveNext calls keep Eof true without overrunning;
            // with 2 rows it goes 0, 1, 2 and stays 2.
            if (_bufferIndex < _bufferedRows.Count)
            {
                _bufferIndex++;
            }

            _eof = _bufferIndex >= _bufferedRows.Count;
            _currentRow = _eof ? null : _bufferedRows[_bufferIndex];
            return;
        }

        // A null reader means the end was reached or Close ran, so further moves only keep Eof
        // set.
        if (_reader == null)
        {
            _eof = true;
            return;
        }

        _eof = !_reader.Read();
        if (_eof)
        {
            ReleaseReader();
        }
    }

    /// <summary>Buffered (client-cursor) mode only: reposition to the first row.</summary>
    public void MoveFirst()
    {
        if (_bufferedRows == null)
        {
            throw new InvalidOperationException("MoveFirst requires a client-cursor (buffered) recordset.");
        }

        _bufferIndex = 0;
        _eof = _bufferedRows.Count == 0;
        _currentRow = _eof ? null : _bufferedRows[0];
    }

    public int FieldCount => _fieldNames.Length;

    public string FieldName(int index) => _fieldNames[index];

    public bool FieldExists(string fieldName) => _ordinals.ContainsKey(fieldName);

    /// <summary>Throws <see cref="ArgumentException"/> when the field does not exist.</summary>
    public object? Value(string fieldName)
    {
        if (!_ordinals.TryGetValue(fieldName, out var i))
        {
            throw new ArgumentException($"Field '{fieldName}' not found in recordset.");
        }

        if (_bufferedRows != null)
        {
            if (_currentRow == null)
            {
                throw new InvalidOperationException("Recordset is not positioned on a row (EOF or closed).");
            }

            return _currentRow[i];
        }

        // A null reader means forward-only mode reached the end or was closed. Otherwise the value
        // comes straight from the reader, with DBNull mapped to null as in buffered rows.
        if (_reader == null)
        {
            throw new InvalidOperationException("Recordset is not positioned on a row (EOF or closed).");
        }

        return _reader.IsDBNull(i) ? null : _reader.GetValue(i);
    }

    public void Close()
    {
        // Buffered rows stay in memory, so Value throws here but MoveFirst can still rewind them,
        // while State stays closed.
        _closed = true;
        _eof = true;
        _currentRow = null;
        ReleaseReader();
    }

    public void Dispose() => Close();

    private void ReleaseReader()
    {
        _reader?.Dispose();
        _reader = null;
        _command?.Dispose();
        _command = null;
    }
}
