/*
 * Collects the names of tables, stored procedures and views in one database on one server into a
 * sorted list file, one name per line, for the audit comparison in App. ScriptIt connects with a
 * trusted login, finds the database by case-insensitive name, lets the type switch decide which
 * Script methods run, then writes the list to the path GetFilePath gives. In fullaudit mode
 * (display mode 99), each object is also scripted to its own file. ScriptIt's finally block
 * disconnects whether scripting succeeds or throws.
 */
using System;
using System.IO;
using System.Collections;
using SQLDMO;


namespace SqlDiff
{
	public class DBObjectScript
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
		private string m_type;
		private string m_targetPath;
        
		private SQLServer m_sqlserver;
		/// <summary>
		/// Filled by the Script methods and written out by ScriptIt after sorting.
		/// </summary>
		private ArrayList m_objectList;
		private int m_displaymode = 0;
		/// <summary>
		/// constructor
		/// </summary>
		public DBObjectScript(string servername, string dbname, string type,int displaymode)
			: this(servername, dbname, type)
		{
			m_displaymode = displaymode;
		}
		public DBObjectScript(string servername, string dbname, string type)
		{
			m_servername = servername;
			m_dbname = dbname;
			// Files go under a folder named after the server in the current directory. For
			// example, srv1, db1 and /t give srv1/db1_tables_list.sql.
			m_targetPath = Path.Combine(Environment.CurrentDirectory, m_servername);
			m_type = type;
			m_objectList = new ArrayList();
		}
		#region Private methods
		/// <summary>
		/// Uses a trusted login as the OS user, so login and password are empty. On failure the
		/// field is reset to null so ScriptIt's finally block does not disconnect it.
		/// </summary>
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
			
			foreach (Table tbl in db.Tables)
			{
				m_objectList.Add(tbl.Name);
				// Fullaudit scripts each table with its drop statement to its own file; for
				// example, table Orders in db1 on srv1 goes to srv1/db1_orders.sql.
				if (m_displaymode == 99) // fullaudit
				tbl.Script(
					SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject
					| SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops,
					GetFilePath(tbl.Name),
					"",
					SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);
			}
		}
		private void ScriptStoredProcedure(Database db)
		{
			
			foreach (StoredProcedure sp in db.StoredProcedures)
			{
				m_objectList.Add(sp.Name);
				if (m_displaymode == 99)
					sp.Script(
						SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject
						| SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops,
						GetFilePath(sp.Name),
						SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);
			}
		}
		private void ScriptView(Database db)
		{
			
			foreach (View v in db.Views)
			{
				m_objectList.Add(v.Name);
				if (m_displaymode == 99)
					v.Script(
						SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject
						| SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops,
						GetFilePath(v.Name),
						SQLDMO_SCRIPT2_TYPE.SQLDMOScript2_AnsiFile);
			}
		}
		/// <summary>
		/// Only the exact lowercase switches /t, /sp and /v pick a specific name; any other type,
		/// including an empty one, gives db1_allobjects_list.sql for database db1.
		/// </summary>
		public string GetFilePath()
		{
			string fileName = "allobjects_list";
			switch (m_type)
			{
				case "/t": fileName = "tables_list"; break;
				case "/sp": fileName = "storedprocedures_list"; break;
				case "/v": fileName = "views_list"; break;
			}
			return GetFilePath(fileName);
		}
		public string GetFilePath(string name)
		{
			return Path.Combine(m_targetPath, m_dbname + "_" + name.ToLower() + ".sql");
		}
		public void WriteToFile(ArrayList al, string file)
		{
			// Any existing file at this path is overwritten.
			StreamWriter sw = new StreamWriter(file, false);
			foreach (string str in al)
				sw.WriteLine(str);
			sw.Close();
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
					// An empty type runs all three Script methods, so the list mixes tables,
					// procedures and views.
					if (m_type.ToLower().StartsWith("/t") || m_type == string.Empty) ScriptTable(db);
					if (m_type.ToLower().StartsWith("/sp") || m_type == string.Empty) ScriptStoredProcedure(db);
					if (m_type.ToLower().StartsWith("/v") || m_type == string.Empty) ScriptView(db);
					m_objectList.Sort();
					WriteToFile(m_objectList, GetFilePath());
					break;
				}
			// No matching database raises an error; the finally block still disconnects.
			if (!exist)
				throw new ApplicationException("Not find the database " + m_dbname +
					" in server " + m_servername);
			}
			finally
			{
				if (m_sqlserver != null)
					m_sqlserver.DisConnect();
			}
		}

	}
}
