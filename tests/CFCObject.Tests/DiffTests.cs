/*
 * Tests the chart comparer and the row-based diff that compare and merge rely on. Sum, Pages, In,
 * Out and Box build chart XML strings, which are imported and then checked two ways: with
 * CheckEquality, and with CFCDiff's counts, row states and accept states. A diff must be
 * initialized and calculated before its rows are read, and rows are indexed from 0 to
 * VirtualItemCount. Accepting a row writes into the diff's virtual left chart, where the accepted
 * item then carries the Accepted flag.
 */
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J13 compare and merge: the project compare's equality and the compare view's rows.</summary>
	public class DiffTests
	{
		[Fact]
		public void DiffShowsTheChangedRowAndAcceptingItTakesTheRightItem()
		{
			ICFCImplementationObject left = TestHost.Import(Sum(), out MetaObject pou, "J13");
			// Exporting the left chart and importing it again must give an equal chart, so the
			// export/import round trip counts as no change.
			ICFCImplementationObject exported = TestHost.Import(Program.ExportChart(left, pou, new PLCopenXMLReporter()), out _, "J13");
			ICFCImplementationObject right = TestHost.Import(Sum(stA: "x"), out _, "J13");

			Assert.True(Equal(left, exported));
			Assert.False(Equal(left, right));
			CFCDiff diff = Diff(left, right);
			// Renaming input a to x gives one changed row and no addition or deletion, which is
			// the count (0, 0, 1).
			Assert.Equal((0, 0, 1), Counts(diff));
			int i = Rows(diff).Single(r => diff.GetDiffState(r) == DiffState.Different);
			Assert.Equal("x", ((ICFCText)((ICFCElement)diff.GetDiffItem(i).RightItem).Texts[0]).Text);
			// Accepting the row puts the right-hand item itself into the virtual left chart and
			// marks it Accepted.
			diff.SetAcceptState(i, AcceptState.Accept, diff.VirtualLeftCFCImplementationObject);
			Assert.Same(diff.GetDiffItem(i).RightItem, diff.GetVirtualLeftItem(i));
			Assert.True(((ICFCModification)diff.GetVirtualLeftItem(i)).Accepted);
		}

		[Fact]
		public void MovesTextsExtraBoxesRemovedConnectionsCommentsAndParametersCount()
		{
			ICFCImplementationObject chart = TestHost.Import(Sum(), out _, "Base");
			ICFCImplementationObject moved = TestHost.Import(Sum(nOutX: 200), out _, "Moved");
			ICFCImplementationObject extra = TestHost.Import(Sum(stExtra: Box(8, 3, 0, 0)), out _, "Extra");
			ICFCImplementationObject note = TestHost.Import(Sum(stExtra: "<comment localId='8'><position x='0' y='90'/><content>other</content></comment>"), out _, "Note");
			ICFCImplementationObject cut = TestHost.Import(Sum(), out _, "Cut");
			// Removing the connection that leaves input b gives two charts with the same elements
			// but one connection fewer.
			cut.Items.Remove(cut.Items.OfType<ICFCConnection>().First(c => ((ICFCText)((ICFCElement)c.SourcePin.OwningList.Owner).Texts[0]).Text == "b"));

			CFCDiff diff = Diff(chart, moved);
			// Moving output c from x 180 to x 200 shows as a single changed row for c, not as a
			// removal plus an addition.
			Assert.Equal("c", ((ICFCText)((ICFCElement)diff.GetDiffItem(Rows(diff).Single(r => diff.GetDiffState(r) == DiffState.Different)).LeftItem).Texts[0]).Text);
			// A box present only in the right chart counts under Deletions, the second value;
			// swapping the sides moves it to Additions.
			Assert.Equal((0, 1, 0), Counts(Diff(chart, extra)));
			Assert.Equal((1, 0, 0), Counts(Diff(extra, chart)));
			Assert.False(Equal(chart, cut));
			// The chart missing one connection compares unequal and gives one addition and one
			// deletion, with no changed row.
			Assert.Equal((1, 1, 0), Counts(Diff(chart, cut)));
			ICFCImplementationObject noted = TestHost.Import(Sum(stExtra: "<comment localId='8'><position x='0' y='90'/><content>note</content></comment>"), out _, "Noted");
			Assert.Equal(1, Diff(noted, note).Changes);
			// With bIgnoreComments set, the differing comment text no longer counts as a change.
			Assert.Equal(0, Diff(noted, note, bIgnoreComments: true).Changes);
			ICFCImplementationObject k1 = TestHost.Import(Sum(stExtra: Box(8, 3, 0, 0, "1")), out _, "K1");
			Assert.True(Equal(k1, TestHost.Import(Sum(stExtra: Box(8, 3, 0, 0, "1")), out _, "K1")));
			// Two boxes that differ only in the value of parameter K compare equal when K matches;
			// with K 1 against K 2 the diff reports one change.
			Assert.Equal((0, 0, 1), Counts(Diff(k1, TestHost.Import(Sum(stExtra: Box(8, 3, 0, 0, "2")), out _, "K2"))));
		}

		[Fact]
		public void PagesCompareOneByOneAndAcceptingAllOfAPageAcceptsThePage()
		{
			ICFCImplementationObject left = TestHost.Import(Pages("Second", "e"), out _, "Pages");
			ICFCImplementationObject right = TestHost.Import(Pages("Renamed", "x"), out _, "Pages");

			Assert.False(Equal(left, right));
			CFCDiff diff = Diff(left, right);
			int[] changed = Rows(diff).Where(r => diff.GetDiffState(r) == DiffState.Different).ToArray();
			// Each changed row refers to its own diff item, so no item is reported twice.
			Assert.Equal(changed.Length, changed.Select(r => diff.GetDiffItem(r)).Distinct().Count());
			Assert.Contains(changed, r => diff.GetDiffItem(r).RightItem is ICFCText text && text.Text == "Renamed");
			Assert.Contains(changed, r => diff.GetDiffItem(r).RightItem is CFCOutputElement);
			Assert.DoesNotContain(changed, r => diff.GetDiffItem(r).RightItem is ICFCText text && text.Text == "First");
			ICFCImplementationObject merged = diff.VirtualLeftCFCImplementationObject;
			// The second page is looked up on the right and then among the left items by the same
			// id, so both imports must give it that id.
			long nPage = right.Items.OfType<ICFCPage>().Last().Id;
			int nPageRow = Rows(diff).First(r => diff.GetDiffItem(r).LeftItem is ICFCPage page && page.Id == nPage);
			foreach (int r in changed)
			{
				// The check runs before each accept, so the page stays unaccepted until the last
				// of its changed rows has been accepted.
				Assert.False(((ICFCModification)merged.Find(nPage)).Accepted);
				diff.SetAcceptState(r, AcceptState.Accept, merged);
			}
			Assert.Equal(AcceptState.Accept, diff.GetAcceptState(nPageRow));
			Assert.True(((ICFCModification)merged.Find(nPage)).Accepted);

			// A page on the left alone: accepting all of its rows accepts the page.
			left = TestHost.Import(Pages("Second", "e"), out _, "Pages");
			// The right chart holds only page First, so every row of the second page is left-only.
			right = TestHost.Import("<CFC page-oriented='true'>" + Chart.Page(100, "First", 800, 600, 10, 0) + In(1, "a", 10, OnPage(100)) + Chart.Con(2, 1) + Out(3, 0, 2, "c", OnPage(100)) + "</CFC>", out _, "Pages");
			diff = Diff(left, right);
			merged = diff.VirtualLeftCFCImplementationObject;
			foreach (int r in Rows(diff).Where(r => diff.GetDiffState(r) == DiffState.LeftOnly))
				diff.SetAcceptState(r, AcceptState.Accept, merged);
			Assert.True(((ICFCModification)merged.Find(left.Items.OfType<ICFCPage>().Last().Id)).Accepted);
		}

		[Fact]
		public void ExecutionOrderIsComparedAsEachChartRunsIt()
		{
			ICFCImplementationObject chart = TestHost.Import(Sum(), out _, "Order");
			ICFCImplementationObject late = TestHost.Import(Sum(nAddOrder: 3), out _, "Late");
			ICFCImplementationObject text = TestHost.Import(Sum(stA: "x"), out _, "Order");

			CFCDiff diff = Diff(chart, late);
			Assert.False(Equal(chart, late));
			// Raising ADD's stored order from 1 to 3 gives two changed rows, and each of them is a
			// change of execution order only.
			Assert.Equal(2, diff.Changes);
			Assert.All(Rows(diff).Where(r => diff.GetDiffState(r) == DiffState.Different), r => Assert.True(diff.OnlyExecutionOrderChanged(diff.GetDiffItem(r))));
			diff = Diff(chart, text);
			Assert.False(diff.OnlyExecutionOrderChanged(diff.GetDiffItem(Rows(diff).Single(r => diff.GetDiffState(r) == DiffState.Different))));

			// A chart made by the factory is ordered by data flow: ADD runs before c whatever its stored order.
			Assert.True(Equal(chart, DataFlow(Sum(nAddOrder: 3))));
			Assert.False(Equal(DataFlow(Sum()), late));
		}

		static ICFCImplementationObject DataFlow(string stXml)
		{
			ICFCImplementationObject impl = TestHost.Import(stXml, out MetaObject pou, "DataFlow");
			// ObjectCreated on the plain factory reorders the imported chart by data flow, so
			// Sum(nAddOrder: 3) afterwards equals the plain chart.
			new CFCImplementationObjectFactory().ObjectCreated(Program.Project.Handle, pou.ObjectGuid);
			return impl;
		}

		static bool Equal(ICFCImplementationObject left, ICFCImplementationObject right) =>
			new CFCImplementationObjectComparer().CheckEquality((IEmbeddedObject)left, (IEmbeddedObject)right, false, false, false);

		static CFCDiff Diff(ICFCImplementationObject left, ICFCImplementationObject right, bool bIgnoreComments = false)
		{
			CFCDiff diff = new CFCDiff();
			// bIgnoreComments goes in as the fourth argument. Calculate must run after Initialize
			// before any count or row is read.
			diff.Initialize(left, right, false, bIgnoreComments, true);
			diff.Calculate();
			return diff;
		}

		static (int, int, int) Counts(CFCDiff diff) => (diff.Additions, diff.Deletions, diff.Changes);

		/// <summary>
		/// Every row index of the diff, from 0 to VirtualItemCount - 1.
		/// </summary>
		static int[] Rows(CFCDiff diff) => Enumerable.Range(0, diff.VirtualItemCount).ToArray();

		/// <summary>Inputs a and b into ADD into c; optional extra elements.</summary>
		static string Sum(string stA = "a", int nOutX = 180, int nAddOrder = 1, string stExtra = "") => "<CFC>" + In(1, stA, 10) + In(2, "b", 40)
			+ Chart.Con(3, 1) + Chart.Con(4, 2) + Box(5, nAddOrder, 3, 4) + Chart.Con(6, 5)
			+ $"<outVariable localId='7' executionOrderId='2'><position x='{nOutX}' y='10'/>{Chart.Point(6)}<expression>c</expression></outVariable>" + stExtra + "</CFC>";

		/// <summary>Page First holds a into c, the second page b into the named output.</summary>
		static string Pages(string stSecond, string stOut) => "<CFC page-oriented='true'>" + Chart.Page(100, "First", 800, 600, 10, 0) + Chart.Page(101, stSecond, 800, 600, 10, 1)
			+ In(1, "a", 10, OnPage(100)) + Chart.Con(2, 1) + Out(3, 0, 2, "c", OnPage(100)) + In(4, "b", 10, OnPage(101)) + Chart.Con(5, 4) + Out(6, 1, 5, stOut, OnPage(101)) + "</CFC>";

		/// <summary>
		/// The input sits at x 10 with an unconnected output point; stData adds extra data, such as
		/// a page reference, after the expression.
		/// </summary>
		static string In(int id, string stExpr, int y, string stData = "") =>
			$"<inVariable localId='{id}'><position x='10' y='{y}'/><connectionPointOut/><expression>{stExpr}</expression>{stData}</inVariable>";

		/// <summary>
		/// The output sits at (100, 10), and Chart.Point connects its input to connector from.
		/// </summary>
		static string Out(int id, int nOrder, int from, string stExpr, string stData) =>
			$"<outVariable localId='{id}' executionOrderId='{nOrder}'><position x='100' y='10'/>{Chart.Point(from)}<expression>{stExpr}</expression>{stData}</outVariable>";

		/// <summary>An ADD box at (5, id) fed by the two connectors (0: unconnected), with a parameter K if given.</summary>
		static string Box(int id, int nOrder, int from1, int from2, string stK = null)
		{
			// Both inputs are unnamed, and Chart.Block gets no instance name and an empty output
			// name here.
			string stBox = Chart.Block(id, "ADD", "operator", nOrder, null, new[] { ("", from1), ("", from2) }, "");
			return stK == null ? stBox : Chart.Parameter(stBox, "K", stK);
		}

		/// <summary>
		/// The page reference, wrapped as additional data for an element's XML.
		/// </summary>
		static string OnPage(int nPage) => Chart.AddData(Chart.OnPage(nPage, "content"));
	}
}
