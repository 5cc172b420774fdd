using System.Linq;
using Xunit;

namespace SqlDiff.Tests
{
	/// <summary>
	/// DBScript and DBObjectScript, as the program calls them, scripting through the SQLDMO
	/// stand-in from MariaDB.
	/// </summary>
	public class ScriptTests
	{
		private static string Shop(Workspace workspace, int nameLength)
		{
			return workspace.Database(
				"CREATE TABLE orders (id int AUTO_INCREMENT PRIMARY KEY, name varchar(" + nameLength + "))",
				"INSERT INTO orders (name) VALUES ('a'), ('b')",
				"CREATE VIEW v_orders AS SELECT name FROM orders",
				"CREATE PROCEDURE p_count() BEGIN SELECT COUNT(*) FROM orders; END",
				"CREATE TABLE x_items (id int)");
		}

		[Fact]
		public void TableIsScriptedWithItsDropAndCreate()
		{
			using (Workspace workspace = new Workspace())
			{
				string db1 = Shop(workspace, 20), db2 = Shop(workspace, 40);
				workspace.Run("-localhost:" + db1, "-localhost:" + db2, "dbo.orders", "/t");

				string script = workspace.Read("localhost/" + db1 + "_orders.sql");
				Assert.StartsWith("DROP TABLE IF EXISTS `orders`;\nCREATE TABLE `orders` (", script);
				Assert.Contains("`name` varchar(20)", script);
				Assert.DoesNotContain("AUTO_INCREMENT=", script);
				Assert.Contains("`name` varchar(40)", workspace.Read("localhost/" + db2 + "_orders.sql"));
			}
		}

		/// <summary>
		/// Runs each argument list in turn on two like databases in a fresh folder, and gives each
		/// run's output.
		/// </summary>
		private static string[] RunOnLikeShops(params string[][] runs)
		{
			using (Workspace workspace = new Workspace())
			{
				string a = "-localhost:" + Shop(workspace, 20), b = "-localhost:" + Shop(workspace, 20);
				string[] outputs = new string[runs.Length];
				for (int i = 0; i < runs.Length; i++)
					outputs[i] = workspace.Run(new[] { a, b }.Concat(runs[i]).ToArray());
				return outputs;
			}
		}

		[Fact]
		public void TypeFilterChoosesWhereTheObjectIsSought()
		{
			string[] outputs = RunOnLikeShops(new[] { "v_orders", "/t" }, new[] { "v_orders" }, new[] { "p_count", "/sp" });
			Assert.Contains("Script Object is not existed.", outputs[0]);
			Assert.Contains("Script Object is the same.", outputs[1]);
			Assert.Contains("Script Object is the same.", outputs[2]);
			outputs = RunOnLikeShops(new[] { "v_orders", "/v" }, new[] { "p_count" });
			Assert.Contains("Script Object is the same.", outputs[0]);
			Assert.Contains("Script Object is the same.", outputs[1]);
		}

		[Fact]
		public void ProcedureAndViewAreScriptedFromTheServer()
		{
			using (Workspace workspace = new Workspace())
			{
				string db = Shop(workspace, 20);
				workspace.Run("-localhost:" + db, "-localhost:" + db, "p_count", "/sp");
				Assert.Equal("DROP PROCEDURE IF EXISTS `p_count`;\nCREATE DEFINER=`root`@`localhost` PROCEDURE `p_count`()\nBEGIN SELECT COUNT(*) FROM orders; END;\n",
					workspace.Read("localhost/" + db + "_p_count.sql"));
				workspace.Run("-localhost:" + db, "-localhost:" + db, "v_orders", "/v");
				Assert.Equal("DROP VIEW IF EXISTS `v_orders`;\nCREATE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` SQL SECURITY DEFINER VIEW `v_orders` AS select `orders`.`name` AS `name` from `orders`;\n",
					workspace.Read("localhost/" + db + "_v_orders.sql"));
			}
		}

		[Fact]
		public void ObjectListsFollowTheTypeFilter()
		{
			using (Workspace workspace = new Workspace())
			{
				string db = Shop(workspace, 20);
				string a = "-localhost:" + db;
				workspace.Run("-o", a, a, "/t");
				Assert.Equal("orders\nx_items\n", workspace.Read("localhost/" + db + "_tables_list.sql"));
				workspace.Run("-o", a, a, "/sp");
				Assert.Equal("p_count\n", workspace.Read("localhost/" + db + "_storedprocedures_list.sql"));
				workspace.Run("-o", a, a, "/v");
				Assert.Equal("v_orders\n", workspace.Read("localhost/" + db + "_views_list.sql"));
				workspace.Run("-o", a, a);
				Assert.Equal("orders\np_count\nv_orders\nx_items\n", workspace.Read("localhost/" + db + "_allobjects_list.sql"));
			}
		}

		[Fact]
		public void MissingDatabaseIsReported()
		{
			using (Workspace workspace = new Workspace())
			{
				string output = workspace.Run("-localhost:sqldiff_none", "-localhost:sqldiff_none", "orders", "/t");
				Assert.Contains("Exception:", output);
				Assert.Contains("Not find the database sqldiff_none in server localhost", output);
			}
		}
	}
}
