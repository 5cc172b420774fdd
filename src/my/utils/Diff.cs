using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace my.utils
{
	///
	/// Compares two texts line by line.
	///
	public class Diff
	{
		/// One run of changed lines.
		public struct Item
		{
			/// Start line number in text A.
			public int StartA;
			/// Start line number in text B.
			public int StartB;
			/// Number of lines deleted in text A.
			public int deletedA;
			/// Number of lines inserted in text B.
			public int insertedB;
		}

		/// <summary>
		/// Splits both texts into lines on '\n', as the callers do, and gives the runs of lines
		/// that a longest common subsequence leaves unmatched. Equal texts give no items.
		/// </summary>
		public static Item[] DiffText(string textA, string textB, bool trimSpace, bool ignoreSpace, bool ignoreCase)
		{
			Hashtable codes = new Hashtable();
			DiffData A = new DiffData(Codes(textA, codes, trimSpace, ignoreSpace, ignoreCase));
			DiffData B = new DiffData(Codes(textB, codes, trimSpace, ignoreSpace, ignoreCase));
			Flag(A, B);

			ArrayList items = new ArrayList();
			int lineA = 0, lineB = 0;
			while (lineA < A.Length || lineB < B.Length)
			{
				if (lineA < A.Length && lineB < B.Length && !A.modified[lineA] && !B.modified[lineB])
				{
					lineA++; lineB++;
					continue;
				}
				Item item = new Item();
				item.StartA = lineA;
				item.StartB = lineB;
				while (lineA < A.Length && A.modified[lineA]) lineA++;
				while (lineB < B.Length && B.modified[lineB]) lineB++;
				item.deletedA = lineA - item.StartA;
				item.insertedB = lineB - item.StartB;
				items.Add(item);
			}
			return (Item[])items.ToArray(typeof(Item));
		}

		/// Gives each line a number; equal lines get equal numbers.
		private static int[] Codes(string text, Hashtable codes, bool trimSpace, bool ignoreSpace, bool ignoreCase)
		{
			string[] lines = text.Replace("\r", "").Split('\n');
			int[] result = new int[lines.Length];
			for (int i = 0; i < lines.Length; i++)
			{
				string s = lines[i];
				if (trimSpace) s = s.Trim();
				if (ignoreSpace) s = Regex.Replace(s, @"\s+", " ");
				if (ignoreCase) s = s.ToLower();
				if (!codes.ContainsKey(s)) codes[s] = codes.Count;
				result[i] = (int)codes[s];
			}
			return result;
		}

		/// Flags in each side's modified the lines outside a longest common subsequence.
		private static void Flag(DiffData A, DiffData B)
		{
			// lcs[i, j] is the length of the longest common subsequence of A from i and B from j.
			int[,] lcs = new int[A.Length + 1, B.Length + 1];
			for (int i = A.Length - 1; i >= 0; i--)
				for (int j = B.Length - 1; j >= 0; j--)
					lcs[i, j] = A.data[i] == B.data[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

			int a = 0, b = 0;
			while (a < A.Length || b < B.Length)
			{
				if (a < A.Length && b < B.Length && A.data[a] == B.data[b]) { a++; b++; }
				else if (b == B.Length || (a < A.Length && lcs[a + 1, b] >= lcs[a, b + 1])) A.modified[a++] = true;
				else B.modified[b++] = true;
			}
		}
	}
}
