using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MySqlConnector;

namespace SqlDiff.Tests
{
	/// <summary>
	/// A fresh working folder in which the built SqlDiff runs, and the databases that a test
	/// creates for it as root over MariaDB's socket; both are removed when the test ends.
	/// </summary>
	public sealed class Workspace : IDisposable
	{
		private const string Root = "Server=/run/mysqld/mysqld.sock;User ID=root";
		private readonly List<string> m_databases = new List<string>();
		public readonly string Folder = Directory.CreateTempSubdirectory("sqldiff").FullName;

		/// <summary>
		/// Creates a database of a new name, runs the statements in it and gives its name.
		/// </summary>
		public string Database(params string[] statements)
		{
			string name = "sqldiff_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			m_databases.Add(name);
			Execute(null, "CREATE DATABASE " + name);
			foreach (string sql in statements)
				Execute(name, sql);
			return name;
		}

		/// <summary>
		/// Runs SqlDiff with the arguments in the folder, with BROWSER=true so that xdg-open
		/// opens nothing, and gives what it printed.
		/// </summary>
		public string Run(params string[] args)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet");
			start.ArgumentList.Add(typeof(DBScript).Assembly.Location);
			foreach (string arg in args)
				start.ArgumentList.Add(arg);
			start.WorkingDirectory = Folder;
			start.Environment["BROWSER"] = "true";
			start.RedirectStandardOutput = true;
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		public string Read(string path)
		{
			return File.ReadAllText(Path.Combine(Folder, path));
		}

		public bool Exists(string path)
		{
			return File.Exists(Path.Combine(Folder, path));
		}

		public void Dispose()
		{
			foreach (string name in m_databases)
				Execute(null, "DROP DATABASE IF EXISTS " + name);
			Directory.Delete(Folder, true);
		}

		private static void Execute(string database, string sql)
		{
			using (MySqlConnection connection = new MySqlConnection(Root + (database == null ? "" : ";Database=" + database)))
			{
				connection.Open();
				new MySqlCommand(sql, connection).ExecuteNonQuery();
			}
		}
	}
}
