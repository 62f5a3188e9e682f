using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuid("{5D2108DE-8159-414C-9CEE-57ADF458D15B}")]
	class CFCRemoveActionService
	{
		/// <summary>
		/// Records where a removed item lives so the list can be found again after the model
		/// changes: only the owner's id and the getter of the list property are kept, never the
		/// list instance itself.
		/// </summary>
		private sealed class OwningListDescriptor
		{
			private long _ownerItemId;
			private MethodInfo _getListMethod;
			
			public OwningListDescriptor(ICFCItem ownerItem, string stListPropertyName)
			{
				if (ownerItem == null)
					throw new ArgumentNullException("ownerItem");
				if (stListPropertyName == null)
					throw new ArgumentNullException("stListPropertyName");

				// An owner id of -1 is reserved for the top-level Items list, so real item ids
				// must be non-negative for this test to work.
				_ownerItemId = ownerItem.Id;
				_getListMethod = ownerItem.GetType().GetProperty(stListPropertyName).GetGetMethod();
			}

			public OwningListDescriptor(ICFCImplementationObject ownerImplObj)
			{
				_ownerItemId = -1;
				_getListMethod = typeof(ICFCImplementationObject).GetProperty("Items").GetGetMethod();
			}

			public ICFCItemList GetOwningList(ICFCImplementationObject implObj)
			{
				if (_ownerItemId < 0)
				{
					// A negative owner id means the list is the Items of the implementation object
					// itself.
					return (ICFCItemList)_getListMethod.Invoke(implObj, null);
				}
				else
				{
					// The owner is looked up again by id in the implementation object given at
					// call time.
					ICFCItem owner = implObj.Find(_ownerItemId);
					Debug.Assert(owner != null);
					return (ICFCItemList)_getListMethod.Invoke(owner, null);
				}
			}
		}

		private ICFCItem[] _items;
		private OwningListDescriptor[] _owningListDescriptors;
		private int[] _indices;
		private bool _bKeepConnectionPathsInTable;

		public void Initialize (ICFCImplementationObject implObj, long[] itemIds, bool bAutoRemoveConnectedItems, bool bKeepConnectionPathsInTable)
		{
			//  Create a dictionary containing descriptions of the items that are to be removed.
			LDictionary<long, OwningListDescriptor> itemDesc = new LDictionary<long, OwningListDescriptor>();
			// These count pins already queued for removal per element, so that each minimum pin
			// count check sees the pins of that element that will really remain.
			LDictionary<long, int> inputsToBeRemoved = new LDictionary<long, int>();
			LDictionary<long, int> outputsToBeRemoved = new LDictionary<long, int>();
			_bKeepConnectionPathsInTable = bKeepConnectionPathsInTable;

			//  First pass:
			//  collect elements, connections and pages, but not pins
			foreach (long nId in itemIds)
			{
				ICFCItem item = implObj.Find(nId);
				Debug.Assert(item != null);

				//  if this item is a connection, just add this connection to the dictionary
				if (item is ICFCConnection)
				{
					itemDesc[item.Id] = new OwningListDescriptor(implObj);
				}

				//  if the item is an element, remove this item and all connections
				//  connected to any of its pins
				else if (item is ICFCElement)
				{
					itemDesc[item.Id] = new OwningListDescriptor(implObj);

					if (bAutoRemoveConnectedItems)
					{
						IList<ICFCConnection> associatedConnections = Common.GetAssociatedConnections(implObj, (ICFCElement)item);
						foreach (ICFCConnection connection in associatedConnections)
							itemDesc[connection.Id] = new OwningListDescriptor(implObj);
					}
				}

				//  if the item is a page, remove this page and all elements and connections belonging to that page
				else if (item is ICFCPage)
				{
					itemDesc[item.Id] = new OwningListDescriptor(implObj);

					//  if AutoRemoveConectedItems is true, remove also all elements and connections belonging to that page
					if (bAutoRemoveConnectedItems)
					{
						foreach (ICFCItem listItem in implObj.Items)
						{
							if (listItem is ICFCElement2 && ((ICFCElement2)listItem).OwningPageId == item.Id)
							{
								itemDesc[listItem.Id] = new OwningListDescriptor(implObj);

								IList<ICFCConnection> associatedConnections = Common.GetAssociatedConnections(implObj, (ICFCElement)listItem);
								foreach (ICFCConnection connection in associatedConnections)
									itemDesc[connection.Id] = new OwningListDescriptor(implObj);
							}
						}
					}
				}
			}

			//  Second pass:
			//  now collect pins only
			foreach (long id in itemIds)
			{
				ICFCItem item = implObj.Find(id);
				Debug.Assert(item != null);

				//  if the item is a pin, remove its connections or, if it is not connected,
				//  the pin itself together with its text
				if (item is ICFCPin
					&& bAutoRemoveConnectedItems)
				{
					ICFCPin pin = (ICFCPin)item;
					ICFCItemList siblingList = pin.OwningList;
					ICFCElement siblingOwner = siblingList.Owner as ICFCElement;
					Debug.Assert (siblingOwner != null);

					//  Is the owning element also going to be removed? Then we're lucky,
					//  and let the owner take care of us.
					if (itemDesc.ContainsKey(siblingOwner.Id))
						continue;

					//  is the pin connected?
					IList<ICFCConnection> associatedConnections = Common.GetAssociatedConnections(implObj, pin);
					Debug.Assert(associatedConnections != null);

					int nNumConnections = associatedConnections.Count;

					if (nNumConnections > 0)
					{
						foreach (ICFCConnection connection in associatedConnections)
						{
							itemDesc[connection.Id] = new OwningListDescriptor(implObj);
						}
					}

						//  if the pin is not connected, try whether we can delete it
					else
					{
						PinDirection direction = pin.Direction;
						if (direction == PinDirection.In
						    || direction == PinDirection.VariableOutput)
						{
							// Example: with 3 inputs, a minimum of 2 and one of them already queued,
							// 3 - 1 - 1 = 1 is below 2, so the pin stays.
							inputsToBeRemoved.TryGetValue(siblingOwner.Id, out int nInputsQueued);
							if (siblingOwner.Inputs.Count - nInputsQueued - 1 < siblingOwner.MinInputPinCount)
								continue;

							int nIndex = siblingOwner.Inputs.IndexOf(pin);
							itemDesc[pin.Id] = new OwningListDescriptor(siblingOwner, "Inputs");
							// Texts holds the input labels first and the output labels after them,
							// so an input's text has the same index as the input.
							itemDesc[siblingOwner.Texts[nIndex].Id] = new OwningListDescriptor(siblingOwner, "Texts");
							inputsToBeRemoved[siblingOwner.Id] = nInputsQueued + 1;
						}
						else if (direction == PinDirection.Out)
						{
							outputsToBeRemoved.TryGetValue(siblingOwner.Id, out int nOutputsQueued);
							if (siblingOwner.Outputs.Count - nOutputsQueued - 1 < siblingOwner.MinOutputPinCount)
								continue;

							int nIndex = siblingOwner.Outputs.IndexOf(pin);

							itemDesc[pin.Id] = new OwningListDescriptor(siblingOwner, "Outputs");
							// Output texts come after all input texts; output 1 of an element with
							// 2 inputs uses Texts[3]. The index uses the input count before any
							// input is removed.
							itemDesc[
								siblingOwner.Texts[siblingOwner.Inputs.Count + nIndex].Id
							] = new OwningListDescriptor(siblingOwner, "Texts");
							outputsToBeRemoved[siblingOwner.Id] = nOutputsQueued + 1;
						}
					}
				}
			}

			//  Save the items and owning lists for later redo operations
			_items = new ICFCItem[itemDesc.Count];
			_owningListDescriptors = new OwningListDescriptor[itemDesc.Count];
			_indices = new int[itemDesc.Count];

			// The order of removal follows the dictionary's enumeration order. Undo walks the same
			// arrays backwards, so every stored index is valid again when its item is reinserted.
			int nItemCounter = 0;
			foreach (var item in itemDesc)
			{
				_items[nItemCounter] = implObj.Find(item.Key);
				_owningListDescriptors[nItemCounter] = item.Value;
				nItemCounter++;
			}
		}

		public object Redo (ICFCImplementationObject implementationObject)
		{
			Debug.Assert(implementationObject != null);
			Debug.Assert(_items != null);
			Debug.Assert(_owningListDescriptors != null);
			Debug.Assert(_indices != null);
			Debug.Assert(_items.Length == _owningListDescriptors.Length);
			Debug.Assert(_items.Length == _indices.Length);

			for (int nItemCounter = 0; nItemCounter < _items.Length; nItemCounter++)
			{
				// The routing paths have to be updated while the items are still in the model,
				// because later lookups go through pins and owners that removal detaches.
				if (!_bKeepConnectionPathsInTable)
				{
					if (_items[nItemCounter] is ICFCConnection)
					{
						ICFCConnection connection = _items[nItemCounter] as ICFCConnection;
						if (connection != null && implementationObject is ICFCRoutingImplementationObject)
							ServiceUtils.RemoveConnectionOutOfRoutingTable(((ICFCRoutingImplementationObject)implementationObject).RoutingPaths, connection, true);
					}
					else if (_items[nItemCounter] is ICFCPin && implementationObject is ICFCRoutingImplementationObject)
					{
						ICFCPin pin = _items[nItemCounter] as ICFCPin;
						// Removing a pin changes the positions of its element's pins, so all
						// routed paths of that element are dropped, not only the paths of this
						// pin.
						ICFCElement element = pin.OwningList.Owner as ICFCElement;
						if (element != null )
							ServiceUtils.RemoveAllAssociatedConnectionsOutOfRoutingTable(implementationObject as ICFCRoutingImplementationObject, element);
					}
				}
				ICFCItemList owningList = _owningListDescriptors[nItemCounter].GetOwningList(implementationObject);
				Debug.Assert(owningList != null);
				
				// The index is read at removal time rather than in Initialize, since earlier
				// removals in this loop move later items in the list.
				_indices[nItemCounter] = owningList.IndexOf(_items[nItemCounter]);
				Debug.Assert(_indices[nItemCounter] >= 0);

				owningList.RemoveAt(_indices[nItemCounter]);
			}

			// Returns the ids of every item removed, including connections and texts added
			// automatically.
			return (from p in _items select p.Id).ToArray();
		}

		public object Undo (ICFCImplementationObject implementationObject)
		{
			Debug.Assert(implementationObject != null);
			Debug.Assert(_items != null);
			Debug.Assert(_owningListDescriptors != null);
			Debug.Assert(_indices != null);
			Debug.Assert(_items.Length == _owningListDescriptors.Length);
			Debug.Assert(_items.Length == _indices.Length);


			long[] itemIds = new long[_items.Length];

			// Reverse order restores each list to the state it had when the matching index was
			// recorded.
			for (int nItemCounter = _items.Length - 1; nItemCounter >= 0; --nItemCounter)
			{
				itemIds[nItemCounter] = _items[nItemCounter].Id;
				
				// A clone is inserted so that the stored prototype stays untouched for the next
				// Redo.
				ICFCItem item = ServiceUtils.CreateCloneOfPrototypeItem<ICFCItem>(_items[nItemCounter], implementationObject, false);
				_owningListDescriptors[nItemCounter].GetOwningList(implementationObject).Insert(_indices[nItemCounter], item);
			}

			return itemIds;
		}
	}
}
