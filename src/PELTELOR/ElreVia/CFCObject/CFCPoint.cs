/*
 * Keeps a route point's grid coordinates and a set of point flags. IsControlpoint reads one bit of
 * the flags, and IsJoint reads and writes another. Equals and GetHashCode use only X and Y, so
 * points that differ only in their flags count as equal. CFCLineSegment holds two such points and
 * an orientation.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// A route point on the grid. Two points are equal when they have the same coordinates,
	/// whatever their flags.
	/// </summary>
	[TypeGuid("{7E2C5A41-3B0D-4F8A-9C61-2D4E8B17F530}")]
	[StorageVersion("3.5.3.0")]
	public class CFCPoint : GenericObject2, ICFCPoint
	{
		[DefaultSerialization("X")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private int _nX;

		[DefaultSerialization("Y")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private int _nY;

		[DefaultSerialization("Flags")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private PointFlags _flags;

		public CFCPoint()
		{
		}

		public CFCPoint(int x, int y)
		{
			this._nX = x;
			this._nY = y;
		}

		public CFCPoint(int x, int y, bool bIsJoint, PointFlags flags)
			: this(x, y)
		{
			this._flags = flags;
			// IsJoint is applied after the flags, so bIsJoint decides the joint bit. For example,
			// flags that include IsJoint, passed with bIsJoint false, end up without that bit.
			this.IsJoint = bIsJoint;
		}

		#region ICFCPoint Members

		public int X
		{
			get { return this._nX; }
			set { this._nX = value; }
		}

		public int Y
		{
			get { return this._nY; }
			set { this._nY = value; }
		}

		public PointFlags Flags
		{
			get { return this._flags; }
			set { this._flags = value; }
		}

		public bool IsControlpoint
		{
			get { return (this._flags & PointFlags.IsControlpoint) != 0; }
		}

		/// <summary>
		/// Sets or clears PointFlags.IsJoint.
		/// </summary>
		public bool IsJoint
		{
			get { return (this._flags & PointFlags.IsJoint) != 0; }
			// True ORs the bit in and false masks it out. All other flag bits stay as they were.
			set { this._flags = value ? this._flags | PointFlags.IsJoint : this._flags & ~PointFlags.IsJoint; }
		}

		public Point ToPoint()
		{
			return new Point(this._nX, this._nY);
		}

		#endregion

		public override bool Equals(object obj)
		{
			ICFCPoint point = obj as ICFCPoint;
			// Accepts any ICFCPoint, not only a CFCPoint.
			return point != null && point.X == this._nX && point.Y == this._nY;
		}

		public override int GetHashCode()
		{
			// Hashes the same X and Y that Equals compares. Changing X or Y of a point held in a
			// hash-based collection moves it to another bucket.
			return this.ToPoint().GetHashCode();
		}
	}

	/// <summary>
	/// A straight piece of a route, as CFCRoutingPathTable.GetLineSegment finds it.
	/// </summary>
	public class CFCLineSegment : ICFCLineSegment
	{
		public ICFCPoint StartPoint { get; set; }

		public ICFCPoint EndPoint { get; set; }

		public Orientation Orientation { get; set; }
	}
}
