/*
 * Checks the files written under localhost in the working folder: one script per object, named
 * database_object.sql, and one name list per type filter, named database_kind_list.sql. Shop
 * builds a database with a table holding rows, a view, a procedure and a second table, so each
 * filter has something to find.
 */
using System;
using System.IO;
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
			// The two inserted rows move the table's counter, so the server's CREATE TABLE text
			// ends with AUTO_INCREMENT=3, which the script must not keep; the column's own
			// AUTO_INCREMENT keyword stays.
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
				// The dbo. prefix on the name does not appear in the script file's name.
				workspace.Run("-localhost:" + db1, "-localhost:" + db2, "dbo.orders", "/t");

				string script = workspace.Read("localhost/" + db1 + "_orders.sql");
				Assert.StartsWith("DROP TABLE IF EXISTS `orders`;\nCREATE TABLE `orders` (", script);
				Assert.Contains("`name` varchar(20)", script);
				Assert.DoesNotContain("AUTO_INCREMENT=", script);
				Assert.Contains("`name` varchar(40)", workspace.Read("localhost/" + db2 + "_orders.sql"));
			}
		}

		[Fact]
		public void TypeFilterChoosesWhereTheObjectIsSought()
		{
			// The expected texts are the server's own CREATE output, with root as definer because
			// Workspace creates the objects as root.
			const string procedure = "DROP PROCEDURE IF EXISTS `p_count`;\nCREATE DEFINER=`root`@`localhost` PROCEDURE `p_count`()\nBEGIN SELECT COUNT(*) FROM orders; END;\n";
			const string view = "DROP VIEW IF EXISTS `v_orders`;\nCREATE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` SQL SECURITY DEFINER VIEW `v_orders` AS select `orders`.`name` AS `name` from `orders`;\n";
			using (Workspace workspace = new Workspace())
			{
				string db = Shop(workspace, 20);
				// Scripts the object anew and gives its script, or null where none was written.
				Func<string[], string> script = args =>
				{
					string file = Path.Combine(workspace.Folder, "localhost", db + "_" + args[0] + ".sql");
					// Deleting first means a null result shows that this run wrote nothing, not
					// that an earlier one did.
					if (File.Exists(file)) File.Delete(file);
					workspace.Run(new[] { "-localhost:" + db, "-localhost:" + db }.Concat(args).ToArray());
					return File.Exists(file) ? File.ReadAllText(file) : null;
				};
				// With /t the view is not sought among tables, so nothing is written; without a
				// filter procedures and views are both found.
				Assert.Null(script(new[] { "v_orders", "/t" }));
				Assert.Equal(procedure, script(new[] { "p_count", "/sp" }));
				Assert.Equal(procedure, script(new[] { "p_count" }));
				Assert.Equal(view, script(new[] { "v_orders", "/v" }));
				Assert.Equal(view, script(new[] { "v_orders" }));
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
				// x_items sorts after v_orders, so this list is sorted by name across kinds rather
				// than grouped by kind.
				Assert.Equal("orders\np_count\nv_orders\nx_items\n", workspace.Read("localhost/" + db + "_allobjects_list.sql"));
			}
		}

		[Fact]
		public void MissingDatabaseIsReported()
		{
			using (Workspace workspace = new Workspace())
			{
				// Workspace names are twelve hex digits after sqldiff_, so sqldiff_none is never
				// one of them.
				string output = workspace.Run("-localhost:sqldiff_none", "-localhost:sqldiff_none", "orders", "/t");
				Assert.Contains("Exception:", output);
				Assert.Contains("Not find the database sqldiff_none in server localhost", output);
			}
		}
	}
}
