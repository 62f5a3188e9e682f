using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.CFCObject
{
	#region Points and segments

	/// <summary>
	/// A point of a route on the grid. Points are equal when their coordinates are.
	/// </summary>
	public interface ICFCPoint
	{
		int X { get; }
		int Y { get; }
		PointFlags Flags { get; set; }
		/// <summary>
		/// Whether Flags has IsControlpoint: a point the user placed.
		/// </summary>
		bool IsControlpoint { get; }
		/// <summary>
		/// Whether Flags has IsJoint: a point where routes branch.
		/// </summary>
		bool IsJoint { get; set; }
		Point ToPoint();
	}

	/// <summary>
	/// The ordered points of one route; look-ups go by coordinates.
	/// </summary>
	public interface ICFCPointList : ICollection<ICFCPoint>
	{
	}

	/// <summary>
	/// A straight piece of a route between two of its points.
	/// </summary>
	public interface ICFCLineSegment
	{
	}

	/// <summary>
	/// Kinds of a route point; a point may have several.
	/// </summary>
	[Flags]
	public enum PointFlags
	{
		None = 0,
		IsJoint = 1,
		IsControlpoint = 2,
		MultipleChoice = 4,
		VerticalConnectLine = 8,
		HorizontalConnectLine = 16,
		InBetweenOnly = 32,
		LowerBend = 64,
		RightBend = 128,
		HorizontalLeftBend = 256,
		HorizontalRightBend = 512
	}

	/// <summary>
	/// The direction of a line segment.
	/// </summary>
	public enum Orientation
	{
		Horizontal,
		Vertical
	}

	#endregion

	#region Routed connections

	/// <summary>
	/// The key of a route: the connection it belongs to. Keys are equal when their ConnectionIds are.
	/// </summary>
	public interface ICFCRoutingConnection
	{
		long ConnectionId { get; }
		/// <summary>
		/// The page the route is drawn on, or null.
		/// </summary>
		long? CorrespondingPageId { get; }
		/// <summary>
		/// The point the route starts at, or null.
		/// </summary>
		ICFCPoint StartPoint { get; }
	}

	public interface ICFCRoutingConnection2 : ICFCRoutingConnection
	{
		new long ConnectionId { get; set; }
		/// <summary>
		/// Whether the route is kept when its connection changes.
		/// </summary>
		bool IsLocked { get; }
	}

	/// <summary>
	/// The routes of the connections of an implementation.
	/// </summary>
	public interface ICFCConnectionPathTable
	{
		int Count { get; }
		/// <summary>
		/// The routed connections, all of them for a null pageId, else those of that page.
		/// </summary>
		ICFCRoutingConnection[] GetConnections(long? pageId);
		ICFCPoint[] GetPoints(ICFCRoutingConnection connection);
		bool ContainsConnection(ICFCRoutingConnection connection);
		void AddPoint(ICFCRoutingConnection connection, Point point, PointFlags flags, bool bIsJoint, bool calculatePosition);
		void RemoveConnection(ICFCRoutingConnection connection);
		/// <summary>
		/// Removes the routes that have no control point.
		/// </summary>
		void Clear();
	}

	public interface ICFCConnectionPathTable3 : ICFCConnectionPathTable
	{
		ICFCRoutingConnection GetConnection(long nConnectionId);
		/// <summary>
		/// Removes the routes that are faulty or whose connection the implementation lacks.
		/// </summary>
		void CheckErrors(ICFCImplementationObject implementationObject);
		void ClearBut(long[] itemIds);
	}

	public interface ICFCConnectionPathTable4 : ICFCConnectionPathTable3
	{
		IEnumerable<ICFCPoint> GetControlpoints();
		void CreateControlpoint(ICFCRoutingConnection connection, Point pointGrid);
	}

	#endregion
}
