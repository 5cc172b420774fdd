/*
 * Compares two text files line by line and writes the result as an HTML table to
 * objectList_difference.html in the working directory. Compare is the entry point: it checks which
 * files exist, reads both, runs Diff.DiffText and walks the diff items. Unchanged, deleted and
 * inserted lines all go into the shared sb through HtmlHead, WriteLine or WriteLineWithLink, and
 * HtmlFoot. In DisplayMode 99 each unchanged line is taken as an object name. CompareObject diffs
 * that object through AuditDBScript, whose two slots must be filled first, and turns the line into
 * a link to that object's report. GetResult turns ResultType into a message afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using my.utils;


namespace SqlDiff
{
  public class ObjectListDiffGenerator
  {
    /// <summary>
    /// file1 is the old side, marked with class d (red); file2 is the new side, marked with class i
    /// (green).
    /// </summary>
    string file1, file2;
    /// <summary>
    /// Full text of file1 and file2; these are read only when both files exist.
    /// </summary>
    string a, b;
    /// <summary>
    /// Holds the whole HTML page. Nothing clears it, so each call to Compare appends to whatever
    /// earlier calls wrote.
    /// </summary>
    StringBuilder sb = new StringBuilder();

    /// <summary>
    /// 1: neither file exists; 2: only file1 exists; 3: only file2 exists; 99: identical. It stays
    /// 0 when the files differ.
    /// </summary>
    public int ResultType = 0;

    /// <summary>
    /// 99 is also handled: it shows deleted and inserted lines, and links unchanged lines to
    /// per-object reports.
    /// </summary>
    public int DisplayMode = 0; // 0: Both, 1: Remove Only, 2: Added Only

    public DBScript[] AuditDBScript = new DBScript[2];

    public ObjectListDiffGenerator(string f1, string f2, int display)
    {
      file1 = f1;
      file2 = f2;
      DisplayMode = display;
    }

    /// <summary>
    /// nr is a zero-based index into file2 and is shown one-based, so 0 prints 1. A negative nr
    /// leaves the number cell blank.
    /// </summary>
    void WriteLine(int nr, string typ, string aText, StringBuilder sb)
    {
      sb.Append("<tr><td>");
      if (nr >= 0)
        sb.Append((nr + 1).ToString());
      else
        sb.Append("&nbsp;");

      sb.Append("<td><span xstyle='width:100%'");
      if (typ != null)
        sb.Append(" class=\"" + typ + "\"");
      // Encoding comes first so that the inserted &nbsp; entities are not escaped again; carriage
      // returns are dropped because the text is split only on '\n'.
      aText = HttpUtility.HtmlEncode(aText).Replace("\r", "").Replace(" ", "&nbsp;");
      sb.Append(">" + aText + "</span></td></tr>\n");
    }

    /// <summary>
    /// Same as WriteLine, except that the text is wrapped in a link. linklocation is inserted as
    /// given, without encoding.
    /// </summary>
    void WriteLineWithLink(int nr, string typ, string aText, string linklocation, StringBuilder sb)
    {
      sb.Append("<tr><td>");
      if (nr >= 0)
        sb.Append((nr + 1).ToString());
      else
        sb.Append("&nbsp;");

      sb.Append("<td><span xstyle='width:100%'");
      if (typ != null)
        sb.Append(" class=\"" + typ + "\"");
      aText = HttpUtility.HtmlEncode(aText).Replace("\r", "").Replace(" ", "&nbsp;");
      sb.Append("><a target=\"_blank\" href=\"" + linklocation + "\">" + aText + "</a></span></td></tr>\n");
    }

    public void HtmlHead()
    {
      sb.Append(@"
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
			");

      // In mode 2 class d gets no colour, and in mode 1 class i gets none, so the header names
      // show plain too.
      if (DisplayMode != 2) sb.Append(".d {COLOR:black; BACKGROUND-COLOR:#FF8080}");
      if (DisplayMode != 1) sb.Append(".i {COLOR:black; BACKGROUND-COLOR:#80FF80}");

      sb.Append(@"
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

    public void HtmlFoot()
    {
      sb.Append("</body>");
      sb.Append("</html>");
    }

    public string GetResult()
    {
      string result = "";

      switch (ResultType)
      {
        case 1:
          result = "Script Object is not existed.";
          break;
        // File2 is the missing one here, so the server comes from file2's folder.
        case 2:
          result = file2 + " not exist in server " + GetServer(file2);
          break;
        case 3:
          result = file1 + " not exist in server " + GetServer(file1);
          break;
        case 99:
          result = "Script Object is the same.";
          break;
        default:
          break;
      }

      return result;
    }

    public void Compare()
    {
      if (!File.Exists(file1) && !File.Exists(file2))
      {
        ResultType = 1;
      }
      else if (File.Exists(file1) && !File.Exists(file2))
      {
        ResultType = 2;
      }
      else if (!File.Exists(file1) && File.Exists(file2))
      {
        ResultType = 3;
      }
      else
      {
        // Only this branch writes an HTML report; the missing-file cases set ResultType and
        // return.
        StreamReader aReader = File.OpenText(file1);
        a = aReader.ReadToEnd();
        aReader.Close();

        aReader = File.OpenText(file2);
        b = aReader.ReadToEnd();
        aReader.Close();

        // From the use below, each item marks a changed block: StartA and StartB are zero-based
        // line starts, deletedA lines are removed from a and insertedB lines are added in b.
        Diff.Item[] diffs = Diff.DiffText(a, b, true, true, true);

        bool isTheSame = true;

        for (int i = 0; i < diffs.Length; i++)
        {
          Diff.Item it = diffs[i];
          if (it.deletedA > 0 || it.insertedB > 0)
          {
            isTheSame = false;
            break;
          }
        }

        // Set only when no item removes or adds a line; otherwise ResultType keeps its prior
        // value.
        if (isTheSame)
          ResultType = 99;

        HtmlHead();

        sb.Append("<table>");

        string[] aLines = a.Split('\n');
        string[] bLines = b.Split('\n');

        // Index into bLines, so the displayed numbers are file2's. The gaps between blocks are
        // lines equal in both files.
        int pos = 0;
        for (int n = 0; n < diffs.Length; n++)
        {
          Diff.Item it = diffs[n];

          // write unchanged lines
          while (pos < it.StartB && pos < bLines.Length)
          {
            // In modes 1 and 2 equal lines are not written, but pos still advances below.
            if (DisplayMode == 0)
            {
              WriteLine(pos, null, bLines[pos], sb); // equal lines
            }
            else if (DisplayMode == 99)
            {
              // Trim removes the '\r' left by splitting on '\n' and any padding, so the name is
              // usable as a file name.
              string objectName = bLines[pos].Trim();

              // This runs a full DiffGenerator comparison for every unchanged line.
              int result = CompareObject(objectName);

              if (result == 0)
              {
                // The link target is the object name twice around _VS_, such as
                // Orders_VS_Orders.html, matching the resultFile name passed in CompareObject.
                string linklocation = objectName + "_VS_" + objectName + ".html";
                WriteLineWithLink(pos, null, bLines[pos], linklocation, sb);
              }
              else
                WriteLine(pos, null, bLines[pos], sb); // equal lines
            }

            pos++;
          }

          // write deleted lines
          for (int aLine = 0; aLine < it.deletedA; aLine++)
          {
            // Deleted lines exist only in file1, so they get no number (-1).
            if (DisplayMode == 0 || DisplayMode == 1 || DisplayMode == 99)
              WriteLine(-1, "d", aLines[it.StartA + aLine], sb);
          }

          // write inserted lines
          while (pos < it.StartB + it.insertedB)
          {
            // For example, with StartB 4 and insertedB 2 this writes bLines[4] and bLines[5],
            // numbered 5 and 6.
            if (DisplayMode == 0 || DisplayMode == 2 || DisplayMode == 99)
              WriteLine(pos, "i", bLines[pos], sb);
            pos++;
          }

        } // for each diff block

        // deliver rest
        while (pos < bLines.Length)
        {
          if (DisplayMode == 0)
          {
            WriteLine(pos, null, bLines[pos], sb); // equal lines
          }
          else if (DisplayMode == 99)
          {
            string objectName = bLines[pos].Trim();

            int result = CompareObject(objectName);

            if (result == 0)
            {
              string linklocation = objectName + "_VS_" + objectName + ".html";
              WriteLineWithLink(pos, null, bLines[pos], linklocation, sb);
            }
            else
              WriteLine(pos, null, bLines[pos], sb); // equal lines
          }

          pos++;
        }

        sb.Append("</table>");

        HtmlFoot();

        // The path is relative to the current working directory and is overwritten each run.
        if (File.Exists("objectList_difference.html"))
          File.Delete("objectList_difference.html");

        StreamWriter writer = new StreamWriter("objectList_difference.html", false);
        writer.Write(sb.ToString()); writer.Close();
      }
    }

    public string GetServer(string file)
    {
      string dir = Path.GetDirectoryName(file);

      // The server is the last folder in the path; for /out/SRV1/x.sql it is SRV1.
      string server = dir.Substring(dir.LastIndexOf(Path.DirectorySeparatorChar) + 1);

      return server;
    }

    public int CompareObject(string objectname)
    {
      // Both scripts are pointed at the same object before their file paths are read.
      foreach (DBScript AuditDBScriptItem in AuditDBScript)
        AuditDBScriptItem.ScriptObject = objectname;

      // This matches the link target built in Compare; the caller links the line only when
      // ResultType is 0.
      string resultFile = objectname + "_VS_" + objectname;
      DiffGenerator df = new DiffGenerator(AuditDBScript[0].GetFilePath(), AuditDBScript[1].GetFilePath(), resultFile);
      df.Compare();
      return df.ResultType;
    }
  }
}
