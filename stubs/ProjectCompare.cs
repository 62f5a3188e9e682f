// Stand-in for the host IDE's project compare (PELTELOR.ElreVia.ProjectCompare): a diff engine over lists
// that yields diff items with left item, right item and state, the comparer contracts the plug-in implements,
// and accept states. Here: those types, plain diff items, and a diff-engine shell whose list diff comes with
// a later issue.
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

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
		int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
	}

	/// <summary>Implemented by the plug-in: compares embedded objects of the types it accepts.</summary>
	public interface IEmbeddedObjectComparer
	{
		bool AcceptsObjectType(Type embeddedObjectType);
		bool CheckEquality(IEmbeddedObject left, IEmbeddedObject right, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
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

	/// <summary>The diff engine (shell for now: only CreateDiffItem works).</summary>
	public class DiffEngine : IDiffEngine3
	{
		public IDiffItem[] Compare(IList left, IList right, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges) => throw new NotImplementedException();

		public IDiffItem CompareObject(object left, object right, IDiffComparer comparer, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bOpposeChanges) => throw new NotImplementedException();

		public IDiffItem CreateDiffItem(object left, object right, DiffState state) => new DiffItem(left, right, state);
	}
}
