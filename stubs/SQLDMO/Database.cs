// Stands in for the SQLDMO library, SQL Server's COM management library: one MariaDB schema, with
// its base tables, procedures and views read from information_schema.
using System;
using System.Collections.Generic;
using MySqlConnector;

namespace SQLDMO
{
	public class Database
	{
		private MySqlConnection m_connection;
		public string Name;

		internal Database(MySqlConnection connection, string name)
		{
			m_connection = connection;
			Name = name;
		}

		// Each list is read whole before it is handed back, so that the caller may script one
		// object on the same connection while it walks the list.
		public List<Table> Tables
		{
			get
			{
				return ReadNames(m_connection, "SELECT TABLE_NAME FROM information_schema.TABLES" +
					" WHERE TABLE_SCHEMA = @schema AND TABLE_TYPE = 'BASE TABLE'", Name).ConvertAll(name => new Table(this, name));
			}
		}
		public List<StoredProcedure> StoredProcedures
		{
			get
			{
				return ReadNames(m_connection, "SELECT ROUTINE_NAME FROM information_schema.ROUTINES" +
					" WHERE ROUTINE_SCHEMA = @schema AND ROUTINE_TYPE = 'PROCEDURE'", Name).ConvertAll(name => new StoredProcedure(this, name));
			}
		}
		public List<View> Views
		{
			get
			{
				return ReadNames(m_connection, "SELECT TABLE_NAME FROM information_schema.VIEWS" +
					" WHERE TABLE_SCHEMA = @schema", Name).ConvertAll(name => new View(this, name));
			}
		}

		internal static List<string> ReadNames(MySqlConnection connection, string sql, string schema)
		{
			List<string> names = new List<string>();
			using (MySqlCommand cmd = new MySqlCommand(sql, connection))
			{
				cmd.Parameters.AddWithValue("@schema", schema);
				using (MySqlDataReader reader = cmd.ExecuteReader())
					while (reader.Read()) names.Add(reader.GetString(0));
			}
			return names;
		}

		/// <summary>
		/// Asks the server for the object's CREATE statement, with the schema as the current
		/// database so that the names inside it are not qualified by it.
		/// </summary>
		internal string ShowCreate(string kind, string name)
		{
			m_connection.ChangeDatabase(Name);
			string sql = "SHOW CREATE " + kind.ToUpper() + " `" + name.Replace("`", "``") + "`";
			using (MySqlCommand cmd = new MySqlCommand(sql, m_connection))
			using (MySqlDataReader reader = cmd.ExecuteReader())
			{
				reader.Read();
				return reader.GetString(reader.GetOrdinal("Create " + kind));
			}
		}
	}
}
