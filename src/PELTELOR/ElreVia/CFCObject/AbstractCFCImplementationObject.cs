using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Base of the free-form and the page-oriented implementation object. It holds the items and
	/// keeps a table of the ids of the whole tree for Find: an item added to any list of the tree
	/// gets an id from the owner object's generator, or a negative temporary one while there is no
	/// owner. The table follows the lists through their events.
	/// </summary>
	public abstract class AbstractCFCImplementationObject : GenericObject2, ICFCRoutingImplementationObject, ICFCOrderedImplementationObject, IRefactorableObject, ILanguageModelContributor
	{
		#region Members

		private ICFCItemList _items;

		[DefaultSerialization("RoutingPaths")]
		[StorageVersion("3.5.3.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private CFCRoutingPathTable _routingPaths = new CFCRoutingPathTable();

		[DefaultSerialization("EditorConfiguration")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private ICFCEditorConfiguration _editorConfiguration;

		/// <summary>
		/// Runtime only: set by the host, not cloned.
		/// </summary>
		private IObject _ownerObject;

		/// <summary>
		/// Every item of the tree by its id.
		/// </summary>
		private LDictionary<long, ICFCItem> _id2Item = new LDictionary<long, ICFCItem>();

		/// <summary>
		/// The next temporary id; -1 stays reserved for "no id".
		/// </summary>
		private long _nTempId = -2;

		/// <summary>
		/// The execution order by element id; null until asked for and after each change.
		/// </summary>
		private LDictionary<long, int> _executionOrder;

		/// <summary>
		/// Runtime only: orders a clone and keeps it; null until OrderByDataFlow is called.
		/// </summary>
		private DataFlowSynchronizer _dataFlowSynchronizer;

		#endregion

		#region Construction

		protected AbstractCFCImplementationObject()
			: base()
		{
			this.TheItems = new CFCItemList();
		}

		#endregion

		#region ICFCImplementationObject Members

		public ICFCItemList Items
		{
			get { return this._items; }
		}

		public IObject OwnerObject
		{
			get { return this._ownerObject; }
			set { this._ownerObject = value; }
		}

		public ICFCItem Find(long nId)
		{
			ICFCItem item;
			return this._id2Item.TryGetValue(nId, out item) ? item : null;
		}

		/// <summary>
		/// Elements are numbered in the order of Items, from 0, as far as they have an execution
		/// order; any other item gives -1.
		/// </summary>
		public int GetExecutionOrder(ICFCItem item)
		{
			if (this._executionOrder == null)
			{
				LDictionary<long, int> table = new LDictionary<long, int>();
				this.Accept(new FillExecutionOrderTableVisitor(table));
				this._executionOrder = table;
			}
			int nOrder;
			return this._executionOrder.TryGetValue(item.Id, out nOrder) ? nOrder : -1;
		}

		public void Accept(ICFCItemVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}

		#endregion

		#region ICFCRoutingImplementationObject Members

		public ICFCConnectionPathTable RoutingPaths
		{
			get { return this._routingPaths; }
		}

		#endregion

		#region ICFCOrderedImplementationObject Members

		public ICFCImplementationObject OrderedImplementationObject
		{
			get { return this._dataFlowSynchronizer != null ? this._dataFlowSynchronizer.OrderedImplementationObject : null; }
		}

		/// <summary>
		/// Orders a clone by data flow and waits for it, because the callers read
		/// OrderedImplementationObject right afterwards; it stays null if the ordering fails. A new
		/// order flags the owner object for a language-model update at the next compile.
		/// </summary>
		public void OrderByDataFlow()
		{
			DataFlowSynchronizer synchronizer = this._dataFlowSynchronizer = new DataFlowSynchronizer();
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				synchronizer.UpdateDataFlow(this, delegate(Task<ICFCImplementationObject> task)
				{
					if (task.Status == TaskStatus.RanToCompletion)
					{
						synchronizer.OrderedImplementationObject = task.Result;
					}
					done.Set();
				});
				done.Wait();
			}
			if (synchronizer.OrderedImplementationObject != null && this.OwnerObject != null && this.OwnerObject.MetaObject != null)
			{
				CFCObjectServices.Singleton.ForceLMUpdateForObject(this.OwnerObject.MetaObject.ProjectHandle, this.OwnerObject.MetaObject.ObjectGuid);
			}
		}

		#endregion

		#region IRefactorableObject Members

		/// <summary>
		/// Runs the visitor of the operation over the chart with the cross references of its items
		/// (by item id) and tells whether the chart changed.
		/// </summary>
		public bool Refactor(object operation, IDictionary<long, ICrossRefCollection> crossReferences)
		{
			AbstractRefactoringVisitor visitor;
			if (operation is IRefactoringRenameOperation)
			{
				visitor = new RefactoringRenameVisitor(crossReferences, this);
			}
			else if (operation is IRefactoringAddVariableOperation)
			{
				visitor = new RefactoringAddVariableVisitor(crossReferences, this);
			}
			else if (operation is IRefactoringRemoveVariableOperation)
			{
				visitor = new RefactoringRemoveVariableVisitor(crossReferences, this);
			}
			else if (operation is IRefactoringReorderVariablesOperation)
			{
				visitor = new RefactoringReorderVariablesVisitor(crossReferences, this);
			}
			else
			{
				return false;
			}
			this.Accept(visitor);
			return visitor.Modified;
		}

		#endregion

		#region ILanguageModelContributor Members

		/// <summary>
		/// Adds the elements' declarations and their statements in execution order (the order of
		/// Items). From 3.5.1.0 on the elements build them with the builder; an older compiler
		/// parses the elements' texts.
		/// </summary>
		public void ContributeToLanguageModel(ILanguageModelBuilder builder, ISequenceStatement declarations, ISequenceStatement statements)
		{
			ILanguageModelBuilder5 builder5 = (ILanguageModelBuilder5)builder;
			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
			{
				CollectStructuredDeclarationSnippetsVisitor declarationVisitor = new CollectStructuredDeclarationSnippetsVisitor(builder5);
				this.Accept(declarationVisitor);
				declarations.AddStatement(declarationVisitor.Result);
				CollectStructuredImplementationSnippetsVisitor implementationVisitor = new CollectStructuredImplementationSnippetsVisitor(builder5);
				this.Accept(implementationVisitor);
				statements.AddStatement(implementationVisitor.Result);
			}
			else
			{
				CollectDeclarationSnippetsVisitor declarationVisitor = new CollectDeclarationSnippetsVisitor();
				this.Accept(declarationVisitor);
				foreach (string stDeclaration in declarationVisitor.Result)
				{
					declarations.AddStatement(builder5.ParseInterfaceSnippet(stDeclaration, true));
				}
				CollectImplementationSnippetsVisitor implementationVisitor = new CollectImplementationSnippetsVisitor();
				this.Accept(implementationVisitor);
				foreach (string stStatement in implementationVisitor.Result)
				{
					statements.AddStatement(builder5.ParseSTSnippet(stStatement, true));
				}
			}
		}

		/// <summary>
		/// The text that names the place of a compiler message in the chart.
		/// </summary>
		public abstract string GetPositionText(long position);

		#endregion

		/// <summary>
		/// The editor settings, created for the implementation type on first use.
		/// </summary>
		public ICFCEditorConfiguration EditorConfiguration
		{
			get
			{
				if (this._editorConfiguration == null)
				{
					this._editorConfiguration = APEnvironment.CreateCFCEditorConfiguration(TypeGuidAttribute.FromObject(this).Guid);
				}
				return this._editorConfiguration;
			}
		}

		/// <summary>
		/// Names the element at a language-model position (id and text offset): the element itself
		/// for a pin, text or parameter of it. Gives an empty text and a null item for an unknown id.
		/// </summary>
		protected string GetPositionTextForItem(long position, out ICFCItem item)
		{
			long nId;
			short nOffset;
			PositionHelper.SplitPosition(position, out nId, out nOffset);
			item = this.Find(nId);
			while (item != null && !(item is ICFCElement) && item.OwningList != null && item.OwningList.Owner is ICFCItem)
			{
				item = (ICFCItem)item.OwningList.Owner;
			}
			if (item == null)
			{
				return string.Empty;
			}
			string stKind = Strings.ElementPosition;
			if (item is CFCInputElement)
			{
				stKind = Strings.InputElement;
			}
			else if (item is CFCSinkConnectionMark || item is CFCSourceConnectionMark)
			{
				stKind = Strings.ConnectionMarkPosition;
			}
			return string.Format("{0} {1}", stKind, item.Id);
		}

		#region Storage

		/// <summary>
		/// Takes a list that has no owner yet (a new, cloned or loaded one) and registers the ids
		/// of its tree as they are.
		/// </summary>
		[DefaultSerialization("Items")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private ICFCItemList TheItems
		{
			get { return this._items; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				if (value.Owner != null)
				{
					throw new ArgumentException("The list is already owned by another object.");
				}
				if (this._items != null)
				{
					this.Accept(this.CreateEventsVisitor(false));
					this._items.Owner = null;
				}
				this._items = value;
				this._items.Owner = this;
				this._id2Item.Clear();
				this._executionOrder = null;
				this.Accept(new RegisterIdsVisitor(this));
				this.Accept(this.CreateEventsVisitor(true));
			}
		}

		#endregion

		#region Event handling

		private AttachDetachEventsVisitor CreateEventsVisitor(bool bAttach)
		{
			return new AttachDetachEventsVisitor(this.OnItemChanged, this.OnItemAdded, this.OnItemRemoved, bAttach);
		}

		private void OnItemAdded(object sender, CFCItemEventArgs e)
		{
			AddRemoveIdsVisitor visitor = new AddRemoveIdsVisitor(this._id2Item,
				this._ownerObject != null ? this._ownerObject.UniqueIdGenerator : null, this._nTempId, true);
			e.Item.Accept(visitor);
			this._nTempId = visitor.TempId;
			e.Item.Accept(this.CreateEventsVisitor(true));
			this._executionOrder = null;
		}

		private void OnItemRemoved(object sender, CFCItemEventArgs e)
		{
			e.Item.Accept(new AddRemoveIdsVisitor(this._id2Item, null, this._nTempId, false));
			e.Item.Accept(this.CreateEventsVisitor(false));
			this._executionOrder = null;
		}

		private void OnItemChanged(object sender, CFCItemChangedEventArgs e)
		{
			this._executionOrder = null;
		}

		/// <summary>
		/// Registers the ids of a tree without changing them; the next temporary id goes below the
		/// lowest one found.
		/// </summary>
		private class RegisterIdsVisitor : AbstractCFCItemVisitor
		{
			private readonly AbstractCFCImplementationObject _impl;

			internal RegisterIdsVisitor(AbstractCFCImplementationObject impl)
			{
				this._impl = impl;
			}

			protected override void DoAction(ICFCElement item) { this.Register(item); }
			protected override void DoAction(ICFCText item) { this.Register(item); }
			protected override void DoAction(ICFCPin item) { this.Register(item); }
			protected override void DoAction(ICFCConnection item) { this.Register(item); }
			protected override void DoAction(ICFCParameter item) { this.Register(item); }
			protected override void DoAction(ICFCPage item) { this.Register(item); }

			private void Register(ICFCItem item)
			{
				this._impl._id2Item[item.Id] = item;
				this._impl._nTempId = Math.Min(this._impl._nTempId, item.Id - 1);
			}
		}

		#endregion
	}
}
