using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// The key of a route in CFCRoutingPathTable. Two keys are equal when their ConnectionIds are, so
	/// a fresh key with only the ConnectionId set finds or removes the stored one.
	/// </summary>
	[TypeGuid("{C3A18F62-5D4B-4E97-8B2A-6F0E91D4C7B8}")]
	[StorageVersion("3.5.3.0")]
	public class CFCRoutingConnection : GenericObject2, ICFCRoutingConnection2
	{
		[DefaultSerialization("ConnectionId")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private long _nConnectionId = -1;

		[DefaultSerialization("CorrespondingPageId")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private long? _nCorrespondingPageId;

		[DefaultSerialization("StartPoint")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private ICFCPoint _startPoint;

		[DefaultSerialization("IsLocked")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bIsLocked;

		#region ICFCRoutingConnection2 Members

		/// <summary>
		/// The id of the connection. Changing it on a key stored in a table changes its hash code, so
		/// only set it to the value the key already has or on keys that are not stored.
		/// </summary>
		public long ConnectionId
		{
			get { return this._nConnectionId; }
			set { this._nConnectionId = value; }
		}

		public long? CorrespondingPageId
		{
			get { return this._nCorrespondingPageId; }
			set { this._nCorrespondingPageId = value; }
		}

		public ICFCPoint StartPoint
		{
			get { return this._startPoint; }
			set { this._startPoint = value; }
		}

		public bool IsLocked
		{
			get { return this._bIsLocked; }
		}

		#endregion

		public override bool Equals(object obj)
		{
			ICFCRoutingConnection connection = obj as ICFCRoutingConnection;
			return connection != null && connection.ConnectionId == this._nConnectionId;
		}

		public override int GetHashCode()
		{
			return this._nConnectionId.GetHashCode();
		}
	}
}
