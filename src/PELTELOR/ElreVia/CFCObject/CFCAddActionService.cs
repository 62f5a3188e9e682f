using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuid("{3B8CE1B6-DA4C-4AD0-8329-5D6F5C72007A}")]
	public class CFCAddActionService
	{
		private ICFCItem _item;
		private int _nIndex;
		private bool _bAlwaysAssignNewIds;

		public void Initialize (ICFCItem item, int nIndex, bool bAlwaysAssignNewIds, bool assignPageId)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			_item = item;
			_nIndex = nIndex;
			_bAlwaysAssignNewIds = bAlwaysAssignNewIds;
		}

		public object Redo (ICFCImplementationObject implObj)
		{
			if (implObj == null)
			{
				throw new ArgumentNullException("Implementation object is null");
			}

			ICFCItem clone = ServiceUtils.CreateCloneOfPrototypeItem<ICFCItem>(_item, implObj, _bAlwaysAssignNewIds);
			// New ids are asked for on the first Redo only. The clone keeps the prototype's ids
			// (CreateCloneOfPrototypeItem takes no new ones), so every Redo gives the same ids and
			// later actions that refer to them still find the item.
			_bAlwaysAssignNewIds = false;
			// A negative index appends the item at the end of Items.
			if (_nIndex < 0)
				implObj.Items.Add(clone);
			else
				implObj.Items.Insert(_nIndex, clone);

			// For a connection the ids of both end pins are returned, not the id of the connection
			// itself.
			if (clone is ICFCConnection)
				return new long[] { ((ICFCConnection)clone).SourcePinId, ((ICFCConnection)clone).DestinationPinId };
			else
				return new long[] { clone.Id };
		}
	}
}
