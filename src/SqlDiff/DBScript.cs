/*
 * Scripts one named table, stored procedure or view, with its drop statement, from one database
 * into a .sql file so App can compare the same object on two servers. ScriptIt connects with a
 * trusted login, finds the database by case-insensitive name and searches only the collections the
 * type switch allows. GetFilePath gives the file that the Script methods write and that
 * DiffGenerator reads. The finally block disconnects and clears the connection.
 */
using System;
using System.IO;
using SQLDMO;

namespace SqlDiff
{
	public class DBScript
	{
		private enum Db_Types
		{
			Defaults,
			Functions,
			Rules,
			SPs,
			Tables,
			Triggers,
			UDTs,
			Views
		}


		private string m_servername;
		private string m_dbname;
		private string m_ScriptObject;
		private string m_type;
		private string m_targetPath;
		private SQLServer m_sqlserver;
		/// <summary>
		/// constructor
		/// </summary>
		public DBScript(string servername, string dbname, string scriptObject, string type)
		{
			m_servername = servername;
			m_dbname = dbname;
			ScriptObject = scriptObject;
			m_targetPath = Path.Combine(Environment.CurrentDirectory, m_servername);
			m_type = type;
		}
		public string ScriptObject
		{
			get { return m_ScriptObject; }
			// A leading "dbo." is stripped, case-sensitively, so "dbo.Orders" and "Orders" give
			// the same file name and match the same object.
			set {
				if (!value.StartsWith("dbo."))
				m_ScriptObject = value;
				else
					m_ScriptObject = value.Substring(4);
			}
		}
		#region Private methods
		private void Connect()
		{
			try
			{
				m_sqlserver = new SQLServerClass();
				m_sqlserver.LoginSecure = true;
				m_sqlserver.Connect(m_servername, "", "");
			}
			catch
			{
				m_sqlserver = null;
				throw;
			}
		}
		private void ScriptTable(Database db)
		{
			// The object is matched case-insensitively, and only the first match is scripted; with
			// no match nothing is written.
			foreach (Table tbl in db.Tables)
				if (tbl.Name.ToLower().Equals(ScriptObject.ToLower()))
				{
					tbl.Script(
						SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject
						| SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops,
						GetFilePath(),
						"",
						SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);
					break;
				}
		}
		private void ScriptStoredProcedure(Database db)
		{
			foreach (StoredProcedure sp in db.StoredProcedures)
				if (sp.Name.ToLower().Equals(ScriptObject.ToLower()))
				{
					sp.Script(
						SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject
						| SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops,
						GetFilePath(),
						SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);
					break;
				}
		}
		private void ScriptView(Database db)
		{
			foreach (View v in db.Views)
				if (v.Name.ToLower().Equals(ScriptObject.ToLower()))
				{
					v.Script(
						SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject
						| SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops,
						GetFilePath(),
						SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);
					break;
				}
		}

		public string GetFilePath()
		{
			// The object name is lowercased. Orders in db1 on srv1 gives srv1/db1_orders.sql.
			return Path.Combine(m_targetPath, m_dbname + "_" + ScriptObject.ToLower() + ".sql");
		}
		#endregion
		public void ScriptIt()
		{
		try{
			if (m_dbname == null) return;
			if (m_sqlserver == null) Connect();

			bool exist = false;
			foreach (Database db in m_sqlserver.Databases)
				if (m_dbname.ToLower() == db.Name.ToLower())
				{
					exist = true;
					if (!Directory.Exists(m_targetPath))
						Directory.CreateDirectory(m_targetPath);

					if (m_type.ToLower().StartsWith("/t") || m_type == string.Empty) ScriptTable(db);
					if (m_type.ToLower().StartsWith("/sp") || m_type == string.Empty) ScriptStoredProcedure(db);
					if (m_type.ToLower().StartsWith("/v") || m_type == string.Empty) ScriptView(db);
					break;
				}
			// A missing object does not throw; its file is simply not written, which DiffGenerator
			// reports as a missing object.
			if (!exist)
				throw new ApplicationException("Not find the database " + m_dbname +
					" in server " + m_servername);
			}
			finally
			{
				if (m_sqlserver != null)
				{
					m_sqlserver.DisConnect();
					// Clearing the field makes a later ScriptIt call connect again.
					m_sqlserver = null;
				}
			}
		}

	}
}
