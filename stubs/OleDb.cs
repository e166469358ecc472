// Stand-in for System.Data.OleDb with the Access engine (ACE OLE DB), which exists only on Windows.
// It holds just the members RestoranSiparis calls and hands the work on to SQLite through
// Mono.Data.Sqlite: the Data Source file of the program's own connection string is opened as a SQLite
// database with foreign keys enforced, the program's Access SQL is translated where SQLite reads it
// differently, and SQLite's refusals come back with the Access error numbers as SQLState.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { Integer, Currency, Date, VarWChar }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Views = new Guid("6f7c1b3e-2a4d-4e8b-9c51-0d3e7a9b2f61");
    }

    public sealed class OleDbError
    {
        internal OleDbError(string sqlState, string message) { SQLState = sqlState; Message = message; }
        public string SQLState { get; }
        public string Message { get; }
    }

    public sealed class OleDbException : DbException
    {
        internal OleDbException(string sqlState, string message, Exception inner = null) : base(message, inner)
            => Errors = new[] { new OleDbError(sqlState, message) };
        public OleDbError[] Errors { get; }

        /// <summary>SQLite's refusal as the Access error the program expects (3200, 3201, 3022, 3314).</summary>
        internal static OleDbException Ceviri(SqliteException e, string sql)
        {
            var ayrinti = e.Message.Split('\n').Last().Trim();
            var tablo = ayrinti.Contains(": ") ? ayrinti.Substring(ayrinti.IndexOf(": ", StringComparison.Ordinal) + 2).Split('.')[0] : "";
            if (ayrinti.StartsWith("FOREIGN KEY", StringComparison.Ordinal))
                return sql.TrimStart().StartsWith("DELETE", StringComparison.OrdinalIgnoreCase)
                    ? new OleDbException("3200", "The record cannot be deleted or changed because another table includes related records.", e)
                    : new OleDbException("3201", "A related record is required in another table (" + ayrinti + ").", e);
            if (ayrinti.StartsWith("UNIQUE", StringComparison.Ordinal))
                return new OleDbException("3022", "Table '" + tablo + "': duplicate values in the index or primary key (" + ayrinti + ").", e);
            if (ayrinti.StartsWith("NOT NULL", StringComparison.Ordinal))
                return new OleDbException("3314", "Table '" + tablo + "': a required field has no value (" + ayrinti + ").", e);
            return new OleDbException("", ayrinti, e);
        }
    }

    public sealed class OleDbConnection : IDisposable
    {
        private readonly string _dosya;
        internal SqliteConnection Sqlite;

        /// <summary>
        /// Only the Data Source key is read here; Provider and every other key are ignored, whereas
        /// the real connection loads the provider that the string names.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            _dosya = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                .Select(p => p[1].Trim()).FirstOrDefault();
        }

        public void Open()
        {
            // SQLite would create a missing file; Access refuses it.
            if (_dosya == null || !File.Exists(_dosya))
                throw new OleDbException("3024", "Could not find file '" + _dosya + "'.");
            Sqlite = new SqliteConnection("Data Source=" + _dosya);
            try
            {
                Sqlite.Open();
                // A file that is not a database fails here, on its first read.
                using (var k = new SqliteCommand("PRAGMA foreign_keys = ON; SELECT COUNT(*) FROM sqlite_master", Sqlite))
                    k.ExecuteScalar();
            }
            catch (SqliteException e)
            {
                Sqlite.Dispose();
                throw OleDbException.Ceviri(e, "");
            }
        }

        public OleDbTransaction BeginTransaction() => new OleDbTransaction(Sqlite.BeginTransaction());

        /// <summary>
        /// Both arguments are ignored in this stub: the result is always a single TABLE_NAME column
        /// listing the file's views. The real method returns the full schema rowset that the GUID
        /// names, filtered by the restrictions.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            var t = new DataTable();
            using (var a = new SqliteDataAdapter("SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'view' ORDER BY name", Sqlite))
                a.Fill(t);
            return t;
        }

        public void Dispose() => Sqlite?.Dispose();
    }

    /// <summary>
    /// Unlike the real OleDbTransaction, this class has no Dispose, so it cannot stand in a using
    /// block.
    /// </summary>
    public sealed class OleDbTransaction
    {
        internal readonly SqliteTransaction Sqlite;
        internal OleDbTransaction(SqliteTransaction tx) { Sqlite = tx; }
        public void Commit() => Sqlite.Commit();
        public void Rollback() => Sqlite.Rollback();
    }

    public sealed class OleDbParameter
    {
        public OleDbType OleDbType { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbCommand : IDisposable
    {
        private readonly string _sql;
        private readonly OleDbConnection _c;
        private readonly OleDbTransaction _tx;

        public OleDbCommand(string sql, OleDbConnection connection, OleDbTransaction transaction = null)
        {
            _sql = sql; _c = connection; _tx = transaction;
        }

        public List<OleDbParameter> Parameters { get; } = new List<OleDbParameter>();

        public OleDbParameter CreateParameter() => new OleDbParameter();

        /// <summary>The SQLite command: the translated text, '?' parameters in their order.</summary>
        internal SqliteCommand Sqlite()
        {
            var k = new SqliteCommand(AccessSql.Ceviri(_sql), _c.Sqlite, _tx?.Sqlite);
            foreach (var p in Parameters) k.Parameters.Add(new SqliteParameter { Value = p.Value ?? DBNull.Value });
            return k;
        }

        internal T Calistir<T>(Func<SqliteCommand, T> islem)
        {
            try { return islem(Sqlite()); }
            catch (SqliteException e) { throw OleDbException.Ceviri(e, _sql); }
        }

        public int ExecuteNonQuery() => Calistir(k => { using (k) return k.ExecuteNonQuery(); });
        public object ExecuteScalar() => Calistir(k => { using (k) { var s = k.ExecuteScalar(); return s is double d ? (decimal)d : s; } });
        // The reader keeps its command until it is closed.
        public DbDataReader ExecuteReader(CommandBehavior behavior) => Calistir<DbDataReader>(k => k.ExecuteReader(behavior));
        /// <summary>
        /// Empty here, whereas the real OleDbCommand releases its resources when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        private readonly OleDbCommand _k;
        public OleDbDataAdapter(OleDbCommand selectCommand) { _k = selectCommand; }

        /// <summary>Money is kept as REAL (sql/01_tablolar.sql) and reads as decimal, as Access's Currency does.</summary>
        public int Fill(DataTable dataTable) => _k.Calistir(k =>
        {
            var okunan = new DataTable();
            using (k) using (var a = new SqliteDataAdapter(k)) a.Fill(okunan);
            foreach (DataColumn c in okunan.Columns)
                dataTable.Columns.Add(c.ColumnName, c.DataType == typeof(double) ? typeof(decimal) : c.DataType);
            foreach (DataRow r in okunan.Rows) dataTable.Rows.Add(r.ItemArray);
            return okunan.Rows.Count;
        });

        public void Dispose() { }
    }

    /// <summary>Access SQL as SQLite reads it: '&amp;' joins text (Null as empty), TOP n, @@IDENTITY.</summary>
    internal static class AccessSql
    {
        internal static string Ceviri(string sql)
        {
            var t = Parcala(sql);
            var ac = new int[t.Count + 1];
            var kapa = new int[t.Count + 1];
            var limit = new string[t.Count + 1];
            var sarilan = new HashSet<(int, int)>();
            var acik = new Stack<(int Derinlik, string N)>();
            int derinlik = 0;
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i] == "(") derinlik++;
                else if (t[i] == ")")
                {
                    if (acik.Count > 0 && acik.Peek().Derinlik == derinlik) limit[i] = acik.Pop().N;
                    derinlik--;
                }
                else if (t[i] == "&")
                {
                    sarilan.Add(Terim(t, Atla(t, i - 1, -1), -1));
                    sarilan.Add(Terim(t, Atla(t, i + 1, 1), 1));
                }
                else if (t[i].Equals("TOP", StringComparison.OrdinalIgnoreCase) && i > 1 &&
                         t[Atla(t, i - 1, -1)].Equals("SELECT", StringComparison.OrdinalIgnoreCase))
                {
                    int n = Atla(t, i + 1, 1);
                    acik.Push((derinlik, t[n]));
                    t[i] = ""; t[n] = "";
                }
            }
            foreach (var (bas, son) in sarilan) { ac[bas]++; kapa[son]++; }
            var sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                if (limit[i] != null) sb.Append(" LIMIT ").Append(limit[i]);
                sb.Append(string.Concat(Enumerable.Repeat("IFNULL(", ac[i])));
                sb.Append(t[i] == "&" ? "||" : t[i].Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? "last_insert_rowid()" : t[i]);
                sb.Append(string.Concat(Enumerable.Repeat(", '')", kapa[i])));
            }
            foreach (var (_, n) in acik) sb.Append(" LIMIT ").Append(n);
            return sb.ToString();
        }

        /// <summary>Words (with dots, brackets and @), '...' strings, runs of spaces and single signs.</summary>
        private static List<string> Parcala(string s)
        {
            var t = new List<string>();
            for (int i = 0; i < s.Length;)
            {
                int j = i + 1;
                if (s[i] == '\'') // a string ends at a quote that is not doubled
                    while (j < s.Length && (s[j++] != '\'' || (j < s.Length && s[j] == '\'' && ++j > 0))) { }
                else if (char.IsWhiteSpace(s[i])) while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                else if (Kelime(s[i]))
                    for (bool koseli = s[i] == '['; j < s.Length && (koseli || Kelime(s[j])); j++)
                        koseli = s[j] == '[' || (koseli && s[j] != ']');
                t.Add(s.Substring(i, j - i));
                i = j;
            }
            return t;
        }

        private static bool Kelime(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '@' || c == '[';

        private static int Atla(List<string> t, int i, int yon)
        {
            while (i > 0 && i < t.Count - 1 && t[i].Trim().Length == 0) i += yon;
            return i;
        }

        /// <summary>The operand of '&amp;' that starts (or ends) at i: a word, a function call or a parenthesis.</summary>
        private static (int, int) Terim(List<string> t, int i, int yon)
        {
            int j = i;
            if (yon > 0 && t[i] != "(" && Atla(t, i + 1, 1) < t.Count && t[Atla(t, i + 1, 1)] == "(") j = Atla(t, i + 1, 1);
            if (t[j] == (yon > 0 ? "(" : ")"))
                for (int d = 0; ; j += yon)
                {
                    d += t[j] == "(" ? yon : t[j] == ")" ? -yon : 0;
                    if (d == 0) break;
                }
            if (yon < 0 && t[j] == "(" && j > 0 && Kelime(t[j - 1][0])) j--;
            return yon > 0 ? (i, j) : (j, i);
        }
    }
}
