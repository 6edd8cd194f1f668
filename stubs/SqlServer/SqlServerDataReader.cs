// Stand-in for Microsoft SQL Server (which cannot run here): runs the program's T-SQL on SQLite.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Wraps a SQLite reader and returns values with SQL Server's types: the declared T-SQL type of a
    /// column (kept as tsql_&lt;type&gt;) decides (bit → bool, int → Int32, decimal/money → decimal with
    /// the declared scale, datetime → DateTime ...). Expression columns: Int64 → Int32 when it fits,
    /// double → decimal (rounded to 10 places).
    /// </summary>
    public sealed class SqlServerDataReader : DbDataReader
    {
        enum Kind { Expression, Bool, Byte, Short, Int, Long, Decimal, Double, Single, DateTime, Guid, String, Bytes }

        readonly SqliteCommand command;
        readonly SqliteDataReader reader;
        readonly SqlServerConnection closeConnection;
        readonly Kind[] kinds;
        readonly int[] scales;
        readonly string[] typeNames;
        readonly Type[] types;
        readonly bool hasFirstRow;
        bool beforeFirst = true, closed;

        internal SqlServerDataReader(SqliteCommand command, SqliteDataReader reader, SqlServerConnection closeConnection)
        {
            this.command = command;
            this.reader = reader;
            this.closeConnection = closeConnection;
            int n = reader.FieldCount;
            kinds = new Kind[n];
            scales = new int[n];
            typeNames = new string[n];
            types = new Type[n];
            for (int i = 0; i < n; i++) Declared(i);
            try { hasFirstRow = reader.Read(); }
            catch (SqliteException e) { throw TSql.Error(e); }
            for (int i = 0; i < n; i++) types[i] = TypeOf(i);
        }

        void Declared(int i)
        {
            string decl = (reader.GetDataTypeName(i) ?? "").Trim().ToLowerInvariant();
            scales[i] = -1;
            if (!decl.StartsWith("tsql_")) { kinds[i] = Kind.Expression; typeNames[i] = ""; return; }
            decl = decl.Substring(5);
            var m = Regex.Match(decl, @"^(\w+)(?: real)?\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
            string t = m.Groups[1].Value;
            typeNames[i] = t;
            switch (t)
            {
                case "bit": kinds[i] = Kind.Bool; break;
                case "tinyint": kinds[i] = Kind.Byte; break;
                case "smallint": kinds[i] = Kind.Short; break;
                case "int": kinds[i] = Kind.Int; break;
                case "bigint": kinds[i] = Kind.Long; break;
                case "decimal": case "numeric":
                    kinds[i] = Kind.Decimal;
                    scales[i] = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                    break;
                case "money": case "smallmoney": kinds[i] = Kind.Decimal; scales[i] = 4; break;
                case "float": kinds[i] = Kind.Double; break;
                case "real": kinds[i] = Kind.Single; break;
                case "datetime": case "smalldatetime": case "date": case "datetime2": kinds[i] = Kind.DateTime; break;
                case "uniqueidentifier": kinds[i] = Kind.Guid; break;
                case "binary": case "varbinary": case "image": kinds[i] = Kind.Bytes; break;
                default: kinds[i] = Kind.String; break;
            }
        }

        Type TypeOf(int i)
        {
            switch (kinds[i])
            {
                case Kind.Bool: return typeof(bool);
                case Kind.Byte: return typeof(byte);
                case Kind.Short: return typeof(short);
                case Kind.Int: return typeof(int);
                case Kind.Long: return typeof(long);
                case Kind.Decimal: return typeof(decimal);
                case Kind.Double: return typeof(double);
                case Kind.Single: return typeof(float);
                case Kind.DateTime: return typeof(DateTime);
                case Kind.Guid: return typeof(Guid);
                case Kind.String: return typeof(string);
                case Kind.Bytes: return typeof(byte[]);
            }
            if (!hasFirstRow) return typeof(object);
            object v = GetValue(i);
            return v is DBNull ? typeof(object) : v.GetType();
        }

        public override object GetValue(int i)
        {
            object raw;
            try { raw = reader.GetValue(i); }
            catch (SqliteException e) { throw TSql.Error(e); }
            if (raw == null || raw is DBNull) return DBNull.Value;
            switch (kinds[i])
            {
                case Kind.Bool:
                    if (raw is string) return ToNumber(raw, i) != 0;
                    return Convert.ToDouble(raw) != 0;
                case Kind.Byte: return Convert.ToByte(ToNumber(raw, i));
                case Kind.Short: return Convert.ToInt16(ToNumber(raw, i));
                case Kind.Int: return Convert.ToInt32(ToNumber(raw, i));
                case Kind.Long: return Convert.ToInt64(ToNumber(raw, i));
                case Kind.Decimal:
                    decimal d = ToNumber(raw, i);
                    return decimal.Parse(decimal.Round(d, scales[i]).ToString("F" + scales[i], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                case Kind.Double: return raw is string ? (double)ToNumber(raw, i) : Convert.ToDouble(raw);
                case Kind.Single: return raw is string ? (float)ToNumber(raw, i) : Convert.ToSingle(raw);
                case Kind.DateTime:
                    DateTime? dt = raw is string ? TSql.ParseDate((string)raw) : null;
                    if (dt == null) throw new SqlServerException("Conversion failed when converting date and/or time from character string (" + raw + ").");
                    return dt.Value;
                case Kind.Guid:
                    Guid g;
                    if (Guid.TryParse(Convert.ToString(raw, CultureInfo.InvariantCulture), out g)) return g;
                    throw new SqlServerException("Conversion failed when converting from a character string to uniqueidentifier.");
                case Kind.String: return raw is string ? raw : Convert.ToString(raw, CultureInfo.InvariantCulture);
                case Kind.Bytes: return raw;
            }
            if (raw is long)
            {
                long l = (long)raw;
                return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
            }
            if (raw is double)
            {
                try { return Math.Round(Convert.ToDecimal((double)raw), 10); }
                catch (OverflowException) { return raw; }
            }
            return raw;
        }

        decimal ToNumber(object raw, int i)
        {
            if (raw is long) return (long)raw;
            if (raw is double) return Convert.ToDecimal((double)raw);
            if (raw is string)
            {
                decimal? d = TSql.ParseNumber((string)raw);
                if (d.HasValue) return d.Value;
                throw new SqlServerException("Error converting data type varchar to " + typeNames[i] + " ('" + raw + "').");
            }
            return Convert.ToDecimal(raw, CultureInfo.InvariantCulture);
        }

        public override bool Read()
        {
            if (beforeFirst) { beforeFirst = false; return hasFirstRow; }
            try { return reader.Read(); }
            catch (SqliteException e) { throw TSql.Error(e); }
        }

        public override int FieldCount { get { return kinds.Length; } }
        public override int VisibleFieldCount { get { return kinds.Length; } }
        public override bool HasRows { get { return hasFirstRow; } }
        public override bool IsClosed { get { return closed; } }
        public override int RecordsAffected { get { return reader.RecordsAffected; } }
        public override int Depth { get { return 0; } }
        /// <summary>
        /// This always returns false, because the command hands over only the last statement's
        /// rows; SqlDataReader returns true while a batch still has more result sets.
        /// </summary>
        public override bool NextResult() { return false; }

        public override string GetName(int i) { return reader.GetName(i); }
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }
        public override Type GetFieldType(int i) { return types[i]; }
        /// <summary>
        /// A column with a declared type gives its T-SQL name, such as "decimal". An expression
        /// column gives the .NET type name, such as "Int32" or "Object", where SqlDataReader would
        /// give a SQL Server type name.
        /// </summary>
        public override string GetDataTypeName(int i) { return typeNames[i] != "" ? typeNames[i] : types[i].Name; }

        public override object this[int i] { get { return GetValue(i); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override bool IsDBNull(int i) { return GetValue(i) is DBNull; }
        /// <summary>
        /// These getters convert through Convert, so GetInt32 on a decimal column returns a rounded
        /// number. SqlDataReader's typed getters instead throw InvalidCastException when the
        /// column's type does not match.
        /// </summary>
        public override bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public override byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public override char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public override DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
        public override decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public override double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public override float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public override Guid GetGuid(int i) { object v = GetValue(i); return v is Guid ? (Guid)v : new Guid(Convert.ToString(v)); }
        public override short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public override int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public override long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public override string GetString(int i) { return Convert.ToString(GetValue(i), CultureInfo.InvariantCulture); }

        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length)
        {
            var b = (byte[])GetValue(i);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - offset));
            Array.Copy(b, offset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length)
        {
            string s = GetString(i);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - offset));
            s.CopyTo((int)offset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override DataTable GetSchemaTable()
        {
            var t = new DataTable("SchemaTable");
            t.Columns.Add("ColumnName", typeof(string));
            t.Columns.Add("ColumnOrdinal", typeof(int));
            t.Columns.Add("ColumnSize", typeof(int));
            t.Columns.Add("NumericPrecision", typeof(short));
            t.Columns.Add("NumericScale", typeof(short));
            t.Columns.Add("DataType", typeof(Type));
            t.Columns.Add("AllowDBNull", typeof(bool));
            t.Columns.Add("IsReadOnly", typeof(bool));
            t.Columns.Add("IsUnique", typeof(bool));
            t.Columns.Add("IsKey", typeof(bool));
            t.Columns.Add("IsAutoIncrement", typeof(bool));
            t.Columns.Add("IsLong", typeof(bool));
            t.Columns.Add("BaseColumnName", typeof(string));
            t.Columns.Add("DataTypeName", typeof(string));
            // Each row gets fixed metadata: ColumnSize -1, no precision, AllowDBNull true, and
            // false for the read-only, unique, key, auto-increment and long flags. SqlDataReader
            // fills these fields from the server's column metadata.
            for (int i = 0; i < FieldCount; i++)
                t.Rows.Add(GetName(i), i, -1, DBNull.Value, scales[i] >= 0 ? (object)(short)scales[i] : DBNull.Value,
                    types[i], true, false, false, false, false, false, GetName(i), GetDataTypeName(i));
            return t;
        }

        public override void Close()
        {
            if (closed) return;
            closed = true;
            reader.Close();
            command.Dispose();
            if (closeConnection != null) closeConnection.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
