/*
 * Walks the item tree of a CFC implementation and lets subclasses act on each node. The base
 * visitor calls a DoAction hook for a node first and then sends the visitor to that node's child
 * lists. Each child calls Accept(this) and so comes back into the matching Visit overload.
 * Concrete visitors number elements by execution order, collect declaration and implementation
 * code as strings or structured statements, wire item events on or off, and register or remove
 * item ids. Each visitor builds its result in its own fields in visit order, so the order of the
 * item lists decides the order of the output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.LanguageModelUtilities;


namespace PELTELOR.ElreVia.CFCObject
{
    /// <summary>
    /// Every Visit overload rejects null with ArgumentNullException and runs DoAction before
    /// visiting children, which gives pre-order. Only the implementation object also has a
    /// post-order hook.
    /// </summary>
    abstract class AbstractCFCItemVisitor : ICFCItemVisitor2
    {
        #region ICFCItemVisitor Members

        public void Visit(ICFCImplementationObject impl)
        {
            if (null == impl)
            {
                throw new ArgumentNullException("impl");
            }
            // Order matters: DoAction for the implementation object runs before any item, and
            // DoActionFinal runs after the whole tree has been visited.
            DoAction(impl);
            AcceptChildren(impl.Items);
            DoActionFinal(impl);
        }

        /// <summary>
        /// Children are visited in a fixed order: inputs, outputs, texts, parameters, nested items,
        /// then prepared parameters. Visitors that append results rely on this order.
        /// </summary>
        public void Visit(ICFCElement item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }
            DoAction(item);
            AcceptChildren(item.Inputs);
            AcceptChildren(item.Outputs);
            AcceptChildren(item.Texts);
            AcceptChildren(item.Parameters);
            AcceptChildren(item.Items);
            // Prepared parameters exist only on ICFCElement4, so other elements skip this list.
            if(item is ICFCElement4)
            {
                AcceptChildren((item as ICFCElement4).PreparedParameters);
            }
        }

        public void Visit(ICFCText item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }
            DoAction(item);
        }

        public void Visit(ICFCPin item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }
            DoAction(item);
        }

        public void Visit(ICFCConnection item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }
            DoAction(item);
        }

        public void Visit(ICFCParameter item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }
            DoAction(item);
        }

        /// <summary>
        /// A page has no item lists. Its name and description are sent the visitor directly after
        /// the page's own action.
        /// </summary>
        public void Visit(ICFCPage item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }
            DoAction(item);
            item.Name.Accept(this);
            item.Description.Accept(this);
        }

        #endregion

        #region Do*() Methods

        /// <summary>
        /// Each hook is empty by default, so a subclass overrides only the node kinds it cares
        /// about.
        /// </summary>
        virtual protected void DoAction(ICFCImplementationObject item) { /* nothing, just enabling override */ }
        virtual protected void DoAction(ICFCElement item) { /* nothing, just enabling override */ }
        virtual protected void DoAction(ICFCText item) { /* nothing, just enabling override */ }
        virtual protected void DoAction(ICFCPin item) { /* nothing, just enabling override */ }
        virtual protected void DoAction(ICFCConnection item) { /* nothing, just enabling override */ }
        virtual protected void DoAction(ICFCParameter item) { /* nothing, just enabling override */ }
        virtual protected void DoAction(ICFCPage item) { /* nothing, just enabling override */ }

        /// <summary>
        /// Post-order hook, called once after all items of the implementation object.
        /// </summary>
        virtual protected void DoActionFinal(ICFCImplementationObject item) { }

        #endregion

        #region other

        /// <summary>
        /// Null lists are skipped. Every entry must be an ICFCItem, or the cast throws
        /// InvalidCastException.
        /// </summary>
        void AcceptChildren(ICFCItemList list)
        {
            if (null != list)
            {
                foreach (object child in list)
                {
                    ((ICFCItem)child).Accept(this);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Numbers elements in visit order, starting at 0. For example, with elements A (has execution
    /// order), B (ICFCItem4 without one) and C (has execution order), the table gets A=0 and C=1,
    /// and B gets no entry.
    /// </summary>
    class FillExecutionOrderTableVisitor : AbstractCFCItemVisitor
    {
        #region fields ---------------------------------------------------------------------

        /// <summary>
        /// Starts at 0 and grows only when an entry is written, so the numbers have no gaps.
        /// </summary>
        int _nCurrentOrder;
        /// <summary>
        /// The initializer is replaced in the constructor by the caller's table, which is filled in
        /// place.
        /// </summary>
        LDictionary<long,int> _table = new LDictionary<long,int>();

        #endregion fields ---------------------------------------------------------------------

        #region ctor -----------------------------------------------------------------

        internal FillExecutionOrderTableVisitor(LDictionary<long, int> table)
        {
            if(null == table){
                throw new ArgumentNullException("table");
            }
            _table = table;
        }

        #endregion

        #region AbstractCFCItemVisitor

        /// <summary>
        /// An ICFCItem4 counts only when HasExecutionOrder is true. Any other element counts when
        /// it has non-null Statements. A repeated id overwrites the earlier number.
        /// </summary>
        protected override void DoAction(ICFCElement item)
        {
            if(item is ICFCItem4)
            {
                if(((ICFCItem4)item).HasExecutionOrder)
                {
                    _table[item.Id] = _nCurrentOrder++;
                }
            }
            else if(item.Statements != null)
            {
                _table[item.Id] = _nCurrentOrder++;
            }
        }

        #endregion
    }

    /// <summary>
    /// Collects declaration strings of elements in visit order. Across the whole walk, at most one
    /// parameter-initialization declaration is added.
    /// </summary>
    class CollectDeclarationSnippetsVisitor : AbstractCFCItemVisitor
    {
        #region fields ---------------------------------------------------------------------

        /// <summary>
        /// Set by the first element that supplies a non-empty parameter-initialization declaration.
        /// Declarations from later elements are then ignored.
        /// </summary>
        bool _bParameterInitializationMethodDeclared;

        #endregion fields ---------------------------------------------------------------------

        #region ctor -----------------------------------------------------------------

        public CollectDeclarationSnippetsVisitor()
        {
        }

        #endregion ctor -----------------------------------------------------------------

        #region props -----------------------------------------------------------------

        internal IEnumerable<string> Result
        {
            get { return _result; }
        }

        #endregion props -----------------------------------------------------------------

        #region AbstractCFCItemVisitor

        /// <summary>
        /// For one element, its own declarations come before its parameter-initialization
        /// declaration.
        /// </summary>
        protected override void DoAction(ICFCElement item)
        {
            string declaration = item.Declarations;
            if(declaration != null)
            {
                _result.Add(declaration);
            }
            if(item is ICFCItem6)
            {
                string paraInitDecl = (item as ICFCItem6).ParameterInitializationDeclaration;
                if(!string.IsNullOrEmpty(paraInitDecl) && !_bParameterInitializationMethodDeclared)
                {
                    _result.Add(paraInitDecl);
                    _bParameterInitializationMethodDeclared = true;
                }
            }
        }

        #endregion

        #region fields ---------------------------------------------------------------------

        List<string> _result = new List<string>();

        #endregion fields ---------------------------------------------------------------------
    }

    class CollectImplementationSnippetsVisitor : AbstractCFCItemVisitor
    {
        #region ctor -----------------------------------------------------------------

        public CollectImplementationSnippetsVisitor()
        {
        }

        #endregion ctor -----------------------------------------------------------------

        #region props -----------------------------------------------------------------

        internal IEnumerable<string> Result
        {
            get { return _result; }
        }

        #endregion props -----------------------------------------------------------------

        #region AbstractCFCItemVisitor

        protected override void DoAction(ICFCElement item)
        {
            string pragmaStatements = item is ICFCItem2 ? ((ICFCItem2)item).PragmaStatements : null;
            if(pragmaStatements != null)
            {
                _result.Add(pragmaStatements);
            }
            string statements = item.Statements;
            if(statements != null)
            {
                _result.Add(statements);
            }
        }

        #endregion

        #region fields ---------------------------------------------------------------------

        List<string> _result = new List<string>();

        #endregion fields ---------------------------------------------------------------------
    }

    /// <summary>
    /// Builds one sequence statement from all element declarations. Elements that can provide a
    /// structured model build their own statements. Other elements have their declaration text
    /// parsed as an interface snippet.
    /// </summary>
    class CollectStructuredDeclarationSnippetsVisitor : AbstractCFCItemVisitor
    {
        #region fields ---------------------------------------------------------------------

        ISequenceStatement _result;
        ICFCLanguageModelBuilder _builder;
        LList<string> _instancesWithParameters = new LList<String>();
        bool _bParameterInitializationMethodDeclared;

        #endregion fields ---------------------------------------------------------------------

        #region ctor -----------------------------------------------------------------

        /// <summary>
        /// The caller's builder is wrapped for CFC use, and the root sequence is created from the
        /// caller's builder with a null argument.
        /// </summary>
        internal CollectStructuredDeclarationSnippetsVisitor(ILanguageModelBuilder5 builder)
        {
            if (null == builder)
            {
                throw new ArgumentNullException("builder");
            }
            _builder = new CFCLanguageModelBuilder(builder);
            _result = builder.CreateSequenceStatement(null);
        }

        #endregion

        #region AbstractCFCItemVisitor

        protected override void DoAction(ICFCElement item)
        {
            IStatement statement;
            ISequenceStatement methodDecl = null;
            if (item is ICanProvideStructuredLanguageModel)
            {
                // CurrentItem is set only while the element builds its own statements and is reset
                // to null afterwards, so later parses do not see a stale element.
                _builder.CurrentItem = item;
                statement = ((ICanProvideStructuredLanguageModel)item).GetDeclarations(_builder);
                // A parameter-initialization method is built only when all of these hold: the
                // element uses parameter initialization, it and the builder support the newer
                // interfaces, and no such method was added yet.
                if (item is ICFCElement4
                    && (item as ICFCElement4).UsesParameterInitialization
                    && item is ICanProvideStructuredLanguageModel2
                    && _builder is ICFCLanguageModelBuilder4
                    && !_bParameterInitializationMethodDeclared)
                {
                    methodDecl = ((ICanProvideStructuredLanguageModel2)item).GetStructuredParameterInitializationDeclaration(_builder as ICFCLanguageModelBuilder4);
                }
                _builder.CurrentItem = null;
            }
            else
            {
                string declaration = item.Declarations;
                statement = null != declaration ? _builder.ParseInterfaceSnippet(declaration) : null;
            }
            if (null != statement)
            {
                _result.AddStatement(statement);
            }
            if (null != methodDecl)
            {
                _result.AddStatement(methodDecl);
                // The flag is set only after a method was actually added, so an element that
                // returns null does not stop a later one from adding it.
                _bParameterInitializationMethodDeclared = true;
            }
        }

        #endregion

        #region props -----------------------------------------------------------------

        internal ISequenceStatement Result
        {
            get { return _result; }
        }

        #endregion props -----------------------------------------------------------------
    }

    class CollectStructuredImplementationSnippetsVisitor : AbstractCFCItemVisitor
    {
        #region fields ---------------------------------------------------------------------

        ISequenceStatement _result;
        ICFCLanguageModelBuilder _builder;

        #endregion fields ---------------------------------------------------------------------

        #region ctor -----------------------------------------------------------------

        internal CollectStructuredImplementationSnippetsVisitor(ILanguageModelBuilder5 builder)
        {
            if (null == builder)
            {
                throw new ArgumentNullException("builder");
            }
            _builder = new CFCLanguageModelBuilder(builder);
            _result = builder.CreateSequenceStatement(null);
        }

        #endregion

        #region methods //////////////////////////////////////////////////////////////

        /// <summary>
        /// The as-cast yields null when the wrapped builder does not implement
        /// ICFCLanguageModelBuilder7.
        /// </summary>
        internal ICFCLanguageModelBuilder7 Builder
        {
            get { return _builder as ICFCLanguageModelBuilder7; }
        }

        #endregion methods //////////////////////////////////////////////////////////////


        #region AbstractCFCItemVisitor

        protected override void DoAction(ICFCElement item)
        {
            IStatement pragmaStatements, statements;
            if (item is ICanProvideStructuredLanguageModel)
            {
                _builder.CurrentItem = item;
                pragmaStatements = ((ICanProvideStructuredLanguageModel)item).GetPragmaStatements(_builder);
                statements = ((ICanProvideStructuredLanguageModel)item).GetStatements(_builder);
                _builder.CurrentItem = null;
            }
            else
            {
                string pragmaSnippet = item is ICFCItem2 ? ((ICFCItem2)item).PragmaStatements : null;
                string snippet = item.Statements;
                pragmaStatements = null != pragmaSnippet ? _builder.ParseSTSnippet(pragmaSnippet) : null;
                statements = null != snippet ? _builder.ParseSTSnippet(snippet) : null;
            }
            if (null != pragmaStatements)
            {
                _result.AddStatement(pragmaStatements);
            }
            if (null != statements)
            {
                _result.AddStatement(statements);
            }
        }

        #endregion

        #region props -----------------------------------------------------------------

        internal ISequenceStatement Result
        {
            get { return _result; }
        }

        #endregion props -----------------------------------------------------------------
    }

    /// <summary>
    /// Subscribes the given handlers to every visited item and list when attach is true, and
    /// unsubscribes them when it is false. Detaching undoes attaching only when the same delegate
    /// instances are passed.
    /// </summary>
    class AttachDetachEventsVisitor : AbstractCFCItemVisitor
    {
        #region fields ---------------------------------------------------------------------

        CFCItemChangedEventHandler _changed;
        CFCItemEventHandler _added;
        CFCItemEventHandler _removed;
        bool _attach;

        #endregion fields ---------------------------------------------------------------------

        #region ctor -----------------------------------------------------------------

        internal AttachDetachEventsVisitor(CFCItemChangedEventHandler changed, CFCItemEventHandler added, CFCItemEventHandler removed, bool attach)
        {
            if(null == changed)
            {
                throw new ArgumentNullException("changed");
            }
            if(null == added)
            {
                throw new ArgumentNullException("added");
            }
            if(null == removed)
            {
                throw new ArgumentNullException("removed");
            }
            _changed = changed;
            _added = added;
            _removed = removed;
            _attach = attach;
        }

        #endregion ctor -----------------------------------------------------------------

        #region AbstractCFCItemVisitor

        /// <summary>
        /// The implementation object gets no ItemChanged handler, only add and remove handlers on
        /// its item list.
        /// </summary>
        protected override void DoAction(ICFCImplementationObject item) 
        {
            ListWork(item.Items);
        }
        /// <summary>
        /// Wires the element itself and these five lists. Prepared parameters are still visited as
        /// items and get ItemChanged, but their list gets no add or remove handlers.
        /// </summary>
        protected override void DoAction(ICFCElement item) 
        {
            ItemWork(item);
            ListWork(item.Inputs);
            ListWork(item.Outputs);
            ListWork(item.Texts);
            ListWork(item.Parameters);
            ListWork(item.Items);
        }
        protected override void DoAction(ICFCText item) 
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCPin item) 
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCConnection item) 
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCParameter item) 
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCPage item) 
        {
            // Name and description are reached through the base visit of the page.
            ItemWork(item);
        }

        #endregion

        #region privates //////////////////////////////////////////////////////////////

        /// <summary>
        /// C# events accept duplicates, so attaching twice makes the handler fire twice, and one
        /// detach removes only one subscription.
        /// </summary>
        void ItemWork(ICFCItem item)
        {
            if(_attach)
            {
                item.ItemChanged += _changed;   
            }
            else
            {
                item.ItemChanged -= _changed;
            }
        }

        /// <summary>
        /// A null list is skipped for both attach and detach.
        /// </summary>
        void ListWork(ICFCItemList list)
        {
            if(null == list)
            {
                return;
            }
            if(_attach)
            {
                list.ItemAdded += _added;
                list.ItemRemoved += _removed;
            }
            else
            {
                list.ItemAdded -= _added;
                list.ItemRemoved -= _removed;
            }
        }
        #endregion privates //////////////////////////////////////////////////////////////
    }

    /// <summary>
    /// With add true, registers every visited item except the implementation object in the id map,
    /// and gives a new id to any item whose id is negative or already taken. With add false, it
    /// removes the items' ids from the map.
    /// </summary>
    class AddRemoveIdsVisitor : AbstractCFCItemVisitor
    {
        #region fields ---------------------------------------------------------------------

        LDictionary<long, ICFCItem> _id2Item;
        IUniqueIdGenerator _idGenerator;
        /// <summary>
        /// Counts down. After a pass, TempId gives the next unused temporary id, so a caller can
        /// carry it into the next visitor.
        /// </summary>
        long _tempId;
        bool _add;

        #endregion fields ---------------------------------------------------------------------

        #region ctor -----------------------------------------------------------------

        internal AddRemoveIdsVisitor(LDictionary<long,ICFCItem> id2Item, IUniqueIdGenerator idGenerator, long tempId, bool add)
        {
            if(null == id2Item)
            {
                throw new ArgumentNullException("id2Item");
            }
            _id2Item = id2Item;
            _idGenerator = idGenerator;
            _tempId = tempId;
            _add = add;
        }

        #endregion ctor -----------------------------------------------------------------

        #region props -----------------------------------------------------------------

        internal long TempId
        {
            get { return _tempId; }
        }

        #endregion props -----------------------------------------------------------------

        #region AbstractCFCItemVisitor

        protected override void DoAction(ICFCConnection item)
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCElement item)
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCParameter item)
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCPin item)
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCText item)
        {
            ItemWork(item);
        }
        protected override void DoAction(ICFCPage item)
        {
            ItemWork(item);
        }
        #endregion

        #region privates //////////////////////////////////////////////////////////////

        void ItemWork(ICFCItem item)
        {
            if(_add)
            {
                // For example, with no generator and a temp id of -1, an item with id 5 that is
                // already in the map becomes -1 and the counter moves to -2. Any negative id is
                // replaced as well, so temporary ids are renewed on every add pass.
                if(item.Id < 0 || _id2Item.ContainsKey(item.Id))
                {
                    if(null == _idGenerator)
                    {
                        item.Id = _tempId--;
                    }
                    else
                    {
                        item.Id = _idGenerator.GetNext(true);
                    }
                }
                // Also overwrites an existing entry for the same id with this item.
                _id2Item[item.Id] = item;
            }
            else
            {
                // Removal uses the item's current id, so ids must not change between the add pass
                // and the remove pass.
                _id2Item.Remove(item.Id);
            }
        }

        #endregion privates //////////////////////////////////////////////////////////////
    }
}
