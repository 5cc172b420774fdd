/*
 * Parses the command line into two server/database pairs, an object type switch and object names,
 * then runs one of two flows. By default, DBScript scripts each side's named object to a file, and
 * DiffGenerator compares the two files into an HTML report. In audit mode (-o), DBObjectScript
 * lists each side's object names and ObjectListDiffGenerator compares the lists; fullaudit also
 * hands it DBScript instances for both sides. Both flows rely on slot 0 and slot 1 of the parallel
 * arrays meaning the first and second server given. Any exception is printed and ends the run.
 */
using System;
using System.Diagnostics;
namespace SqlDiff
{
	class App
	{
		[STAThread]
		static void Main(string[] args)
		{
			// Fewer than two arguments cannot name two databases, so only the usage text is
			// printed.
			if (args.Length < 2) Usage();
			else
			{
				// Index 0 holds the first database's script and index 1 the second's, matching the
				// SERVER, DATABASE and ScriptName slots.
				DBScript[] sqlScripts = new DBScript[2];
				DBObjectScript[] objScripts = new DBObjectScript[2];
				// 0: server 
				// 1: database
				string[] SERVER = new string[2] { "", "" };
				string[] DATABASE = new string[2] { "", "" };
				// 0: first database's object name
				// 1: second database's object name
				string[] ScriptName = new string[2] { "", "" };
                
				string resultFile = "";

				string objTypeString = "";
				bool AuditMode = false;
				// 0 shows all differences, 1 deleted, 2 inserted and 99 fullaudit; the value is
				// passed unchanged to DBObjectScript and ObjectListDiffGenerator.
				int displayMode = 0;
				

				Console.WriteLine("Scripting ... ");
				for (int i =0;i<args.Length;i++)
				{
					string curInput = args[i];
					// A slash argument picks the object type, such as /t, /sp or /v; surrounding
					// quotes are removed and a later one replaces an earlier one.
					if (args[i].StartsWith("/"))
					{ objTypeString = args[i].Trim(new char[1] { '\"' }); }
					else if (curInput.StartsWith("-"))
						#region Audit mode
						if (curInput.ToLower().StartsWith("-o"))
						{
							AuditMode = true;
							// Plain -o keeps display mode 0; a suffix after the colon picks
							// another mode, matched case-insensitively.
							if (curInput.IndexOf(":") > 0)
							{
								string dmode = curInput.Substring(curInput.IndexOf(":") + 1);
								switch (dmode.ToLower())
								{
									case "deleted":
									case "delete":
									case "d":
										displayMode = 1;
										break;
									case "inserted":
									case "insert":
									case "i":
										displayMode = 2;
										break;
									case "all":
									case "a":
										displayMode = 0;
										break;
									case "fullaudit":
									case "f":
										displayMode = 99;
										break;
									default:
										// An unknown mode ends the program before anything is
										// scripted.
										Console.WriteLine("Please specify your diff display mode. -o:[d|i|a|f]");
										return;
								}
							}
						}
						#endregion
						else
						{
							string connstr = curInput.TrimStart(new char[]{'-'});
							string[] connParts = connstr.Split(new char[] { ':' });
							// The argument must split into 2 or 3 parts. For example,
							// "-srv1:db1:dbo.Orders" gives server srv1, database db1 and object
							// dbo.Orders. A third such argument is refused, as both slots are filled.
							if (connParts.Length >= 2 && connParts.Length <= 3 && SERVER[1] == string.Empty)
							{
								// store server and database information
								int conindex = 0;
								// Finds the first empty server slot, so the first connection
								// argument fills slot 0 and the second fills slot 1.
								for (;SERVER[conindex]!=string.Empty && conindex < 2;conindex++);
								SERVER[conindex] = connParts[0].Trim(new char[] { '"' });
								DATABASE[conindex] = connParts[1].Trim(new char[] { '"' });
                        
								if (connParts.Length == 3)
								{
									ScriptName[conindex] = connParts[2].Trim(new char[] { '"' });
								}
							}
							else
							{
								Console.WriteLine("Can not find the server and database you specified.");
								Console.WriteLine("Please make sure of your input command");
								Usage(); return;
							}

						}
                else
					{
						// check the script name
						if (ScriptName[0] == string.Empty) ScriptName[0] = curInput;
						// A bare argument fills every still-empty name slot. So "SqlDiff -s1:d1
						// -s2:d2 Orders" compares Orders on both sides, while a name already given
						// in the first connection argument is kept and the bare name fills only
						// the second.
						if (ScriptName[1] == string.Empty) ScriptName[1] = curInput;
					}
				}
                #region DBObject Script
                if (AuditMode)
				{
					// Each side is listed in turn; if the first side throws, the second is never
					// contacted.
					for (int i = 0;i< objScripts.Length; i++)
				{
					try
							{
						if (objScripts[i] == null)
						{
								Console.WriteLine("Script server {0} database {1} - {2:t}",SERVER[i],DATABASE[i],DateTime.Now);
						objScripts[i] = new DBObjectScript(
							SERVER[i], DATABASE[i], objTypeString, displayMode);
						objScripts[i].ScriptIt();
							Console.WriteLine("Script completed - {0:t}",DateTime.Now);
				}
							}
							catch (Exception ex)
							{
					ExceptionOutput(ex);
					return;
				}
				}
					Console.WriteLine("scripting finished ...");
				}
				#endregion
				// firstly, script it
				#region SQLScript
				if (!AuditMode)
				for (int i = 0;i< sqlScripts.Length; i++)
				{
					try
					{
						if (sqlScripts[i] == null)
						{
							// Each side scripts its own object name into its own file, which
							// DiffGenerator later reads through GetFilePath.
							sqlScripts[i] = new DBScript(SERVER[i], DATABASE[i], ScriptName[i], objTypeString);
							sqlScripts[i].ScriptIt();
						}
					}
                    catch (Exception ex)
                    {
                        ExceptionOutput(ex);
                        return; 
                    }
                }
                #endregion
                // secondly, compare it with the difftools
                Console.WriteLine("Compare difference ... {0}",DateTime.Now);
                #region SQLDIFF
                if (!AuditMode) {
					try
					{
						// The report base name joins both object names; with Orders on both sides
						// the report is Orders_VS_Orders.html in the current directory.
						resultFile = ScriptName[0] + "_VS_" + ScriptName[1];
						DiffGenerator dif = new DiffGenerator(sqlScripts[0].GetFilePath(), sqlScripts[1].GetFilePath(), resultFile);
						dif.Compare();
						// A positive result type means no report was written, because an object
						// file is missing or both files are the same, so a message is printed
						// instead of opening the HTML file.
						if (dif.ResultType > 0)
							ResultOutput(dif.GetResult());
						else
							Process.Start(new ProcessStartInfo(dif.m_ScriptObject+".html") { UseShellExecute = true });
					}
					catch (Exception ex)
					{
						ExceptionOutput(ex);
						return;
					}
				}
                #endregion
                #region OBJECT DIFF

                if(AuditMode) {
					try
				{
						ObjectListDiffGenerator dif = new ObjectListDiffGenerator(objScripts[0].GetFilePath(), objScripts[1].GetFilePath(),displayMode);
                        // Fullaudit builds a DBScript for each side with an empty object name,
                        // without running it, and hands both to the object diff through
                        // AuditDBScript.
                        if (displayMode == 99) {
                            for (int i = 0; i < sqlScripts.Length; i++)
                            {
                                try
                                {
                                    if (sqlScripts[i] == null)
                                        sqlScripts[i] = new DBScript(SERVER[i], DATABASE[i], "", objTypeString);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionOutput(ex);
                                    return;
                                }
                            }
                            dif.AuditDBScript = sqlScripts;
                        }
						dif.Compare();

						if (dif.ResultType > 0)
							ResultOutput(dif.GetResult());
						else
							Process.Start(new ProcessStartInfo(@"objectList_difference.html") { UseShellExecute = true });
				}
						catch (Exception ex)
						{
						ExceptionOutput(ex);
						}
				}
                #endregion
			}
		}
		private static void Usage()
		{
			Console.WriteLine("------------------------------------------------------------------------");
			Console.WriteLine("Usage v0.1:\t\t\t\t\t\t\t\t\t\t\t                   ");
			Console.WriteLine("");
			Console.WriteLine("  SqlDiff -server:database -server:database object_name [/t|sp|v]       ");
			Console.WriteLine("  SqlDiff -server:database:object1 -server:database:object2 [/t|sp|v]   ");
			Console.WriteLine("");
			Console.WriteLine("  SqlDiff -o -server:database -server:database /t|v|sp\t\t\t\t   ");
			Console.WriteLine("  SqlDiff -o:deleted|inserted|all|fullaudit -server:database -server:database /t|v|sp\t\t");
			Console.WriteLine("\t\t\t(fullaudit option will script the whole database\t\t\t\t");
            Console.WriteLine("\t\t\t\tand check the SQL difference in sql server\t\t\t\t\t");
			Console.WriteLine("-------------------------------------------------------------------------");
			Console.WriteLine();
		}
		private static void ExceptionOutput(Exception ex)
		{
			Console.WriteLine();
			Console.WriteLine();
			Console.WriteLine("Exception: ");
			Console.WriteLine("------------------------------------");
			Console.WriteLine(ex.Message);
		}
		private static void ResultOutput(string s)
		{
			Console.WriteLine();
			Console.WriteLine();
			Console.Write("Compare Result: ");
			Console.WriteLine(s);
		}
		/// <summary>
		/// Builds a Windows-authentication connection string only from a three-part argument. For
		/// example, "-srv1:db1:dbo.Orders" gives Data Source=srv1;Initial Catalog=db1;Integrated
		/// Security=SSPI, and any other form gives an empty string.
		/// </summary>
		private static string GetConnection(string s)
		{
			string ReturnString = "";
			if (s.StartsWith("-"))
			{
				string[] connParts = s.TrimStart(new char[1] { '-' }).Split(new char[1] { ':' });
				if (connParts.Length == 3)
				{
					// server is exist
					string SERVER = connParts[0].Trim(new char[1] { '\"' });
					string CATALOG = connParts[1].Trim(new char[1] { '\"' });

					ReturnString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI",
						SERVER, CATALOG);
				}
			}
			return ReturnString;
		}
	}
}
