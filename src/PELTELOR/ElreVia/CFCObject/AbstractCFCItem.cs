using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Base of every chart item: pins, texts, connections, pages, parameters and elements.
	/// Holds the id, the bounds and the list the item lives in, raises <see cref="ItemChanged"/>
	/// and compares by id.
	/// </summary>
	public abstract class AbstractCFCItem : GenericObject2, ICFCItem2, ICFCItem4, ICFCItem5, ICanProvideStructuredLanguageModel, ICFCModification, IInputAssistantClient
	{
		#region Members

		/// <summary>
		/// -1 while the item has no id; the implementation object assigns one when the item is added.
		/// </summary>
		[DefaultSerialization("Id")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Simple)]
		private long _nId = -1;

		[DefaultSerialization("Bounds")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Simple)]
		private Rectangle _bounds;

		/// <summary>
		/// Runtime only: set by the list that holds the item.
		/// </summary>
		private ICFCItemList _owningList;

		private bool _bAccepted;
		private bool _bAdded;
		private bool _bChanged;
		private bool _bDeleted;
		private bool _bDeletedAfter;
		private bool _bDeletedBefore;

		#endregion

		#region ICFCItem

		public long Id
		{
			get { return _nId; }
			set { _nId = value; }
		}

		public ICFCItemList OwningList
		{
			get { return _owningList; }
			set { _owningList = value; }
		}

		public Rectangle Bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}

		/// <summary>
		/// Raised when a property of the item changes.
		/// </summary>
		public event CFCItemChangedEventHandler ItemChanged;

		public abstract void Accept(ICFCItemVisitor visitor);

		#endregion

		#region Owner chain

		/// <summary>
		/// The owner of the list that holds the item: an element, a page or the implementation object.
		/// </summary>
		public object Owner
		{
			get { return _owningList != null ? _owningList.Owner : null; }
		}

		/// <summary>
		/// The implementation object the item belongs to, or <c>null</c> while it is not attached.
		/// </summary>
		public ICFCImplementationObject Object
		{
			get
			{
				object owner = this.Owner;
				while (owner is ICFCItem)
				{
					ICFCItemList list = ((ICFCItem)owner).OwningList;
					owner = list != null ? list.Owner : null;
				}
				return owner as ICFCImplementationObject;
			}
		}

		#endregion

		#region Events

		protected void OnItemChanged(CFCItemChangedEventArgs e)
		{
			CFCItemChangedEventHandler handler = this.ItemChanged;
			if (handler != null)
				handler(this, e);
		}

		#endregion

		#region ILanguageModel

		public abstract string GetContentString(ref short nOffset, ref int nLength, bool bWord);
		public abstract string Declarations { get; }
		public abstract IStatement GetDeclarations(ICFCLanguageModelBuilder builder);
		public abstract string Statements { get; }
		public abstract IStatement GetStatements(ICFCLanguageModelBuilder builder);
		/// <summary>
		/// The statements without error pragmas, for data that must only be computed from error-free code.
		/// </summary>
		public abstract string StatementsNoErrors { get; }
		public abstract string FullStatementsNotImplicit { get; }
		public abstract string PragmaStatements { get; }
		public abstract IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder);
		public abstract bool HasExecutionOrder { get; }
		public abstract string GetExpression(int nIndex);
		public abstract IExpression GetExpression(ICFCLanguageModelBuilder builder, int index);
		public abstract bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index);

		/// <summary>
		/// The position pragma that ties the following ST text to this item, e.g. "{p 12}".
		/// </summary>
		protected string PositionPragma
		{
			get { return "{p " + this.Id.ToString() + "}"; }
		}

		/// <summary>
		/// An error pragma carrying the message, e.g. "{error 'Unknown operator.'}".
		/// </summary>
		protected static string GetErrorPragma(string stMessage)
		{
			return "{error '" + (stMessage ?? string.Empty).Replace("'", "$'") + "'}";
		}

		#endregion

		#region IInputAssistantClient

		public abstract IInputAssistantCategory[] InputAssistantCategories { get; }

		#endregion

		#region ICFCModification

		public bool Accepted
		{
			get { return _bAccepted; }
			set { _bAccepted = value; }
		}

		public bool Added
		{
			get { return _bAdded; }
			set { _bAdded = value; }
		}

		public bool Changed
		{
			get { return _bChanged; }
			set { _bChanged = value; }
		}

		public bool Deleted
		{
			get { return _bDeleted; }
			set { _bDeleted = value; }
		}

		public bool DeletedAfter
		{
			get { return _bDeletedAfter; }
			set { _bDeletedAfter = value; }
		}

		public bool DeletedBefore
		{
			get { return _bDeletedBefore; }
			set { _bDeletedBefore = value; }
		}

		public bool IsModified
		{
			get { return _bAccepted || _bAdded || _bChanged || _bDeleted || _bDeletedAfter || _bDeletedBefore; }
		}

		#endregion

		#region Overridden from Object

		/// <summary>
		/// Items of the same type are equal when they have the same id. Items without an id (-1)
		/// are only equal to themselves.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			AbstractCFCItem item = obj as AbstractCFCItem;
			return item != null && item.GetType() == this.GetType() && this.Id != -1 && item.Id == this.Id;
		}

		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		#endregion
	}
}
