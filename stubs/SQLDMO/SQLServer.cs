// Stands in for the SQLDMO library, SQL Server's COM management library: it connects to a MariaDB
// server through MySqlConnector instead.
using System;
using System.Collections.Generic;
using MySqlConnector;

namespace SQLDMO
{
	public interface SQLServer
	{
		bool LoginSecure { get; set; }
		List<Database> Databases { get; }
		void Connect(string server, string login, string password);
		void DisConnect();
	}

	public class SQLServerClass : SQLServer
	{
		private MySqlConnection m_connection;
		public bool LoginSecure { get; set; }

		/// <summary>
		/// "localhost" is this machine's server, reached through its socket as MariaDB's own client
		/// takes that name. A secure login is the OS user's, with no password, which MariaDB's
		/// unix_socket login accepts over the socket.
		/// </summary>
		public void Connect(string server, string login, string password)
		{
			MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
			builder.Server = server.ToLower() == "localhost" ? "/run/mysqld/mysqld.sock" : server;
			builder.UserID = LoginSecure ? Environment.UserName : login;
			builder.Password = LoginSecure ? "" : password;
			m_connection = new MySqlConnection(builder.ConnectionString);
			m_connection.Open();
		}

		public void DisConnect()
		{
			if (m_connection != null) m_connection.Close();
			m_connection = null;
		}

		public List<Database> Databases
		{
			get
			{
				return Database.ReadNames(m_connection, "SELECT SCHEMA_NAME FROM information_schema.SCHEMATA", null)
					.ConvertAll(name => new Database(m_connection, name));
			}
		}
	}
}
