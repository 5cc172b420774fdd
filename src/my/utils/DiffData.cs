using System;

namespace my.utils
{
	///
	/// Data on one input file being compared.
	///
	internal class DiffData
	{
		/// Length of data in elements
		internal int Length;
		/// Buffer of numbers that will be compared
		internal int[] data;

		/// <summary>
		/// Keeps a reference to initData without copying it. modified gets Length + 2 flags, so a
		/// 3-element input gets 5.
		/// </summary>
		internal DiffData(int[] initData)
		{
			data = initData;
			Length = initData.Length;
			// Initialize temporary and result buffers
			modified = new bool[Length + 2];
		}
		/// Array of booleans that flag for modified data.
		/// This is the result of the diff.
		/// This means deletedA in the first Data or inserted in the second Data
		internal bool[] modified;
	}
}
