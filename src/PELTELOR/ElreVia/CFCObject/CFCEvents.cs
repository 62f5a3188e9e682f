using System;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Handles the addition or removal of an item in an item list.
	/// </summary>
	public delegate void CFCItemEventHandler(object sender, CFCItemEventArgs e);

	/// <summary>
	/// Handles the change of a property of an item.
	/// </summary>
	public delegate void CFCItemChangedEventHandler(object sender, CFCItemChangedEventArgs e);

	/// <summary>
	/// Event data naming the item that was added or removed.
	/// </summary>
	public class CFCItemEventArgs : EventArgs
	{
		public CFCItemEventArgs(ICFCItem item)
		{
			Item = item;
		}

		/// <summary>
		/// The item concerned.
		/// </summary>
		public ICFCItem Item { get; }
	}

	/// <summary>
	/// Event data naming the item, the property that changed and its old and new value.
	/// </summary>
	public class CFCItemChangedEventArgs : CFCItemEventArgs
	{
		public CFCItemChangedEventArgs(ICFCItem item, string stPropertyName, object oldValue, object newValue)
			: base(item)
		{
			PropertyName = stPropertyName;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public string PropertyName { get; }

		public object OldValue { get; }

		public object NewValue { get; }
	}

	/// <summary>
	/// Event data of CFCDiff.ShadowItemCreated: the clone made of an item and the side it belongs to.
	/// </summary>
	public class ShadowItemEventArgs : EventArgs
	{
		public ShadowItemEventArgs(ICFCItem item, bool bLeft)
		{
			Item = item;
			Left = bLeft;
		}

		public ICFCItem Item { get; }

		public bool Left { get; }
	}
}
