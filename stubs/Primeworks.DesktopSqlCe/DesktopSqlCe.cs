// Stand-in for Primeworks.DesktopSqlCe, the licensed library that reaches SQL CE databases on a
// Windows CE unit over ActiveSync. The library cannot be had here, and no licence server answers:
// every licence is refused. Opening a pipe or a connection fails with SqlCeException, and every
// call that needs an open database fails as it does on a closed one. Only the members that the
// Hardware library calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Primeworks.DesktopSqlCe
{
	/// <summary>
	/// Every route to an open database ends in License.Check, which throws unconditionally.
	/// Pipe.OpenLocal and OpenRAPI throw before IsOpen is set, so SqlCeDatabase.Open sees a closed
	/// pipe, checks again and throws. SqlCeConnection.Open throws before State leaves Closed.
	/// Commands, adapters, tables and rowsets therefore all end in the closed-database error, while
	/// SqlCeDataReader only walks a DataTable it is handed.
	/// </summary>
	public class SqlCeException : Exception
	{
		public SqlCeException(string message) : base(message) { }
	}

	public class License
	{
		public readonly string Licensee;
		public readonly string Key;
		public License(string licensee, string key) { Licensee = licensee; Key = key; }

		// No licence server can be reached: the licence is never valid.
		internal void Check()
		{
			throw new SqlCeException("The license for '" + Licensee + "' is not valid.");
		}
	}

	public class Pipe
	{
		private readonly License m_license;
		public int Timeout;
		public bool IsOpen { get; private set; }
		public Pipe(License license) { m_license = license; }
		internal License License { get { return m_license; } }
		public void OpenLocal() { m_license.Check(); IsOpen = true; }
		public void OpenRAPI() { m_license.Check(); IsOpen = true; }
		public void Close() { IsOpen = false; }
	}

	public class SqlCeColumn
	{
		public string Name;
		public int Size;
		public SqlCeType Type;
	}

	public class SqlCeType
	{
		public DbType DbType;
	}

	public class SqlCeColumnCollection : List<SqlCeColumn>
	{
		public bool Contains(string name) { return Exists(c => c.Name == name); }
	}

	internal static class Closed
	{
		internal static SqlCeException Error() { return new SqlCeException("The database is not open."); }
	}

	public class SqlCeTable
	{
		public string Name;
		public SqlCeColumnCollection Columns = new SqlCeColumnCollection();
		public void LoadSchema() { throw Closed.Error(); }
		public SqlCeRowset Open() { throw Closed.Error(); }
	}

	public class SqlCeRowset : IDisposable
	{
		public SqlCeColumnCollection Columns = new SqlCeColumnCollection();
		public void PrepareRow() { throw Closed.Error(); }
		public void SetValue(string column, object value) { throw Closed.Error(); }
		public void Insert() { throw Closed.Error(); }
		public void Close() { }
		public void Dispose() { }
	}

	public class SqlCeTableCollection : IEnumerable
	{
		private readonly List<SqlCeTable> m_tables = new List<SqlCeTable>();
		public SqlCeTable this[string name] { get { return m_tables.Find(t => t.Name == name); } }
		public IEnumerator GetEnumerator() { return m_tables.GetEnumerator(); }
	}

	public class SqlCeDatabase
	{
		private readonly Pipe m_pipe;
		public readonly string FileName;
		public int FlushInterval;
		public bool IsOpen { get; private set; }
		public SqlCeTableCollection Tables = new SqlCeTableCollection();
		public SqlCeDatabase(Pipe pipe, string fileName) { m_pipe = pipe; FileName = fileName; }
		public bool Open()
		{
			if (m_pipe == null) throw new SqlCeException("There is no pipe.");
			if (!m_pipe.IsOpen) m_pipe.License.Check();
			IsOpen = true;
			return IsOpen;
		}
		public void Close() { IsOpen = false; }
		public void LoadSchema() { if (!IsOpen) throw Closed.Error(); }
	}

	public class SqlCeConnection
	{
		public License License;
		public SqlCeDatabase SqlCeDatabase { get; private set; }
		public ConnectionState State { get; private set; }
		public string Database { get { return SqlCeDatabase == null ? "" : SqlCeDatabase.FileName; } }
		public SqlCeConnection(SqlCeDatabase db) { SqlCeDatabase = db; State = ConnectionState.Closed; }
		public void Open()
		{
			if (License == null) throw new SqlCeException("No license was given.");
			License.Check();
			State = ConnectionState.Open;
		}
		public void Close() { State = ConnectionState.Closed; }
		internal void Require() { if (State != ConnectionState.Open) throw Closed.Error(); }
	}

	public class SqlCeParameter
	{
		public string ParameterName;
		public SqlDbType SqlDbType;
		public int Size;
		public string SourceColumn;
		public object Value;
	}

	public class SqlCeParameterCollection : List<SqlCeParameter>
	{
		public SqlCeParameter this[string name] { get { return Find(p => p.ParameterName == name); } }
		public bool Contains(string name) { return this[name] != null; }
		public SqlCeParameter Add(string name, SqlDbType type, int size, string sourceColumn)
		{
			SqlCeParameter p = new SqlCeParameter { ParameterName = name, SqlDbType = type, Size = size, SourceColumn = sourceColumn };
			Add(p);
			return p;
		}
	}

	public class SqlCeCommand
	{
		public string CommandText;
		public int CommandTimeout;
		public SqlCeConnection Connection;
		public SqlCeParameterCollection Parameters = new SqlCeParameterCollection();
		public SqlCeCommand() { }
		public SqlCeCommand(string text, SqlCeConnection connection) { CommandText = text; Connection = connection; }
		private void Require() { if (Connection == null) throw Closed.Error(); Connection.Require(); }
		public void Prepare() { Require(); }
		public int ExecuteNonQuery() { Require(); return 0; }
		public object ExecuteScalar() { Require(); return null; }
		public SqlCeDataReader ExecuteReader() { Require(); return null; }
	}

	public class SqlCeDataReader
	{
		private readonly DataTable m_table;
		private int m_row = -1;
		public SqlCeDataReader(DataTable table) { m_table = table; }
		public int FieldCount { get { return m_table.Columns.Count; } }
		public string GetName(int i) { return m_table.Columns[i].ColumnName; }
		public object this[string name] { get { return m_table.Rows[m_row][name]; } }
		public bool Read() { return ++m_row < m_table.Rows.Count; }
		public void Close() { m_row = m_table.Rows.Count; }
	}

	public class SqlCeDataAdapter
	{
		public SqlCeCommand SelectCommand, InsertCommand, UpdateCommand, DeleteCommand;
		public SqlCeDataAdapter() { }
		public SqlCeDataAdapter(string selectText, SqlCeConnection connection) { SelectCommand = new SqlCeCommand(selectText, connection); }
		public int Fill(DataTable table) { SelectCommand.ExecuteReader(); return 0; }
		public int Fill(DataSet set, string table) { SelectCommand.ExecuteReader(); return 0; }
		public int Update(DataTable table) { UpdateCommand.Prepare(); return 0; }
	}
}
