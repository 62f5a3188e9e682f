// Stand-in for the host IDE's project compare (PELTELOR.ElreVia.ProjectCompare): a diff engine over lists
// that yields diff items with left item, right item and state, the comparer contracts the plug-in implements,
// and accept states. Here: those types, plain diff items, and a diff engine that pairs the items of two lists
// by their longest common subsequence under the plug-in's comparer.
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ProjectCompare
{
	public enum DiffState
	{
		Equal,
		Different,
		LeftOnly,
		RightOnly
	}

	public enum AcceptState
	{
		Undefined,
		Accept
	}

	/// <summary>Implemented by the plug-in: equality and hash of two list items for the diff engine.</summary>
	public interface IDiffComparer
	{
		bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
	}

	/// <summary>Implemented by the plug-in: compares embedded objects of the types it accepts.</summary>
	public interface IEmbeddedObjectComparer
	{
	}

	public interface IDiffItem
	{
		object LeftItem { get; }
		object RightItem { get; }
		DiffState DiffState { get; }
	}

	public interface IDiffEngine3
	{
		IDiffItem[] Compare(IList left, IList right, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges);
		IDiffItem CompareObject(object left, object right, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges);
		IDiffItem CreateDiffItem(object left, object right, DiffState state);
	}

	public class DiffItem : IDiffItem
	{
		public DiffItem(object left, object right, DiffState state)
		{
			LeftItem = left;
			RightItem = right;
			DiffState = state;
		}

		public object LeftItem { get; }
		public object RightItem { get; }
		public DiffState DiffState { get; }
	}

	/// <summary>
	/// The diff engine: a longest common subsequence on the comparer's Equals gives the Equal rows; the
	/// items left over between two of them are paired in order as Different, the rest are LeftOnly or
	/// RightOnly.
	/// </summary>
	public class DiffEngine : IDiffEngine3
	{
		public IDiffItem[] Compare(IList left, IList right, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges)
		{
			int nLeft = left.Count, nRight = right.Count;
			bool[,] equal = new bool[nLeft, nRight];
			int[,] lcs = new int[nLeft + 1, nRight + 1];
			for (int i = nLeft - 1; i >= 0; i--)
				for (int j = nRight - 1; j >= 0; j--)
				{
					equal[i, j] = comparer.Equals(left[i], right[j], bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
					lcs[i, j] = equal[i, j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
				}

			List<IDiffItem> items = new List<IDiffItem>();
			List<object> leftRun = new List<object>(), rightRun = new List<object>();
			for (int i = 0, j = 0; i < nLeft || j < nRight; )
			{
				if (i < nLeft && j < nRight && equal[i, j])
				{
					Pair(items, leftRun, rightRun);
					items.Add(new DiffItem(left[i++], right[j++], DiffState.Equal));
				}
				else if (j == nRight || (i < nLeft && lcs[i + 1, j] >= lcs[i, j + 1]))
					leftRun.Add(left[i++]);
				else
					rightRun.Add(right[j++]);
			}
			Pair(items, leftRun, rightRun);
			return items.ToArray();
		}

		static void Pair(List<IDiffItem> items, List<object> leftRun, List<object> rightRun)
		{
			for (int k = 0; k < Math.Max(leftRun.Count, rightRun.Count); k++)
			{
				if (k >= rightRun.Count)
					items.Add(new DiffItem(leftRun[k], null, DiffState.LeftOnly));
				else if (k >= leftRun.Count)
					items.Add(new DiffItem(null, rightRun[k], DiffState.RightOnly));
				else
					items.Add(new DiffItem(leftRun[k], rightRun[k], DiffState.Different));
			}
			leftRun.Clear();
			rightRun.Clear();
		}

		public IDiffItem CompareObject(object left, object right, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges)
		{
			return new DiffItem(left, right, comparer.Equals(left, right, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties) ? DiffState.Equal : DiffState.Different);
		}

		public IDiffItem CreateDiffItem(object left, object right, DiffState state) => new DiffItem(left, right, state);
	}
}
