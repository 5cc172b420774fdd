/*
 * Runs the program on one named object across two fresh databases and checks what it prints and
 * the report it writes, named first_VS_second.html.
 */
using Xunit;

namespace SqlDiff.Tests
{
	/// <summary>
	/// Job 2: one object of two databases compared into a report.
	/// </summary>
	public class CompareTests
	{
		[Fact]
		public void DifferingTableGivesItsReport()
		{
			using (Workspace workspace = new Workspace())
			{
				string db1 = workspace.Database("CREATE TABLE orders (id int, name varchar(20))");
				string db2 = workspace.Database("CREATE TABLE orders (id int, name varchar(40))");
				string output = workspace.Run("-localhost:" + db1, "-localhost:" + db2, "orders", "/t");

				Assert.DoesNotContain("Exception", output);
				string report = workspace.Read("orders_VS_orders.html");
				// Spaces become &nbsp;, and the line only in the first database carries no number,
				// while the inserted line is 4 in the second script, after its DROP, CREATE TABLE
				// and `id` lines.
				Assert.Contains("<tr><td>&nbsp;<td><span xstyle='width:100%' class=\"d\">&nbsp;&nbsp;`name`&nbsp;varchar(20)", report);
				Assert.Contains("<tr><td>4<td><span xstyle='width:100%' class=\"i\">&nbsp;&nbsp;`name`&nbsp;varchar(40)", report);
			}
		}

		[Fact]
		public void ResultNamesWhatIsMissingOrTheSame()
		{
			using (Workspace workspace = new Workspace())
			{
				string a = "-localhost:" + workspace.Database("CREATE TABLE same (id int)", "CREATE TABLE only_a (id int)");
				string b = "-localhost:" + workspace.Database("CREATE TABLE same (id int)", "CREATE TABLE only_b (id int)");

				Assert.Contains("Compare Result: Script Object is the same.", workspace.Run(a, b, "same", "/t"));
				// Both sides are on localhost, so the message names that server whichever side
				// lacks the object.
				Assert.Contains("Compare Result: only_a_VS_only_a not exist in server localhost", workspace.Run(a, b, "only_a", "/t"));
				Assert.Contains("Compare Result: only_b_VS_only_b not exist in server localhost", workspace.Run(a, b, "only_b", "/t"));
				Assert.Contains("Compare Result: Script Object is not existed.", workspace.Run(a, b, "none", "/t"));
			}
		}

		[Fact]
		public void DifferentlyNamedObjectsAreCompared()
		{
			using (Workspace workspace = new Workspace())
			{
				string db1 = workspace.Database("CREATE TABLE t1 (id int, a int)");
				string db2 = workspace.Database("CREATE TABLE t2 (id int, b int)");
				// Each argument carries its own object after a second colon, so no object name or
				// type filter is passed and the report joins the two names.
				workspace.Run("-localhost:" + db1 + ":t1", "-localhost:" + db2 + ":t2");
				Assert.Contains("`b`&nbsp;int(11)", workspace.Read("t1_VS_t2.html"));
			}
		}

		[Fact]
		public void ConnectionWithoutDatabaseGivesTheUsage()
		{
			using (Workspace workspace = new Workspace())
			{
				// -localhost has no database part, which is enough to get the error and the usage
				// text.
				string output = workspace.Run("-localhost", "-localhost:db2", "orders");
				Assert.Contains("Can not find the server and database you specified.", output);
				Assert.Contains("Usage v0.1:", output);
			}
		}
	}
}
