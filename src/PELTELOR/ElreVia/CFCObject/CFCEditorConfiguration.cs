using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// The editor settings kept with an implementation object. One class serves both
	/// implementation types; the factories turn HideNamespaces on for new charts.
	/// </summary>
	[TypeGuid("{5B7D9E13-A2C4-4F61-8E35-0C9A47D2B6F8}")]
	[StorageVersion("3.3.0.0")]
	public class CFCEditorConfiguration : GenericObject2, ICFCEditorConfiguration
	{
		[DefaultSerialization("HideNamespaces")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bHideNamespaces;

		#region ICFCEditorConfiguration Members

		/// <summary>
		/// Whether the editor shows names without their namespace prefix.
		/// </summary>
		public bool HideNamespaces
		{
			get { return this._bHideNamespaces; }
			set { this._bHideNamespaces = value; }
		}

		#endregion
	}
}
