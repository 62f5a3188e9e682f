using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Compilation;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.IOMapping;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Order;

using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuid("{9E94943E-4951-4DA7-A4E2-1F1BB71A6228}")]
	[StorageVersion("3.5.0.0")]
	public class CFCSinkConnectionMark : AbstractCFCElement
	{
		/// <summary>
		/// Owned list holding the single output pin that Output exposes.
		/// </summary>
		ICFCItemList _outputs;
		/// <summary>
		/// Owned list whose slot 0 holds the text naming this mark. Name reads it.
		/// </summary>
		ICFCItemList _texts;

	    [DefaultSerialization("IsRoutedOver2Editors")]
	    [StorageVersion("3.5.16.0")]
	    [DefaultDuplication(DuplicationMethod.Copy)]
	    [StorageDefaultValue(false)]
	    protected bool _bIsRoutedConnection;

	    [DefaultSerialization("ConnectedSourceHostGuid")]
	    [StorageVersion("3.5.16.0")]
	    [DefaultDuplication(DuplicationMethod.Copy)]
	    [StorageIgnorable]
	    protected Guid _gdConnectedSourceHost;

	    [DefaultSerialization("ConnectedSinkHostGuid")]
	    [StorageVersion("3.5.16.0")]
	    [DefaultDuplication(DuplicationMethod.Copy)]
	    [StorageIgnorable]
	    protected Guid _gdConnectedSinkHost;

        /// <summary>
        /// -1 is the value both the constructor and the storage default use when no source
        /// connection mark id is set.
        /// </summary>
        [DefaultSerialization("ConnectedSrcConnMarkId")]
	    [StorageVersion("3.5.16.0")]
	    [DefaultDuplication(DuplicationMethod.Copy)]
	    [StorageDefaultValue((long)-1)]
	    protected long _nConnectedSrcConnMarkId;

		/// <summary>
		/// Name of the global variable read in routed mode. It is empty by default; then the
		/// builder-based GetExpression returns null.
		/// </summary>
		[DefaultSerialization("RoutedConnMarkGlobalVariableName")]
		[StorageVersion("3.5.16.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageDefaultValue("")]
		protected string _stGlobalVarName;

		[DefaultSerialization("RoutedConnMarkGlobalVariableType")]
		[StorageVersion("3.5.16.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageDefaultValue("")]
		protected string _stGlobalVarType;

		#region Construction & destruction

		public CFCSinkConnectionMark()
		{
			// Both lists are created and given their owner before the Output and Text setters run,
			// because those setters write into them.
			_outputs = new CFCItemList();
			_outputs.Owner = this;

			_texts = new CFCItemList();
			_texts.Owner = this;

			Output = new CFCOutputPin();
			Text = new CFCText();

            // These values match the StorageDefaultValue attributes on the fields. The two host
            // GUIDs start as Guid.Empty.
            _bIsRoutedConnection = false;
	        _gdConnectedSourceHost = Guid.Empty;
	        _gdConnectedSinkHost = Guid.Empty;
            _nConnectedSrcConnMarkId = -1;
			_stGlobalVarName = String.Empty;
			_stGlobalVarType = String.Empty;
		}

		#endregion

		#region Equals / GetHashCode

		public override bool Equals(object obj)
		{
            CFCSinkConnectionMark other = obj as CFCSinkConnectionMark;
            if (other == null)
            {
                return false;
            }
            else
            {
                // Both Id and ConnectedSinkHostGuid must match, so two marks with the same Id but
                // different sink hosts compare unequal.
                return other.Id == Id && other.ConnectedSinkHostGuid == this.ConnectedSinkHostGuid;
            }
		}

		public override int GetHashCode()
		{
            // XOR of the same two values Equals compares, so marks that are equal also hash alike.
            return this.Id.GetHashCode() ^ this.ConnectedSinkHostGuid.GetHashCode();
		}

		#endregion

		#region ICFCItem-Implementierung

		/// <summary>
		/// The pin limits fix the shape: no input pins and exactly one output pin.
		/// </summary>
		public override int MinInputPinCount
		{
            get { return 0; }
		}

		public override int MaxInputPinCount
		{
			get { return 0; }
		}

		public override int MinOutputPinCount
		{
            get { return 1; }
		}

		public override int MaxOutputPinCount
		{
            get { return 1; }
		}

		#endregion

		#region ICFCElement-Implementierung

		public override bool HasEnEno
		{
			get { return false; }
		}

		public override bool EnEno
		{
			get { return false; }
			set { }
		}

		public override KindOfCall KindOfCall
		{
			get { return KindOfCall.Neutral; }
			set { }
		}

		public override ICFCItemList Inputs
		{
			// Returns the shared empty list rather than an owned one, matching the zero input
			// pins.
			get { return CFCItemList.Empty; }
		}

		public override ICFCItemList Outputs
		{
			get { return _outputs; }
		}

		public override ICFCItemList Texts
		{
			get { return _texts; } 
		}

		public override ICFCItemList Parameters
		{
			get { return null; }
		}

		public override ICFCItemList Items
		{
			get { return null; }
		}

		#endregion

		#region ICFCExpression-Implementierung

		public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
		{
			return null;
		}

		#endregion

		#region ICFCStatement-Implementierung

		public override string Declarations
		{
			get
			{
				return null;
			}
		}

		public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		public override string Statements
		{
			get
			{
				return null;
			}
		}

		public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		public override string StatementsNoErrors
		{
			get
			{
				return null;
			}
		}

		public override string FullStatementsNotImplicit
		{
			get
			{
				// Delegates to GetExpression(0), giving the mark's single output expression as
				// text, or null wherever that returns null.
				return GetExpression(0);
			}
		}

		public override string PragmaStatements
		{
			get 
			{
			    if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3,5,16,0) && IsRoutedOver2Editors)
			    {
                    // Die Behandlung der Connection-Marks erfolgt nun in der Sprache PROJECT sowie in weiteren Editoren
                    // die das Feature "RouteOver2Editors" unterstützen.
                    return null;
			    }

			    CFCSourceConnectionMark result;
                bool ambiguous;
                GetSourceConnectionMark(out result, out ambiguous);
                if (result == null)
                {
                    string msg = String.Format(Strings.SourceConnectionMarkNotExisting, Name);
                    return String.Format("{0}{1}", PositionPragma, AbstractCFCItem.GetErrorPragma(msg));
                }
                if (ambiguous)
                {
                    string msg = String.Format(Strings.MultipleSourceConnectionMarksExisting, Name);
                    return String.Format("{0}{1}", PositionPragma, AbstractCFCItem.GetErrorPragma(msg));
                }
                return null;
			}
		}

		public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
		{
            if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0) && IsRoutedOver2Editors)
            {
                // Die Behandlung der Connection-Marks erfolgt nun in der Sprache PROJECT sowie in weiteren Editoren
                // die das Feature "RouteOver2Editors" unterstützen.
                return null;
            }

		    CFCSourceConnectionMark result;
            bool ambiguous;
            GetSourceConnectionMark(out result, out ambiguous);
            if (result == null)
                return builder.CreateErrorStatement(Strings.SourceConnectionMarkNotExisting, Name);
            if (ambiguous)
                return builder.CreateErrorStatement(Strings.MultipleSourceConnectionMarksExisting, Name);
            return null;
		}

		public override bool HasExecutionOrder
		{
			get { return false; }
		}

		#endregion

		#region ICFCExpression-Implementierung

		public override string GetExpression(int nIndex)
		{
			// Without an owning implementation object there is nothing to search, so no expression
			// is produced.
			ICFCImplementationObject impl = Object;
			if (impl == null)
				return null;

		    if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0) && IsRoutedOver2Editors)
		    {
                // Die Behandlung der Connection-Marks erfolgt nun in der Sprache PROJECT sowie in weiteren Editoren
                // die das Feature "RouteOver2Editors" unterstützen.
                if (nIndex == 0)
                {
                    if (Output.Negated == true)
                    {
                        return String.Format("NOT({0}{1})", PositionPragma, RoutedConnMarkGlobalVariableName);
                    }
                    else
                    {
                        return String.Format("{0}{1}", PositionPragma, RoutedConnMarkGlobalVariableName);
                    }
                }
                else
                    return null;
		    }
		    else
		    {
                CFCSourceConnectionMark source;
                bool ambiguous;
                GetSourceConnectionMark(out source, out ambiguous);
                // In classic mode the result is the expression of the connection feeding input 0
                // of the one matching source mark. nIndex is not used on this path. An absent or
                // ambiguous source gives null.
                if (source == null || ambiguous)
                    return null;

                ICFCConnection connection = source.GetInputConnection(0);
                if (connection == null)
                    return null;

                return connection.GetExpression(0);
            }
		}
		
		public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
		{
			ICFCImplementationObject impl = Object;
			if (impl == null)
				return null;

		    if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0) && IsRoutedOver2Editors)
		    {
                // Die Behandlung der Connection-Marks erfolgt nun in der Sprache PROJECT sowie in weiteren Editoren
                // die das Feature "RouteOver2Editors" unterstützen.
                if (index == 0 && RoutedConnMarkGlobalVariableName.Length > 0)
                {
                    IExpression expr = builder.CreateExpression(RoutedConnMarkGlobalVariableName);

                    if (Output.Negated == true)
                    {
                        expr = builder.CreateNegatedExpression(expr);
                    }
                    return expr;
                }
                else
                    return null;
            }
		    else
		    {
                CFCSourceConnectionMark source;
                bool ambiguous;
                GetSourceConnectionMark(out source, out ambiguous);
                if (source == null || ambiguous)
                    return null;
                ICFCConnection connection = source.GetInputConnection(0);
                if (connection == null)
                    return null;
                // The builder resolves index 0 of the connection that feeds the source mark.
                return builder.GetExpressionForItem(connection, 0);
            }
		}

		public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
		{
			ICFCImplementationObject impl = Object;
			if (impl == null)
				return false;

		    // Routed reads are never reported as implicit variables. In classic mode the builder
		    // decides for the source mark's input connection.
		    if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0) && IsRoutedOver2Editors)
		    {
                // Die Behandlung der Connection-Marks erfolgt nun in der Sprache PROJECT sowie in weiteren Editoren
                // die das Feature "RouteOver2Editors" unterstützen.
                return false;
            }

		    CFCSourceConnectionMark source;
            bool ambiguous;
            GetSourceConnectionMark(out source, out ambiguous);
            if (source == null || ambiguous)
                return false;
            ICFCConnection connection = source.GetInputConnection(0);
            if (connection == null)
                return false;
            return builder.IsExpressionForItemAnImplicitVariable(connection, 0);
		}

        /// <summary>
        /// Scans the owning implementation object with a collecting visitor for source connection
        /// marks whose name equals this mark's name, ignoring case by ordinal comparison. The first
        /// hit becomes the result; each further hit sets ambiguous and keeps the first. For
        /// example, source marks named "Start" and "START" give the first one visited and ambiguous
        /// true. With no owning object or no hit, result stays null and ambiguous false.
        /// </summary>
        void GetSourceConnectionMark(out CFCSourceConnectionMark result, out bool ambiguous)
        {
            result = null;
            ambiguous = false;
            ICFCImplementationObject impl = Object;
            if (impl == null)
                return;
            CollectItemsVisitor visitor = new CollectItemsVisitor(
                item => item is CFCSourceConnectionMark && String.Equals(((CFCSourceConnectionMark)item).Name, Name, StringComparison.OrdinalIgnoreCase)
                );
            impl.Accept(visitor);
            foreach (CFCSourceConnectionMark s in visitor.Result)
            {
                if (result == null)
                {
                    result = s;
                }
                else
                {
                    ambiguous = true;
                }
            }
        }
		#endregion

		#region InputAssistant-Implementierung

		public override IInputAssistantCategory[] InputAssistantCategories
		{
            get 
            {
                IInputAssistantCategory[] categories = new IInputAssistantCategory[1];

                // Exactly one category is returned. Routed mode offers the variables category so a
                // global variable can be picked; otherwise the connection marks category is
                // offered.
                if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0) && IsRoutedOver2Editors)
                {
                    // Die Behandlung der Connection-Marks erfolgt nun in der Sprache PROJECT sowie in weiteren Editoren
                    // die das Feature "RouteOver2Editors" unterstützen.
			        categories[0] = APEnvironment.CreateVariablesInputAssistantCategory();
                }
                else
                {
                    categories[0] = new ConnectionMarksInputAssistantCategory();
                }
                return categories;
            }
        }

        public override IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
        {
            // The text argument is ignored, so every text of this mark gets the same categories.
            return InputAssistantCategories;
        }

        #endregion

		internal string Name
		{
			get {
			    // Null when no text is set, otherwise the text's content. This is the key matched
			    // against source mark names.
			    if (Text == null)
			        return null;
			    else 
			        return Text.Text;
			}
		}

		[DefaultSerialization("Output")]
		[StorageVersion("3.5.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		ICFCPin Output
		{
			// Slot 0 of the outputs list, cast to a pin. Its Negated flag decides the negation in
			// routed mode.
			get { return (ICFCPin)_outputs[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// A null pin is rejected. The first assignment appends and later ones replace slot
				// 0, so this setter never grows the list past one entry.
				if (_outputs.Count == 0)
					_outputs.Add(value);
				else
					_outputs[0] = value;
			}
		}

		[DefaultSerialization("Text")]
		[StorageVersion("3.5.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		ICFCText Text
		{
			get { return (ICFCText)_texts[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (_texts.Count == 0)
					_texts.Add(value);
				else
					_texts[0] = value;
			}
		}

        public static Guid TypeGuid
        {
            get
            {
                // Reads the GUID from the TypeGuid attribute on this class by reflection, so it
                // equals the value declared above the class.
                object[] attributes = typeof(CFCSinkConnectionMark).GetCustomAttributes(typeof(TypeGuidAttribute), false);
                TypeGuidAttribute attribute = (TypeGuidAttribute)attributes[0];
                return attribute.Guid;
            }
        }

        #region ICFCConnectionMark

        public override bool CanRouteOver2Editors
	    {
	        get
	        {
	            // This kind of mark can take part in routing over two editors. Whether this
	            // instance does is held in IsRoutedOver2Editors.
	            return true;
	        }
	    }

        public override bool IsRoutedOver2Editors
        {
            get
            {
                return _bIsRoutedConnection;
            }
            set
            {
                this._bIsRoutedConnection = value;
            }
        }

        public override Guid ConnectedSourceHostGuid
        {
            get
            {
                return _gdConnectedSourceHost;
            }
            set
            {
                this._gdConnectedSourceHost = value;
            }
        }

        public override long ConnectedSrcConnMarkId
        {
            get
            {
                return _nConnectedSrcConnMarkId;
            }
            set
            {
                _nConnectedSrcConnMarkId = value;
            }
        }

        // zum Sink(SourceConnectionMark) passendes Pouobjekt
        public override Guid ConnectedSinkHostGuid
        {
            get
            {
                return _gdConnectedSinkHost;
            }
            set
            {
                this._gdConnectedSinkHost = value;
            }
        }

        // Routedglobalvariablename
        public override string RoutedConnMarkGlobalVariableName
        {
            get
            {
                return _stGlobalVarName;
            }
            set
            {
                _stGlobalVarName = value;
            }
        }

        public override string RoutedConnMarkGlobalVariableType
        {
            get
            {
                return _stGlobalVarType;
            }
            set
            {
                _stGlobalVarType = value;
            }
        }

        #endregion
    }
}
