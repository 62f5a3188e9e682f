/*
 * Exercises the routing path table of a chart, whose routes are lists of points keyed by
 * connection id. Routes are built the way the editor builds them, one AddPoint call per point, on
 * charts from Chart.WrongOrder that supply real connection ids. The tests cover point order and
 * insertion, controlpoints and their flags, clearing and checking, and how removing or reordering
 * items affects the stored routes. Routes with a controlpoint survive Clear and ClearBut.
 */
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using Xunit;

namespace CFCObject.Tests
{
	public class RoutingTests
	{
		/// <summary>A route for the connection along the given points, starting at the first, as the editor adds it.</summary>
		static CFCRoutingConnection Route(ICFCConnectionPathTable table, long nConnectionId, params Point[] points)
		{
			// The start point is set to the first point, and that point is still added to the
			// table by the loop like every other one.
			CFCRoutingConnection route = new CFCRoutingConnection { ConnectionId = nConnectionId, StartPoint = new CFCPoint(points[0].X, points[0].Y) };
			foreach (Point point in points)
				table.AddPoint(route, point, PointFlags.None, false, false);
			return route;
		}

		static string Points(ICFCConnectionPathTable table, long nConnectionId)
		{
			// Looks up a route through a new instance carrying only the connection id, and prints
			// its points as "x,y" separated by spaces.
			return string.Join(" ", table.GetPoints(new CFCRoutingConnection { ConnectionId = nConnectionId }).Select(p => p.X + "," + p.Y));
		}

		static ICFCConnectionPathTable4 Table(ICFCImplementationObject impl)
		{
			// Goes through the routing implementation interface, since the extended table
			// interface is needed for controlpoints, Clear and CheckErrors.
			return (ICFCConnectionPathTable4)((ICFCRoutingImplementationObject)impl).RoutingPaths;
		}

		[Fact]
		public void PointsComeBackInOrderAndAControlpointCarriesItsFlags()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("RoutePoints");
			ICFCConnectionPathTable4 table = Table(impl);
			long nId = impl.Items.OfType<ICFCConnection>().First().Id;
			CFCRoutingConnection route = Route(table, nId, new Point(0, 0), new Point(10, 0), new Point(10, 5));
			// With the last argument true, (4, 0) lands between (0, 0) and (10, 0) and (20, 5)
			// goes at the end, as the next check shows.
			table.AddPoint(route, new Point(4, 0), PointFlags.None, false, true);
			table.AddPoint(route, new Point(20, 5), PointFlags.None, false, true);
			Assert.Equal("0,0 4,0 10,0 10,5 20,5", Points(table, nId));
			// (10, 2) lies on the vertical segment from (10, 0) to (10, 5), so it is inserted
			// there and becomes the table's only controlpoint.
			table.CreateControlpoint(route, new Point(10, 2));
			Assert.Equal("0,0 4,0 10,0 10,2 10,5 20,5", Points(table, nId));
			Assert.Equal(PointFlags.IsControlpoint | PointFlags.InBetweenOnly | PointFlags.VerticalConnectLine | PointFlags.MultipleChoice, table.GetControlpoints().Single().Flags);
		}

