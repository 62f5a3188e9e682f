/*
 * Adds a second item-added event, ItemAdded2, to the CFC item list; its handlers sit in a weak
 * multicast delegate and are called after the base class has handled each added item.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuid("{BDEB3A32-6574-4fcc-9C8B-564C0ED4BB1C}")]
	[StorageVersion("3.3.0.0")]
	public class CFCItemList2 : CFCItemList
	{
		private WeakMulticastDelegate _ehItemAdded2 = null;
		public event CFCItemEventHandler ItemAdded2
		{
			add
			{
				this._ehItemAdded2 = WeakMulticastDelegate.CombineUnique(this._ehItemAdded2,value);
			}
			remove
			{
				this._ehItemAdded2 = WeakMulticastDelegate.Remove(this._ehItemAdded2,value);
			}
		}
		protected override void OnItemAdded(CFCItemEventArgs e)
		{
			// The base handling runs first, so ItemAdded2 handlers are invoked only after it.
			base.OnItemAdded (e);
			this.OnItemAdded2(e);
		}
		protected virtual void OnItemAdded2(CFCItemEventArgs e)
		{
			// With no handler registered the field stays null and nothing is invoked.
			if(this._ehItemAdded2 != null)
				this._ehItemAdded2.Invoke(new object[]{this,e});
		}
	}
}
