/*
 * Checks the usage text printed when too few arguments are given.
 */
using Xunit;

namespace SqlDiff.Tests
{
	public class UsageTests
	{
		[Fact]
		public void FewerThanTwoArgumentsPrintTheUsage()
		{
			using (Workspace workspace = new Workspace())
			{
				Assert.Contains("SqlDiff -server:database -server:database object_name", workspace.Run());
				string one = workspace.Run("-localhost:db1");
				Assert.Contains("Usage v0.1:", one);
				// With one argument the usage appears and no Scripting output.
				Assert.DoesNotContain("Scripting", one);
			}
		}
	}
}