		[Fact]
		public void ClearKeepsTheRoutesWithControlpoints()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("RouteClear");
			ICFCConnectionPathTable4 table = Table(impl);
			long[] ids = impl.Items.OfType<ICFCConnection>().Select(c => c.Id).ToArray();
			Route(table, ids[0], new Point(0, 0), new Point(5, 0));
			table.CreateControlpoint(Route(table, ids[1], new Point(0, 3), new Point(5, 3)), new Point(2, 3));
			Route(table, ids[2], new Point(0, 6), new Point(5, 6));
			// ClearBut keeps ids[2], which is named, and ids[1], which has a controlpoint; ids[0]
			// goes.
			table.ClearBut(new[] { ids[2] });
			Assert.Equal(new[] { ids[1], ids[2] }.OrderBy(n => n), table.GetConnections(null).Select(r => r.ConnectionId).OrderBy(n => n));
			// Clear removes every route except the one with the controlpoint.
			table.Clear();
			Assert.Equal(new[] { ids[1] }, table.GetConnections(null).Select(r => r.ConnectionId));
		}

		/// <summary>The point after a point is taken from the first route that holds it; an undo of a replace on a route the table lacks adds none.</summary>
		[Fact]
		public void ThePointAfterComesFromTheFirstRouteAndAReplaceAddsNoRoute()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("RouteAfter");
			// The concrete type is needed for GetPointAfter, ReplacePoint and Count.
			CFCRoutingPathTable table = (CFCRoutingPathTable)Table(impl);
			long[] ids = impl.Items.OfType<ICFCConnection>().Select(c => c.Id).ToArray();
			Route(table, ids[0], new Point(0, 0), new Point(5, 0), new Point(5, 5));
			// The second route also passes (5, 0), where it is followed by (9, 0).
			Route(table, ids[1], new Point(0, 3), new Point(5, 0), new Point(9, 0));
			// Of the two routes holding (5, 0), the first one added supplies the next point.
			Assert.Equal(new Point(5, 5), table.GetPointAfter(new CFCPoint(5, 0)).ToPoint());
			// ids[2] has no route, so this call leaves the table at two routes.
			table.ReplacePoint(new[] { new CFCRoutingConnection { ConnectionId = ids[2] } }, new CFCPoint(1, 1), new CFCPoint(2, 2));
			Assert.Equal(2, table.Count);
			// Neither route has a controlpoint, so Clear empties the table.
			table.Clear();
			Assert.Equal(0, table.Count);
		}

		/// <summary>Routes of ids that are no connection, and routes that end at one point, go.</summary>
		[Fact]
		public void CheckErrorsDropsRoutesOfMissingConnectionsAndSharedEnds()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("RouteCheck");
			ICFCConnectionPathTable4 table = Table(impl);
			long[] ids = impl.Items.OfType<ICFCConnection>().Select(c => c.Id).ToArray();
			Route(table, ids[0], new Point(0, 0), new Point(5, 0));
			Route(table, ids[1], new Point(0, 3), new Point(5, 3));
			// Routes for ids[1] and ids[2] end at the same point, (5, 3), so both go.
			Route(table, ids[2], new Point(0, 4), new Point(5, 3));
			// A route keyed by the box's id, which belongs to an element and not to a connection.
			Route(table, Chart.Element(impl, "ADD").Id, new Point(0, 9), new Point(5, 9));
			table.CheckErrors(impl);
			Assert.Equal(new[] { ids[0] }, table.GetConnections(null).Select(r => r.ConnectionId));
		}

		/// <summary>
		/// Removing a connection drops its route; removing a pin drops all routes of its element;
		/// the ordering by data flow, which takes every item out and puts it back, keeps them.
		/// </summary>
		[Fact]
		public void RemovingAConnectionOrPinDropsRoutesAndOrderingKeepsThem()
		{
			// The four connections are connectors 3, 4, 8 and 10, so four routes are created.
			ICFCImplementationObject impl = Chart.Import("RouteRemove", Chart.Out(9, "c", 10, 2, 1, 8), Chart.Box(5, "ADD", 5, 2, 2, 3, 4, 0), Chart.In(2, "b", 1, 4, 3), Chart.In(1, "a", 1, 2, 4),
				Chart.Con(3, 1), Chart.Con(4, 2), Chart.Con(8, 5), Chart.In(6, "d", 1, 9), Chart.Con(10, 6), Chart.Out(7, "e", 5, 9, 5, 10));
			ICFCConnectionPathTable4 table = Table(impl);
			foreach (ICFCConnection connection in impl.Items.OfType<ICFCConnection>())
				Route(table, connection.Id, new Point(0, (int)connection.Id), new Point(5, (int)connection.Id));
			// The single connection into output e, which comes from input d.
			long nOther = Common.GetAssociatedConnections(impl, Chart.Element(impl, "e")).Single().Id;
			OrderTests.Order(impl);
			// The ordering moves items around but all four routes survive it.
			Assert.Equal(4, table.Count);
			CFCRemoveActionService remove = new CFCRemoveActionService();
			remove.Initialize(impl, new long[] { nOther }, false, false);
			remove.Redo(impl);
			// Only the removed connection's route goes.
			Assert.Equal(3, table.Count);
			Assert.False(table.ContainsConnection(new CFCRoutingConnection { ConnectionId = nOther }));
			remove = new CFCRemoveActionService();
			// Removing an ADD input pin drops every route of ADD, the three left after the first
			// removal, so the table ends up empty.
			remove.Initialize(impl, new long[] { Chart.Element(impl, "ADD").Inputs[2].Id }, true, false);
			remove.Redo(impl);
			Assert.Equal(0, table.Count);
		}
	}
}
