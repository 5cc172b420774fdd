/*
 * Drives DiffGenerator directly on two files written into the workspace and checks its ResultType,
 * its GetResult text and the rows of the HTML report written beside them.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SqlDiff.Tests
{
	public class DiffGeneratorTests
	{
		private static DiffGenerator Compare(Workspace workspace, string a, string b)
		{
			string file1 = Path.Combine(workspace.Folder, "a.sql");
			string file2 = Path.Combine(workspace.Folder, "b.sql");
			// A null content leaves that file unwritten, which is how the missing-file cases are
			// made.
			if (a != null) File.WriteAllText(file1, a);
			if (b != null) File.WriteAllText(file2, b);
			DiffGenerator generator = new DiffGenerator(file1, file2, Path.Combine(workspace.Folder, "a_VS_b"));
			generator.Compare();
			return generator;
		}

		[Fact]
		public void ReportMarksDeletedAndInsertedLinesNumberedByTheSecondFile()
		{
			using (Workspace workspace = new Workspace())
			{
				Assert.Equal(0, Compare(workspace, "one\ntwo\nthree\nfour\nfive", "one\r\n2\r\nthree\r\nfive\r\nsix").ResultType);

				string[] rows = Regex.Matches(workspace.Read("a_VS_b.html"),
					"<tr><td>(.*?)<td><span xstyle='width:100%'(?: class=\"(.)\")?>(.*?)</span>")
					.Select(m => m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[3].Value).ToArray();
				// Each row is number, class and text: lines only in the first file get class d and
				// no number, lines only in the second get class i, and numbers follow the second
				// file, so five is 4. The carriage returns in the second file do not stop three
				// and five from matching.
				Assert.Equal(new[] { "1  one", "&nbsp; d two", "2 i 2", "3  three", "&nbsp; d four", "4  five", "5 i six" }, rows);
			}
		}

		[Fact]
		public void CaseAndSpacingAloneAreTheSame()
		{
			using (Workspace workspace = new Workspace())
			{
				DiffGenerator generator = Compare(workspace, "CREATE TABLE t (\n  id int\n)", "create  table t (\nid   INT \n)");
				Assert.Equal("Script Object is the same.", generator.GetResult());
				Assert.False(workspace.Exists("a_VS_b.html"));
			}
		}

		[Fact]
		public void MissingFilesGiveTheirResultType()
		{
			using (Workspace workspace = new Workspace())
				Assert.Equal(1, Compare(workspace, null, null).ResultType);
			using (Workspace workspace = new Workspace())
				Assert.Equal(2, Compare(workspace, "x", null).ResultType);
			using (Workspace workspace = new Workspace())
				Assert.Equal(3, Compare(workspace, null, "x").ResultType);
		}
	}
}
