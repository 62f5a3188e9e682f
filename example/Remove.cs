using System;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core.Objects;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `remove FILE ID`: the editor's delete with undo. Routes each connection straight from its
		/// source pin to its destination pin, removes the item with its connections through
		/// CFCRemoveActionService, prints the items and routes left, undoes and prints them again.
		/// </summary>
		static void Command_remove(string[] args)
		{
			ICFCImplementationObject impl = ImportChart(args[0], out MetaObject pou);
			ICFCConnectionPathTable table = ((ICFCRoutingImplementationObject)impl).RoutingPaths;
			foreach (ICFCConnection connection in impl.Items.OfType<ICFCConnection>().Where(c => c.SourcePin != null && c.DestinationPin != null))
			{
				Point start = PinPosition(connection.SourcePin);
				CFCRoutingConnection route = new CFCRoutingConnection { ConnectionId = connection.Id, StartPoint = new CFCPoint(start.X, start.Y) };
				table.AddPoint(route, start, PointFlags.None, false, false);
				table.AddPoint(route, PinPosition(connection.DestinationPin), PointFlags.None, false, false);
			}
			long nId = long.Parse(args[1]);
			if (impl.Find(nId) == null)
				throw new ArgumentException("The chart has no item " + nId + ".");
			PrintItemsAndRoutes("Before:", impl);
			CFCRemoveActionService remove = new CFCRemoveActionService();
			remove.Initialize(impl, new long[] { nId }, true, false);
			Console.WriteLine("Removed: " + string.Join(", ", (long[])remove.Redo(impl)));
			PrintItemsAndRoutes("After remove:", impl);
			Console.WriteLine("Undone: " + string.Join(", ", (long[])remove.Undo(impl)));
			PrintItemsAndRoutes("After undo:", impl);
		}

		/// <summary>Where the editor draws a pin: inputs on the left edge, outputs on the right, one row each.</summary>
		static Point PinPosition(ICFCPin pin)
		{
			ICFCElement element = (ICFCElement)pin.OwningList.Owner;
			return pin.OwningList == element.Outputs ? new Point(element.Bounds.Right, element.Bounds.Top + element.Outputs.IndexOf(pin))
				: new Point(element.Bounds.Left, element.Bounds.Top + element.Inputs.IndexOf(pin));
		}

		static void PrintItemsAndRoutes(string stTitle, ICFCImplementationObject impl)
		{
			Console.WriteLine(stTitle);
			foreach (ICFCItem item in impl.Items)
				Console.WriteLine("  " + Describe(item));
			ICFCConnectionPathTable table = ((ICFCRoutingImplementationObject)impl).RoutingPaths;
			foreach (ICFCRoutingConnection route in table.GetConnections(null).OrderBy(r => r.ConnectionId))
				Console.WriteLine("  route " + route.ConnectionId + ": " + string.Join(" ", table.GetPoints(route).Select(p => "(" + p.X + "," + p.Y + ")")));
		}
	}
}
