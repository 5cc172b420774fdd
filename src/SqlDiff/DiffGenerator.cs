using System;
using System.Web;
using System.Text;
using System.IO;
using my.utils;
namespace SqlDiff
{
	/// <summary>
	/// Diffs two script files. It writes an HTML report, or sets ResultType when no report is
	/// needed.
	/// </summary>
	public class DiffGenerator
	{
		private string file1;
		private string file2;
		private string a;
		private string b;
		private StringBuilder sb = new StringBuilder();
		public string m_ScriptObject = "";
		public int ResultType = 0;
		/// <summary>
		/// scriptObject is the report base name. The report is written to scriptObject + ".html"
		/// in the current directory.
		/// </summary>
		public DiffGenerator(string f1,string f2,string scriptObject)
		{
			file1 = f1;file2 = f2;
			m_ScriptObject = scriptObject;
		}
		private void WriteLine(int nr, string typ, string aText, StringBuilder sb)
		{
			sb.Append("<tr><td>");
			// nr is zero-based and shown one-based. A negative nr marks a deleted line, which has
			// no number.
			if (nr >= 0) sb.Append((nr + 1).ToString()); else sb.Append("&nbsp;");
			sb.Append("<td><span xstyle='width:100%'");
			if (typ != null) sb.Append(" class=\"" + typ + "\"");
			// Carriage returns are removed and spaces become &nbsp; so indentation survives in
			// HTML.
			aText = HttpUtility.HtmlEncode(aText).Replace("\r", "").Replace(" ", "&nbsp;");
			sb.Append(">" + aText + "</span></td></tr>\n");
		}
		public void HtmlHead() {
			sb.Append(
				@"
				<html>
				<head>
					<title>SqlDiff v0.3</title>
					<meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"">
					<meta name=""vs_targetSchema"" content=""http://schemas.microsoft.com/intellisense/ie5"">

				<style>
				BODY, TD, INPUT, TEXTAREA, SELECT 
				{FONT-FAMILY: Arial,Verdana; FONT-SIZE: 9pt; COLOR: black; }
				BODY {margin:4px;}
				TABLE {EMPTY-CELLS: show;  BORDER-COLLAPSE:collapse;}

				TD {padding-right:2px; FONT-FAMILY: Monospace}
				.i {COLOR:black; BACKGROUND-COLOR:#80FF80}
				.d {COLOR:black; BACKGROUND-COLOR:#FF8080}
					</style>
				</head>
				<body>
					<h3 style=""padding-top:8px;padding-left:40px"">diff: 
			");
			sb.Append("<span xstyle='width:100%' class=\"d\">");
			sb.Append(file1);
			sb.Append("</span>");
			sb.Append("<br>");
			sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
			sb.Append("<span xstyle='width:100%' class=\"i\">");
			sb.Append(file2);
			sb.Append("</span>");
			sb.Append("</h3>");
		}
		public void HtmlFoot() {
			sb.Append("</body>");
			sb.Append("</html>");
		}
		public string GetResult()
		{
			string r = "";
			// 0 means a report was written. 1 means neither file exists, 2 only the first, 3 only
			// the second, and 99 means no differences.
			switch (ResultType)
			{
				case 1: r = "Script Object is not existed."; break;
				// The second file is missing, so the second side's server lacks the object.
				case 2: r= m_ScriptObject + " not exist in server " + GetServer(file2); break;
				case 3: r= m_ScriptObject + " not exist in server " + GetServer(file1); break;
				case 99: r= "Script Object is the same."; break;
			}
			return r;
		}
		public void Compare()
		{
			
			if (!File.Exists(file1)&& !File.Exists(file2))
				ResultType = 1;
			else if(File.Exists(file1)&&!File.Exists(file2))
				ResultType =2;
			else if(!File.Exists(file1) && File.Exists(file2))
				ResultType =3;
				else
			{
				// produce the contents
				StreamReader reader = File.OpenText(file1);
				a = reader.ReadToEnd();
				reader.Close();

				reader = File.OpenText(file2);
				b = reader.ReadToEnd();
				reader.Close();
				Diff.Item[] diffResult = Diff.DiffText(a, b,true,true,true);
				bool flagDiffer = false;
				// firstly, compare whether the objects is difference
				for (int i=0;i<diffResult.Length;i++)
				{
					Diff.Item item = diffResult[i];
					if(item.deletedA >0 || item.insertedB > 0)
					{
						flagDiffer = true;
						break;
					}
				}
				if(!flagDiffer)
					ResultType =99;
				else
				{
					HtmlHead();
					sb.Append("<table>");
					// Lines are split on \n only. The leftover \r is removed in WriteLine.
					string[] linesA = a.Split('\n');
					string[] linesB = b.Split('\n');

					#region HTML
					// LineB walks the second file. The report shows its lines with the first
					// file's deleted lines placed above each change, so numbers follow the second
					// file.
					int LineB = 0;
					for (int n = 0; n < diffResult.Length; n++)
					{
						Diff.Item item = diffResult[n];

						// write anything that unchanged
						for (; LineB < item.StartB && LineB < linesB.Length; LineB++)
							WriteLine(LineB, null, linesB[LineB], sb);

						// write delete
						for (int i = 0; i < item.deletedA; i++)
							if (linesA[item.StartA + i].Trim() == string.Empty)
								WriteLine(-1, "d", " ", sb);
							else
								WriteLine(-1, "d", linesA[item.StartA + i], sb);

						// write insert
						for (; LineB < item.StartB + item.insertedB; LineB++)
							if (linesB[LineB].Trim() == string.Empty)
								WriteLine(LineB, "i", " ", sb);
							else
								WriteLine(LineB, "i", linesB[LineB], sb);
					}
					// what if there were no changes
					for (; LineB < linesB.Length; LineB++)
						WriteLine(LineB, null, linesB[LineB], sb);
					sb.Append("</table>");
					#endregion
					HtmlFoot();
					// Any earlier report with the same name is replaced.
					if (File.Exists(m_ScriptObject + ".html")) File.Delete(m_ScriptObject + ".html");
					StreamWriter sw = new StreamWriter(m_ScriptObject + ".html", false);
					sw.Write(sb.ToString());
					sw.Close();
				}
			}
			
		}
		public string GetServer(string file)
		{
			string path = Path.GetDirectoryName(file);
			// The server is the last folder of the path, since files sit in a server-named folder.
			// For example, /work/srv1/db1_x.sql gives srv1.
			string server = path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			return server;	
		}
	}
}
