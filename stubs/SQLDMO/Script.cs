// Stands in for the SQLDMO library, SQL Server's COM management library: the scriptable objects of
// a MariaDB schema and the scripting options that its callers use.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SQLDMO
{
	[Flags]
	public enum SQLDMO_SCRIPT_TYPE
	{
		SQLDMOScript_Drops = 1,
		SQLDMOScript_PrimaryObject = 2
	}

	public enum SQLDMO_SCRIPT2_TYPE
	{
		SQLDMOScript2_AnsiFile = 1
	}

	public abstract class DBObject
	{
		private Database m_database;
		private string m_kind;
		public string Name;

		internal DBObject(Database database, string kind, string name)
		{
			m_database = database;
			m_kind = kind;
			Name = name;
		}

		/// <summary>
		/// Writes the object's script to file, replacing a file already there.
		/// </summary>
		protected void WriteScript(SQLDMO_SCRIPT_TYPE type, string file)
		{
			StreamWriter sw = new StreamWriter(file, false);
			if ((type & SQLDMO_SCRIPT_TYPE.SQLDMOScript_Drops) != 0)
				sw.WriteLine("DROP " + m_kind.ToUpper() + " IF EXISTS `" + Name.Replace("`", "``") + "`;");
			if ((type & SQLDMO_SCRIPT_TYPE.SQLDMOScript_PrimaryObject) != 0)
			{
				string create = m_database.ShowCreate(m_kind, Name);
				// AUTO_INCREMENT=n counts rows rather than defining the table.
				if (m_kind == "Table") create = Regex.Replace(create, @" AUTO_INCREMENT=\d+", "");
				sw.WriteLine(create + ";");
			}
			sw.Close();
		}
	}

	public class Table : DBObject
	{
		internal Table(Database database, string name) : base(database, "Table", name) { }
		public void Script(SQLDMO_SCRIPT_TYPE type, string file, string newName, SQLDMO_SCRIPT2_TYPE type2)
		{
			WriteScript(type, file);
		}
	}

	public class StoredProcedure : DBObject
	{
		internal StoredProcedure(Database database, string name) : base(database, "Procedure", name) { }
		public void Script(SQLDMO_SCRIPT_TYPE type, string file, SQLDMO_SCRIPT2_TYPE type2)
		{
			WriteScript(type, file);
		}
	}

	public class View : DBObject
	{
		internal View(Database database, string name) : base(database, "View", name) { }
		public void Script(SQLDMO_SCRIPT_TYPE type, string file, SQLDMO_SCRIPT2_TYPE type2)
		{
			WriteScript(type, file);
		}
	}
}
