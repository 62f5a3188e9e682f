using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	internal static class ServiceUtils
	{
        internal static T CreateCloneOfPrototypeItem<T>(T prototypeItem, ICFCImplementationObject implObj, bool bAlwaysAssignNewIds) where T : ICFCItem
		{
			if (prototypeItem == null || implObj == null)
				return default(T);

		    return (T) prototypeItem.Clone();
		}

		/// <summary>
		/// Removes the connections from the internal table.
		/// </summary>
		/// <param name="table">The table where to look for the connection to be removed.</param>
		/// <param name="connection">The value of the connection to be removed.</param>
		/// <param name="bConnectionDeleted">Indicates, whether the connection is deleted. If so, the connection
		/// should be removed even if it has lock property set</param>
		internal static void RemoveConnectionOutOfRoutingTable(ICFCConnectionPathTable table, ICFCConnection connection, bool bConnectionDeleted)
		{
			//  find the corresponding routing connection
			ICFCRoutingConnection2 routingConnection = null;
			// Only ICFCConnectionPathTable3 can look up the stored routing entry. Otherwise a new
			// empty entry is used, carrying only the connection id, and the lock check sees that
			// fresh entry.
			if (table is ICFCConnectionPathTable3)
				routingConnection = ((ICFCConnectionPathTable3)table).GetConnection(connection.Id) as ICFCRoutingConnection2;
			else
				routingConnection = new CFCRoutingConnection();

			if (routingConnection != null)
			{
				//  ignore lock property if the connection is deleted
				if (!routingConnection.IsLocked || bConnectionDeleted)
				{
					// The id is set first, so the joint clean-up finds the points of a fresh entry.
					routingConnection.ConnectionId = connection.Id;

					RemoveJointFlagsIfNecessary(routingConnection, table);

					//  remove the connection from the table

					table.RemoveConnection(routingConnection);
				}
			}
		}

		/// <summary>
		/// When a deleted path contains joint points, other paths that start at the same point stop
		/// marking its last joint as a joint, so no branch point is left behind with no branch.
		/// </summary>
		private static void RemoveJointFlagsIfNecessary(ICFCRoutingConnection2 connection, ICFCConnectionPathTable table)
		{
			if (connection == null || table == null)
				return;

			ICFCPoint[] points = table.GetPoints(connection);

			if (points != null)
			{
				ICFCPoint first = points.First();
				bool hasJoint = points.Any(p => p.IsJoint);

				if (hasJoint)
				{
					// Picks the joint that comes last along this path.
					ICFCPoint lastJoint = points.Where(p => p.IsJoint).OrderBy(q => Array.IndexOf(points, q)).Last();

					foreach (ICFCRoutingConnection item in table.GetConnections(null))
					{
						ICFCPoint[] pointsToCompare = table.GetPoints(item);

						if (item != connection)
						{
							if (pointsToCompare != null && pointsToCompare.First().Equals(first))
							{
								ICFCPoint firstJoint = pointsToCompare.FirstOrDefault(p => p != null && p.Equals(lastJoint));
								if (firstJoint != null)
								{
									firstJoint.Flags &= ~PointFlags.IsJoint;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// If a pin is about to be removed, remove the associated connections of its owning element out of the routing table
		/// </summary>
		/// <param name="impl">The Routingtable concerned.</param>
		/// <param name="element">The element whose connections are to be removed.</param>
		internal static void RemoveAllAssociatedConnectionsOutOfRoutingTable(ICFCRoutingImplementationObject impl, ICFCElement element)
		{
			IList<ICFCConnection> associatedConnections = GetAssociatedConnections(impl, element);
			IEnumerable<ICFCConnection> allConnections = impl.Items.OfType<ICFCConnection>();

			foreach (ICFCConnection connection in associatedConnections)
			{
				RemoveConnectionOutOfRoutingTable(impl.RoutingPaths, connection, false);
				
				// Connections that leave from the same source pin share route segments with this
				// one, so their paths are dropped as well.
				IEnumerable<ICFCConnection> crossConnections = allConnections.Where(p => p.SourcePinId == connection.SourcePinId && p.Id != connection.Id);

				if (crossConnections != null && crossConnections.Count() > 0)
				{
					foreach (ICFCConnection crossConnection in crossConnections)
					{
						RemoveConnectionOutOfRoutingTable(impl.RoutingPaths, crossConnection, false);
					}
				}
			}
		}
		
		/// <summary>
		/// Returns a list of all ICFCConnection item which are attached to element from impl.Items
		/// </summary>
		internal static IList<ICFCConnection> GetAssociatedConnections (ICFCImplementationObject implObj, ICFCElement element)
		{
			if (implObj == null)
				throw new ArgumentNullException("implObj");
			if (element == null)
				throw new ArgumentNullException("element");

			LList<ICFCConnection> connections = new LList<ICFCConnection>();
			foreach (ICFCConnection con in implObj.Items.OfType<ICFCConnection>())
			{
				// A connection counts as associated if either end lies in the element's inputs or
				// outputs.
				if (con != null && 
					((con.SourcePin != null && con.SourcePin.OwningList  == element.Outputs) ||
					 (con.SourcePin != null && con.SourcePin.OwningList  == element.Inputs) ||
					 (con.DestinationPin != null && con.DestinationPin.OwningList == element.Outputs) ||
					 (con.DestinationPin != null && con.DestinationPin.OwningList == element.Inputs)))
				{
					connections.Add(con);
				}
			}

			return connections;
		}
		
        internal static IEnumerable<ICFCItem> GetSinkConnectionMarks(ICFCImplementationObject implObj, string name)
        {
            CollectItemsVisitor visitor = new CollectItemsVisitor(delegate(ICFCItem item)
            {
                ICFCElement element = item as ICFCElement;

                if (element == null)
                    return false;

                // Only sink connection marks are matched, and names are compared without regard to
                // case.
                if (TypeGuidAttribute.FromObject(element).Guid != CFCSinkConnectionMark.TypeGuid)
                    return false;

                // Name attribute
                Debug.Assert (element.Texts != null);
                // The first text of a mark holds its name.
                Debug.Assert (element.Texts.Count == 1);

                string markName = ((ICFCText)element.Texts[0]).Text;
                return string.Equals(name, markName, StringComparison.OrdinalIgnoreCase);
            });

            implObj.Accept(visitor);

            return visitor.Result;
        }

        /// <summary>
        /// Returns the first source mark with the name. ambiguous becomes true when more than one
        /// matches, and doNotConsiderThisOneId leaves one element out of the search.
        /// </summary>
        internal static ICFCElement GetSourceConnectionMark(ICFCImplementationObject implObj, string name, long? doNotConsiderThisOneId, out bool ambiguous)
        {
            CollectItemsVisitor visitor = new CollectItemsVisitor(delegate(ICFCItem item)
            {
                ICFCElement element = item as ICFCElement;

                if (element == null)
                    return false;

                if (doNotConsiderThisOneId != null && element.Id == doNotConsiderThisOneId.Value)
                    return false;

                if (TypeGuidAttribute.FromObject(element).Guid != CFCSourceConnectionMark.TypeGuid)
                    return false;

                // Name attribute
                Debug.Assert (element.Texts != null);
                Debug.Assert (element.Texts.Count == 1);

                string markName = ((ICFCText)element.Texts[0]).Text;
                return string.Equals(name, markName, StringComparison.OrdinalIgnoreCase);
            });

            implObj.Accept(visitor);

            ICFCElement connectionMark = null;
            ambiguous = false;

            foreach (ICFCElement mark in visitor.Result)
            {
                if (connectionMark == null)                                                        // save searching element
                    connectionMark = mark;
                else                                                                            // there're more than 1 source elements
                    ambiguous = true;                                                               // so we're ambiguous..
            }

            return connectionMark;
        }
    }
}
