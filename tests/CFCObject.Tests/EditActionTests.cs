/*
 * Tests the chart edit actions: removing elements, pins and connections with undo, adding clones
 * and connections, and inserting an element into the stored order by its position. Each action is
 * set up with Initialize; Redo then applies it to the chart and returns the affected ids as a long
 * array, and Undo puts them back. Ids reads the item ids in stored order, so changes of order show
 * as well as changes of content.
 */
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using Xunit;

namespace CFCObject.Tests
{
	public class EditActionTests
	{
		static long[] Ids(ICFCImplementationObject impl)
		{
			return impl.Items.Cast<ICFCItem>().Select(i => i.Id).ToArray();
		}

		[Fact]
		public void RemoveTakesTheConnectionsAndUndoPutsThemBack()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("EditRemove");
			long[] before = Ids(impl);
			ICFCElement box = Chart.Element(impl, "ADD");
			long[] connections = impl.Items.OfType<ICFCConnection>().Select(c => c.Id).ToArray();
			CFCRemoveActionService remove = new CFCRemoveActionService();
			// The third argument removes the box's connections with it. In this chart every
			// connection touches ADD, so all of them are returned together with the box.
			remove.Initialize(impl, new long[] { box.Id }, true, false);
			long[] removed = (long[])remove.Redo(impl);
			Assert.Equal(connections.Append(box.Id).OrderBy(n => n), removed.OrderBy(n => n));
			Assert.Equal(before.Except(removed), Ids(impl));
			Assert.Null(impl.Find(box.Inputs[0].Id));
			// Undo returns the same ids and restores the old order, but as new objects, so the box
			// found by id afterwards is not the instance held before.
			Assert.Equal(removed, (long[])remove.Undo(impl));
			Assert.Equal(before, Ids(impl));
			Assert.NotSame(box, impl.Find(box.Id));
			// The restored connection into c again leads from the restored ADD's output pin.
			Assert.Same(Chart.Element(impl, "ADD").Outputs[0], impl.Items.OfType<ICFCConnection>().Single(c => Chart.Name((ICFCElement)c.DestinationPin.OwningList.Owner) == "c").SourcePin);
		}

		[Fact]
		public void WithoutAutoRemoveOnlyTheElementGoes()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("EditRemoveAlone");
			ICFCElement box = Chart.Element(impl, "ADD");
			CFCRemoveActionService remove = new CFCRemoveActionService();
			remove.Initialize(impl, new long[] { box.Id }, false, false);
			Assert.Equal(new[] { box.Id }, (long[])remove.Redo(impl));
			// With auto-remove off, all three connections stay in the chart.
			Assert.Equal(3, impl.Items.OfType<ICFCConnection>().Count());
		}

		/// <summary>
		/// An unconnected input goes with its text while the box keeps its minimum of inputs, counted
		/// for each box; a connected one stays and loses its connection.
		/// </summary>
		[Fact]
		public void RemovingPinsKeepsTheMinimumAndTakesConnectionsOfConnectedOnes()
		{
			ICFCImplementationObject impl = Chart.Import("EditPins", Chart.In(1, "a", 1, 2), Chart.Box(5, "ADD", 5, 2, 1, 3, 0, 0), Chart.Box(6, "MUL", 5, 8, 2, 0, 0, 0), Chart.Con(3, 1));
			ICFCElement add = Chart.Element(impl, "ADD");
			ICFCElement mul = Chart.Element(impl, "MUL");
			ICFCItem third = add.Inputs[2];
			long nThirdText = add.Texts[2].Id;
			long nConnection = impl.Items.OfType<ICFCConnection>().Single().Id;
			CFCRemoveActionService remove = new CFCRemoveActionService();
			// ADD's first input is connected, so only its connection goes. ADD's third and MUL's
			// third inputs are unconnected and go with their texts. MUL's second stays so that MUL
			// keeps its minimum of two inputs.
			remove.Initialize(impl, new long[] { third.Id, add.Inputs[0].Id, mul.Inputs[2].Id, mul.Inputs[1].Id }, true, false);
			Assert.Equal(new[] { nConnection, third.Id, nThirdText, mul.Inputs[2].Id, mul.Texts[2].Id }.OrderBy(n => n), ((long[])remove.Redo(impl)).OrderBy(n => n));
			Assert.Equal(2, add.Inputs.Count);
			Assert.Equal(2 + 1 + 2, add.Texts.Count);
			Assert.Equal(2, mul.Inputs.Count);
			remove.Undo(impl);
			Assert.Equal(3, add.Inputs.Count);
			// Undo puts the third input back at index 2 with its old id.
			Assert.Equal(third.Id, add.Inputs[2].Id);
		}

		[Fact]
		public void AddAppendsACloneAndReturnsItsIdOrThePinIdsOfAConnection()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("EditAdd");
			ICFCConnection connection = impl.Items.OfType<ICFCConnection>().First();
			CFCRemoveActionService remove = new CFCRemoveActionService();
			remove.Initialize(impl, new long[] { connection.Id }, false, false);
			remove.Redo(impl);
			CFCInputElement input = new CFCInputElement();
			CFCAddActionService add = new CFCAddActionService();
			// Given -1, the clone of the input is appended at the end of the items and gets a
			// non-negative id.
			add.Initialize(input, -1, true, false);
			long[] ids = (long[])add.Redo(impl);
			ICFCItem last = impl.Items[impl.Items.Count - 1];
			Assert.NotSame(input, last);
			Assert.Equal(new[] { last.Id }, ids);
			Assert.True(last.Id >= 0);
			add = new CFCAddActionService();
			add.Initialize(connection, 0, false, false);
			// Adding a connection returns its source and destination pin ids rather than its own
			// id, and index 0 puts it first among the items.
			Assert.Equal(new[] { connection.SourcePinId, connection.DestinationPinId }, (long[])add.Redo(impl));
			Assert.Equal(connection.Id, impl.Items[0].Id);
		}

		/// <summary>
		/// Rows: a (1,2) and ADD (5,2), then d (8,4) and b (1,4); c (10,2, unconnected) is taken out
		/// and put back elsewhere. Of a row below, the leftmost element is taken.
		/// </summary>
		[Theory]
		[InlineData(3, 2, "a c ADD d b")]
		[InlineData(3, 3, "a ADD d c b")]
		[InlineData(3, 9, "a ADD d b c")]
		public void TopologicalInsertGoesBeforeTheNearestElementRightOrBelow(int x, int y, string stExpected)
		{
			ICFCImplementationObject impl = Chart.Import("EditInsert" + x + y, Chart.In(1, "a", 1, 2, 1), Chart.Box(5, "ADD", 5, 2, 2, 0, 0), Chart.In(7, "d", 8, 4, 3), Chart.In(2, "b", 1, 4, 4), Chart.Out(9, "c", 10, 2, 5, 5));
			ICFCElement c = Chart.Element(impl, "c");
			impl.Items.Remove(c);
			// Before the insert the stored order is a, ADD, d, b.
			Assert.Equal("a ADD d b", Chart.Names(impl));
			c.Bounds = new Rectangle(x, y, 2, 1);
			// At (3, 2), c is on the first row and goes before ADD. At y 3, the nearest element
			// below is d, so c goes before d. At y 9, nothing lies right or below, so c goes last.
			new CFCTopologicalInsertActionService().Redo(impl, c, false, false, null);
			Assert.Equal(stExpected, Chart.Names(impl));
		}
	}
}
