using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// An ordered list of chart items with an owner (element, page or implementation object).
	/// The list sets the <see cref="ICFCItem.OwningList"/> of the items it holds and raises
	/// <see cref="ItemAdded"/> and <see cref="ItemRemoved"/>; the implementation object listens to
	/// them to give ids to new items and to keep its look-up table.
	/// </summary>
	[TypeGuid("{6C1D3A0E-5B7F-4E21-9A58-2F0C7D84B913}")]
	[StorageVersion("3.3.0.0")]
	public class CFCItemList : GenericObject2, ICFCItemList
	{
		#region Members

		[DefaultSerialization("Items")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private LList<ICFCItem> _items = new LList<ICFCItem>();

		/// <summary>
		/// Runtime only: the owner sets itself after creating or loading the list.
		/// </summary>
		private object _owner;

		private WeakMulticastDelegate _ehItemAdded = null;

		private WeakMulticastDelegate _ehItemRemoved = null;

		/// <summary>
		/// A shared empty list for elements without inputs or outputs. Nothing may be added to it.
		/// </summary>
		public static readonly CFCItemList Empty = new CFCItemList();

		#endregion

		#region ICFCItemList

		public int Count
		{
			get { return _items.Count; }
		}

		public ICFCItem this[int nIndex]
		{
			get { return _items[nIndex]; }
			set
			{
				// Replacing detaches the old item first, so listeners see a removal and then an addition.
				ICFCItem old = _items[nIndex];
				_items[nIndex] = value;
				Detach(old);
				Attach(value);
			}
		}

		public object Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		public void Add(ICFCItem item)
		{
			_items.Add(item);
			Attach(item);
		}

		public void Insert(int nIndex, ICFCItem item)
		{
			_items.Insert(nIndex, item);
			Attach(item);
		}

		public void RemoveAt(int nIndex)
		{
			ICFCItem item = _items[nIndex];
			_items.RemoveAt(nIndex);
			Detach(item);
		}

		public void Remove(ICFCItem item)
		{
			int nIndex = IndexOf(item);
			if (nIndex >= 0)
				RemoveAt(nIndex);
		}

		public void Remove(long nId)
		{
			int nIndex = IndexOf(nId);
			if (nIndex >= 0)
				RemoveAt(nIndex);
		}

		/// <summary>
		/// The index of the item, found by <see cref="AbstractCFCItem.Equals"/> (same id), or -1.
		/// </summary>
		public int IndexOf(ICFCItem item)
		{
			return _items.IndexOf(item);
		}

		public int IndexOf(long nId)
		{
			for (int i = 0; i < _items.Count; i++)
			{
				if (_items[i].Id == nId)
					return i;
			}
			return -1;
		}

		public void Clear()
		{
			ICFCItem[] items = _items.ToArray();
			_items.Clear();
			foreach (ICFCItem item in items)
				Detach(item);
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		/// <summary>
		/// A list with deep copies of the items (same ids), without owner and without listeners.
		/// </summary>
		public override object Clone()
		{
			CFCItemList list = (CFCItemList)base.Clone();
			foreach (ICFCItem item in list._items)
				item.OwningList = list;
			return list;
		}

		public event CFCItemEventHandler ItemAdded
		{
			add
			{
				_ehItemAdded = WeakMulticastDelegate.CombineUnique(_ehItemAdded, value);
			}
			remove
			{
				_ehItemAdded = WeakMulticastDelegate.Remove(_ehItemAdded, value);
			}
		}

		public event CFCItemEventHandler ItemRemoved
		{
			add
			{
				_ehItemRemoved = WeakMulticastDelegate.CombineUnique(_ehItemRemoved, value);
			}
			remove
			{
				_ehItemRemoved = WeakMulticastDelegate.Remove(_ehItemRemoved, value);
			}
		}

		#endregion

		#region Events

		protected virtual void OnItemAdded(CFCItemEventArgs e)
		{
			if (_ehItemAdded != null)
				_ehItemAdded.Invoke(new object[] { this, e });
		}

		private void OnItemRemoved(CFCItemEventArgs e)
		{
			if (_ehItemRemoved != null)
				_ehItemRemoved.Invoke(new object[] { this, e });
		}

		#endregion

		#region Privates

		private void Attach(ICFCItem item)
		{
			item.OwningList = this;
			OnItemAdded(new CFCItemEventArgs(item));
		}

		private void Detach(ICFCItem item)
		{
			if (item.OwningList == this)
				item.OwningList = null;
			OnItemRemoved(new CFCItemEventArgs(item));
		}

		#endregion
	}
}
