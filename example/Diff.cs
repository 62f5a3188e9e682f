using System;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `diff LEFT RIGHT`: the IDE's project compare asks the comparer whether the two charts are
		/// equal; its compare view then lists the rows of CFCDiff with their states and counts, and
		/// accepting the first differing row takes the right-hand item into the merged (left) chart.
		/// </summary>
		static void Command_diff(string[] args)
		{
			ICFCImplementationObject left = ImportChart(args[0], out _);
			ICFCImplementationObject right = ImportChart(args[1], out _);
			Console.WriteLine("Equal: " + new CFCImplementationObjectComparer().CheckEquality((IEmbeddedObject)left, (IEmbeddedObject)right, false, false, false));

			CFCDiff diff = new CFCDiff();
			diff.Initialize(left, right, false, false, true);
			diff.Calculate();
			int nFirst = -1;
			for (int i = 0; i < diff.VirtualItemCount; i++)
			{
				IDiffItem item = diff.GetDiffItem(i);
				if (nFirst < 0 && item.DiffState != DiffState.Equal)
					nFirst = i;
				Console.WriteLine(i + " " + item.DiffState + (diff.OnlyExecutionOrderChanged(item) ? " (execution order)" : "")
					+ ": " + Side(item.LeftItem) + " / " + Side(item.RightItem));
			}
			Console.WriteLine("Additions: " + diff.Additions + ", deletions: " + diff.Deletions + ", changes: " + diff.Changes);
			if (nFirst < 0)
				return;

			ICFCImplementationObject merged = diff.VirtualLeftCFCImplementationObject;
			diff.SetAcceptState(nFirst, AcceptState.Accept, merged);
			Console.WriteLine("Accepted row " + nFirst + "; merged chart:");
			for (int i = 0; i < diff.VirtualItemCount; i++)
			{
				ICFCItem item = diff.GetVirtualLeftItem(i);
				ICFCModification mod = item as ICFCModification;
				if (item != null)
					Console.WriteLine("  " + Side(item) + (mod.Accepted ? " accepted" : "") + (mod.Added ? " added" : "") + (mod.Changed ? " changed" : ""));
			}
		}

		/// <summary>One side of a row: the item with its position, a page or text with its text.</summary>
		static string Side(object o)
		{
			ICFCItem item = o as ICFCItem;
			return item == null ? "-" : Describe(item) + (item is ICFCText text ? " \"" + text.Text + "\"" : item is ICFCPage page ? " \"" + page.Name.Text + "\""
				: item is ICFCElement ? " at " + item.Bounds.X + "," + item.Bounds.Y : "");
		}
	}
}
