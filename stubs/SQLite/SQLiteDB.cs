// Replacement for the SQLiteKit Unity asset (SQLiteDB, SQLiteQuery, DataType): a local SQLite database over Microsoft.Data.Sqlite
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.Sqlite;

// SQLite's fundamental types (the values of sqlite3_column_type)
public enum DataType
{
	INTEGER = 1,
	FLOAT = 2,
	TEXT = 3,
	BLOB = 4,
	NULL = 5
}

public class SQLiteDB
{
	internal SqliteConnection Connection { get; private set; }

	public void Open (string path)
	{
		Connection = new SqliteConnection ("Data Source=" + path);
		Connection.Open ();
	}

	public void Close ()
	{
		if (Connection != null) {
			Connection.Dispose ();
			Connection = null;
		}
	}
}

// One statement: bind the positional '?' parameters in order, then Step through the rows.
// A statement that is not a query runs on its first Step; binding again after a Step starts the next run (one statement, many rows).
public class SQLiteQuery
{
	private readonly SQLiteDB db;
	private readonly string sql;
	private readonly List<string> bound = new List<string> ();
	private SqliteCommand command;
	private SqliteDataReader reader;
	private bool onRow;

	public SQLiteQuery (SQLiteDB db, string sql)
	{
		this.db = db;
		this.sql = NumberParameters (sql);
	}

	public string[] Names
	{
		get {
			if (reader == null) {
				return new string[0];
			}
			var names = new string[reader.FieldCount];
			for (int i = 0; i < names.Length; i++) {
				names[i] = reader.GetName (i);
			}
			return names;
		}
	}

	public void Bind (string value)
	{
		if (command != null) {
			Release ();
		}
		bound.Add (value);
	}

	public bool Step ()
	{
		if (command == null) {
			command = db.Connection.CreateCommand ();
			command.CommandText = sql;
			for (int i = 0; i < bound.Count; i++) {
				command.Parameters.AddWithValue ("?" + (i + 1), (object)bound[i] ?? DBNull.Value);
			}
			reader = command.ExecuteReader ();
		}
		onRow = reader.Read ();
		return onRow;
	}

	// the type of the current row's value; NULL when there is no row
	public DataType GetFieldType (string name)
	{
		int i = reader.GetOrdinal (name);
		if (!onRow || reader.IsDBNull (i)) {
			return DataType.NULL;
		}
		Type type = reader.GetFieldType (i);
		if (type == typeof (long)) {
			return DataType.INTEGER;
		}
		if (type == typeof (double)) {
			return DataType.FLOAT;
		}
		if (type == typeof (string)) {
			return DataType.TEXT;
		}
		return DataType.BLOB;
	}

	// as sqlite3_column_int: the low 32 bits
	public int GetInteger (string name)
	{
		return unchecked ((int)reader.GetInt64 (reader.GetOrdinal (name)));
	}

	public string GetString (string name)
	{
		return reader.GetString (reader.GetOrdinal (name));
	}

	// as sqlite3_reset: the next Bind starts the next run
	public void Reset ()
	{
		Release ();
	}

	public void Release ()
	{
		if (reader != null) {
			reader.Dispose ();
			reader = null;
		}
		if (command != null) {
			command.Dispose ();
			command = null;
		}
		bound.Clear ();
		onRow = false;
	}

	// SQLite binds a nameless '?' only by index, which Microsoft.Data.Sqlite lacks: number them ?1, ?2, ... (outside quoted text)
	private static string NumberParameters (string sql)
	{
		var sb = new StringBuilder ();
		int count = 0;
		char quote = '\0';
		foreach (char c in sql) {
			if (quote != '\0') {
				if (c == quote) {
					quote = '\0';
				}
			} else if (c == '\'' || c == '"') {
				quote = c;
			} else if (c == '?') {
				sb.Append ('?').Append (++count);
				continue;
			}
			sb.Append (c);
		}
		return sb.ToString ();
	}
}
