/*
 * Runs the built program in object-list mode on two fresh databases that differ in which tables
 * they hold and in one shared table's column, and checks the objectList_difference.html report it
 * leaves in the working folder. Each test builds one pair through Shops, so the runs inside a test
 * reuse the same databases and overwrite the same report.
 */
using Xunit;

namespace SqlDiff.Tests
{
	/// <summary>
	/// Jobs 3 and 4: the two databases' object lists compared, and the full audit.
	/// </summary>
	public class AuditTests
	{
		/// <summary>
		/// Deleted and Inserted match a span of class d or i holding a name found on one side only;
		/// Unchanged matches a span with no class attribute, which is how the identical shared
		/// table appears.
		/// </summary>
		private const string Deleted = "class=\"d\">only_a<", Inserted = "class=\"i\">only_b<", Unchanged = "'width:100%'>same<";
		private const string DeletedStyle = ".d {COLOR:black; BACKGROUND-COLOR:#FF8080}", InsertedStyle = ".i {COLOR:black; BACKGROUND-COLOR:#80FF80}";

		private static string[] Shops(Workspace workspace)
		{
			// The first database alone has only_a, the second alone has only_b, same is identical
			// in both, and Orders differs only in varchar(20) against varchar(40).
			return new[] {
				"-localhost:" + workspace.Database("CREATE TABLE only_a (id int)", "CREATE TABLE same (id int)", "CREATE TABLE Orders (name varchar(20))"),
				"-localhost:" + workspace.Database("CREATE TABLE only_b (id int)", "CREATE TABLE same (id int)", "CREATE TABLE Orders (name varchar(40))") };
		}

		[Fact]
		public void AuditShowsBothSidesDifferencesAndTheUnchangedNames()
		{
			using (Workspace workspace = new Workspace())
			{
				string[] shops = Shops(workspace);
				Assert.DoesNotContain("Exception", workspace.Run("-o", shops[0], shops[1], "/t"));
				string report = workspace.Read("objectList_difference.html");
				Assert.Contains(Deleted, report);
				Assert.Contains(Inserted, report);
				Assert.Contains(Unchanged, report);
			}
		}

		[Fact]
		public void FullAuditLinksEachDifferingSharedObjectToItsReport()
		{
			using (Workspace workspace = new Workspace())
			{
				string[] shops = Shops(workspace);
				workspace.Run("-o:f", shops[0], shops[1], "/t");
				string report = workspace.Read("objectList_difference.html");
				Assert.Contains("<a target=\"_blank\" href=\"Orders_VS_Orders.html\">Orders</a>", report);
				Assert.Contains("`name`&nbsp;varchar(40)", workspace.Read("Orders_VS_Orders.html"));
				Assert.Contains(Unchanged, report);
				// An identical shared table gets no report of its own.
				Assert.False(workspace.Exists("same_VS_same.html"));
			}
		}

		[Fact]
		public void DisplayModeChoosesTheSidesShown()
		{
			using (Workspace workspace = new Workspace())
			{
				string[] shops = Shops(workspace);
				// This run must come first: any earlier valid run would already have left a
				// report, and the absence check would then prove nothing.
				Assert.Contains("Please specify your diff display mode. -o:[d|i|a|f]", workspace.Run("-o:x", shops[0], shops[1], "/t"));
				Assert.False(workspace.Exists("objectList_difference.html"));

				workspace.Run("-o:d", shops[0], shops[1], "/t");
				string report = workspace.Read("objectList_difference.html");
				Assert.Contains(Deleted, report);
				Assert.DoesNotContain(Inserted, report);
				Assert.DoesNotContain(Unchanged, report);
				Assert.Contains(DeletedStyle, report);
				Assert.DoesNotContain(InsertedStyle, report);

				workspace.Run("-o:i", shops[0], shops[1], "/t");
				report = workspace.Read("objectList_difference.html");
				Assert.DoesNotContain(Deleted, report);
				Assert.Contains(Inserted, report);
				Assert.DoesNotContain(Unchanged, report);
				Assert.Contains(InsertedStyle, report);
				Assert.DoesNotContain(DeletedStyle, report);

				workspace.Run("-o:a", shops[0], shops[1], "/t");
				report = workspace.Read("objectList_difference.html");
				Assert.Contains(Deleted, report);
				Assert.Contains(Inserted, report);
				Assert.Contains(Unchanged, report);
			}
		}
	}
}
