namespace PELTELOR.ElreVia.CFCObject
{
	#region Using Directives

    using System;
    using System.Diagnostics;
    
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.InputAssistant;

	#endregion Using Directives

	/// <summary>
    /// Implementation of a source connection mark. In the graphic language stands in 
    /// contrary to the sink connection mark at the input side.
	/// </summary>
	/// <remarks>
	/// <u> This object is stored in the project archive as follows: </u>
	/// <p> All base properties are archived by the base class <see cref="AbstractCFCElement"/>. </p>
	/// <contentblock>
	/// <table border="1">
	/// <tr>
	///     <td colspan="2"> <b> Object Type </b> </td>
	///     <td colspan="3"> <b> Description </b> </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> CFCSourceConnectionMark </td>
	///     <td colspan="3"> Implementation of a source connection mark </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> <b> Sub-object </b> </td>
	///     <td colspan="2"> <b> Description </b> </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> Input </td>
	///     <td colspan="2"> The ICFCPin interface providing the input of the CFC object </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> Text </td>
	///     <td colspan="2"> The ICFCText interface providing the text of the CFC object </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> <b> Tag </b> </td>
	///     <td> <b> Type </b> </td>
	///     <td> <b> Description </b> </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> IsRoutedOver2Editors </td>
	///     <td> Boolean </td>
    ///     <td> True if this connection mark is part of a routed connection, false otherwise </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> ConnectedSourceHostGuid </td>
	///     <td> Guid </td>
    ///     <td> Guid of the compiler host containing the connected sink element </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> ConnectedSinkHostGuid </td>
	///     <td> Guid </td>
    ///     <td> Guid of the compiler host containing the connected sink element </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> ConnectedSrcConnMarkId </td>
	///     <td> Long </td>
    ///     <td> Id of the corresponding sink connection mark element </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> RoutedConnMarkGlobalVariableName </td>
	///     <td> String </td>
    ///     <td> Name of the variable allowing the routed connection to be broken </td>
	/// </tr>
	/// <tr>
	///     <td colspan="2"> </td>
	///     <td> RoutedConnMarkGlobalVariableType </td>
	///     <td> String </td>
    ///     <td> Type of the variable allowing the routed connection to be broken </td>
	/// </tr>
	/// </table>
	/// </contentblock>
	/// </remarks>
	///
    [ TypeGuid( "{CFA51168-A508-4D4F-A62D-D65BD44A895B}" ) ]
    [ StorageVersion( "3.5.0.0" ) ] // V3.5
    public class CFCSourceConnectionMark : AbstractCFCElement
    {
        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="CFCSourceConnectionMark"/> class.
        /// </summary>
        public CFCSourceConnectionMark ()
        {
            // Both lists need to exist and have their owner set before Input and Text are
            // assigned. Those setters write into slot 0 of these lists.
            _inputs = new CFCItemList ();
            _inputs.Owner = this;
            _texts = new CFCItemList();
            _texts.Owner = this;

            // Each setter adds its item because the list is still empty. This leaves exactly one
            // pin and one text.
            Input = new CFCInputPin();
            Text = new CFCText();

            // These initial values match the storage defaults declared on the fields: false, -1
            // and empty strings.
            _bIsRoutedConnection = false;
            _gdConnectedSourceHost = Guid.Empty;
            _gdConnectedSinkHost = Guid.Empty;
            _nConnectedSrcConnMarkId = -1;
            _stGlobalVarName = string.Empty;
            _stGlobalVarType = string.Empty;
        }
        #endregion Construction / Destruction

        #region Overridden from Object
        /// <summary>
        /// Comparing the id and the ConnectedSourceHost guid of the item instead of the Equals method to sort them correctly in the global compare list.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Two marks are equal only when both Id and ConnectedSourceHostGuid match. The same Id
            // under a different source host counts as a different mark.
            CFCSourceConnectionMark item = obj as CFCSourceConnectionMark;
            if (item == null)
            {
                return false;
            }

            return (item.Id == this.Id
                && item.ConnectedSourceHostGuid == this.ConnectedSourceHostGuid);
        }

        /// <summary>
        /// Returns the hashcode in consideration of the connected host.
        /// </summary>
        public override int GetHashCode()
        {
            // This hashes the same two values that Equals compares, so equal marks get equal
            // hashes. Neither value should change while the mark is a key in a hashed collection.
            return Id.GetHashCode() ^  ConnectedSourceHostGuid.GetHashCode();
        }

        #endregion Overridden from Object
    
        #region Properties
    
        /// <summary>
        /// The minimum number of inputs the element can have.
        /// </summary>
        /// <value>
        /// <list type="bullet">
        /// <item>
        /// <description>For source connection mark: 1</description>
        /// </item>
        /// </list>
        /// </value>
        public override int MinInputPinCount 
        {
            // The bounds here allow exactly one input and no outputs. This matches Input using
            // slot 0 and Outputs returning the shared empty list.
            get 
            { 
                return 1; 
            } 
        }

        /// <summary>
        /// The maximum number of inputs the element can have
        /// </summary>
        /// <value>
        /// <list type="bullet">
        /// <item>
        /// <description>For source connection mark: 1</description>
        /// </item>
        /// </list>
        /// </value>
        public override int MaxInputPinCount 
        {
            get 
            { 
                return 1;
            } 
        }

        /// <summary>
        /// The minimum number of outputs the element can have
        /// </summary>
        /// <value>
        /// <list type="bullet">
        /// <item>
        /// <description>For source connection mark: 0</description>
        /// </item>
        /// </list>
        /// </value>
        public override int MinOutputPinCount 
        {
            get 
            { 
                return 0; 
            } 
        }

        /// <summary>
        /// Gets the maximum number of outputs.
        /// </summary>
        /// <value>
        /// <list type="bullet">
        /// <item>
        /// <description>For source connection mark: 0</description>
        /// </item>
        /// </list>
        /// </value>
        public override int MaxOutputPinCount 
        {
            get 
            { 
                return  0; 
            } 
        }

        /// <summary>
        /// Returns whether the source connection mark has an EN/ENO pin. Returns always false.
        /// </summary>
        public override bool HasEnEno
		{
			get
			{
				return false;
			}
		}

        /// <summary>
        /// Gets or sets whether the source connection mark's output side has EnEno condition with ENO as first output. Always false.
        /// </summary>
        public override bool EnEno
		{
			get
			{
				return false;
			}
			// The assigned value is discarded, so EnEno always reads false.
			set
			{
				//do nothing
			}
		}

        /// <summary>
        /// Gets or sets the KindOfCall of the source connection mark. Always AssignmentKind.
        /// </summary>
        public override KindOfCall KindOfCall
		{
			get
			{
				return KindOfCall.AssignmentKind;
			}
			// The assigned value is discarded, so KindOfCall always reads AssignmentKind.
			set
			{
				//do nothing
			}
		}

        /// <summary>
        /// Returns the list of CFCInputPin interfaces.
        /// </summary>
		public override ICFCItemList Inputs
		{
			get
			{
				return _inputs;
			}
		}
    
        /// <summary>
        /// Returns the list of CFCOutputPin interfaces.
        /// </summary>
		public override ICFCItemList Outputs
		{
			get
			{
				return CFCItemList.Empty;
			}
		}

		/// <summary>
		/// Gets the list of texts of the item.
		/// </summary>
		public override ICFCItemList Texts
		{
			get
			{
				return _texts;
			}
		}
		
        /// <summary>
        /// Gets the ICFCItemList interface providing a list of CFCParameter
        /// </summary>
		public override ICFCItemList Parameters
		{
			get
			{
				// This returns null rather than an empty list, unlike Outputs, so callers need to
				// handle null.
				return null;
			}
		}
    
        /// <summary>
        /// Gets the list of all items contained in this element.
        /// </summary>
		public override ICFCItemList Items
		{
			get
			{
				// Items is null for the same reason as Parameters.
				return null;
			}
		}
    
        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns a string representation of the item.
        /// </summary>
        /// <param name="nOffset">The start position of the contents</param>
        /// <param name="nLength">The (maximum) length of the contents</param>
        /// <param name="bWord">True when a part of a keyword is allowed at the border, false otherwise</param>
        /// <returns>The content string, null if nothing has to be exported</returns>
        /// <remarks>
        /// <u>Remark:</u><br />
        /// nLength has an in and out meaning:<br/>
        /// contentlength in means he user needs x bytes <br/>
        /// contentlength out means byteoverlap in and out emans he user got <br/>
        /// how many additional bytes he needs.
        /// </remarks>
        public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
        {
            return null;
        }

        #endregion

        #region Declarations

        /// <summary>
        /// Gets the declarations if the argument to the connection mark is an implicit variable
        /// </summary>
        public override string Declarations
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the declarations if the argument to the connection mark is an implicit variable.
        /// </summary>
        public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
        {
            return null;
        }

        #endregion Declarations

        #region Statements
        /// <summary>
        /// Gets the statements of the connection mark, if it is routed over 2 editors.
        /// </summary>
        public override string Statements
        {
            get
            {
                if( APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq( 3, 5, 16, 0 ) == true
                    && IsRoutedOver2Editors == true )
                {
                    ICFCConnection conn = GetInputConnection( 0 );
                    string stExpr = ( conn != null ) ? conn.GetExpression( 0 ) : null;
                    // check for struct access on source side of connection
                    ProcessValueAccess structAccess;
                    // If the input resolves to a non-empty structure member with Value access,
                    // that member replaces the whole expression.
                    string stStructAccessInput = Common.GetStructureValueInput( stExpr, Input, out structAccess );
                    
                    if (String.IsNullOrEmpty(stStructAccessInput) == false
                        && structAccess == ProcessValueAccess.Value )
                    {
                        stExpr = stStructAccessInput;
                    }

                    if( stExpr == null )
                    {
                        string warning = String.Format( Strings.ExpressionExpectedAtTheInputOfTheOutput, RoutedConnMarkGlobalVariableName );
                        return PositionPragma + AbstractCFCItem.GetErrorPragma( warning );
                    }

                    //in/out pin of the sink/source connected to the coupling
                    ICFCPin pin = conn.SourcePin;

                    //element of the coupling
                    ICFCElement item = null;
                    if( pin != null && pin.OwningList != null )
                        item = pin.OwningList.Owner as ICFCElement;

                    // check for parent element's EnEno condition
                    string stCond = null;
                    // The connected element's output 0 is used as the condition only when it has
                    // EN/ENO and EnEno is on.
                    if( item != null && item.HasEnEno == true && item.EnEno == true )
                    {
                        // retrieve condition if source pin is not the ENO
                        stCond = item.GetExpression( 0 );
                        // If the source pin is output 0 itself, it is the ENO, so no condition is
                        // applied.
                        if( item.Outputs.IndexOf( pin ) == 0 )
                            stCond = null;
                    }

                    string stCondStat;
                    // Negation wraps the whole expression. For example, input a becomes NOT(a).
                    if( Input.Negated == true )
                        stCondStat = "NOT(" + stExpr + ")";
                    else
                        stCondStat = stExpr;

                    string stStat = null;
                    // Check for defined input value and value access
                    ICFCDefinedInputValuePin inputPin = Input as ICFCDefinedInputValuePin;
                    string stVarOutputName = string.Empty;

                    // With Reference access and a defined input value, the assignment targets a
                    // member of the global variable. For example, gMark with value x gives
                    // gMark.x.
                    if (structAccess == ProcessValueAccess.Reference 
                        && inputPin != null 
                        && inputPin.HasDefinedInputValue)
                    {
                        stVarOutputName = string.Format("{0}.{1}", this.RoutedConnMarkGlobalVariableName, inputPin.DefinedInputValue);
                    }
                    else
                    {
                        stVarOutputName = this.RoutedConnMarkGlobalVariableName;
                    }

                    // Set and Reset become S= and R=. Any other value reaches the default branch,
                    // fails the assertion in debug builds, and then uses :=. Example: gMark S=
                    // NOT(a);
                    switch (Input.SetReset)  
                    {
                        case SetReset.None:
                        default:
                            Debug.Assert(Input.SetReset == SetReset.None);
                            stStat = stVarOutputName
                                + " := " + stCondStat + ";";
                            break;
                        case SetReset.Set:
                            stStat = stVarOutputName
                                + " S= " + stCondStat + ";";
                            break;
                        case SetReset.Reset:
                            stStat = stVarOutputName
                                + " R= " + stCondStat + ";";
                            break;
                    }                    

                    string stStatements;
                    // With an ENO condition c, the result is IF c THEN gMark := a; END_IF.
                    if( stCond != null )
                        stStatements = "IF " + stCond + " THEN " + stStat
                            + " END_IF" ;
                    else
                        stStatements = stStat;

                    return PositionPragma + stStatements + " ";
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the statements.
        /// </summary>
        public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
        {
            // new language model

            if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0) == false 
                || IsRoutedOver2Editors == false)
                return null;

            // This follows the same sequence as Statements, but builds language-model objects
            // instead of text.
            ICFCConnection conn = GetInputConnection(0);
            IExpression expr = builder.GetExpressionForItem(conn, 0);
            if (expr == null)
                return builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheOutput, this.RoutedConnMarkGlobalVariableName);
            // A reference assignment needs an lvalue. An implicit variable at the input cannot be
            // its source, so this returns an error statement.
            if (this.SetResetRef == SetResetRef.Ref && builder.IsExpressionForItemAnImplicitVariable(conn, 0))
                return builder.CreateErrorStatement(Strings.RefAssignNeedsLValue);

            // Structure access is resolved only by builders that implement
            // ICFCLanguageModelBuilder7. With any other builder, structAccess keeps its default
            // and expr is used unchanged.
            ProcessValueAccess structAccess = default(ProcessValueAccess);

            if (builder is ICFCLanguageModelBuilder7)
            {
                IExpression structAccessInput = ((ICFCLanguageModelBuilder7)builder).GetStructureValueInputExpression(this.Input, expr, out structAccess);
                if (structAccess == ProcessValueAccess.Value)
                    expr = structAccessInput;
            }

            //in/out pin of the sink/source connected to the coupling
            ICFCPin pin = conn.SourcePin;

            //element of the coupling
            ICFCElement item = null;
            if (pin != null && pin.OwningList != null)
                item = pin.OwningList.Owner as ICFCElement;

            // check for parent element's EnEno condition
            IExpression cond = null;
            if (item != null && item.HasEnEno == true && item.EnEno == true)
            {
                // retrieve condition if source pin is not the ENO
                cond = builder.GetExpressionForItem(item, 0);
                // As in Statements, no condition is applied when the source pin is the ENO at
                // output 0.
                if (item.Outputs.IndexOf(pin) == 0)
                    cond = null;
            }

            //  Check for defined input value and value access
            ICFCDefinedInputValuePin inputPin = this.Input as ICFCDefinedInputValuePin;
            IExpression varOutputName = null;

            if (structAccess == ProcessValueAccess.Reference
                && inputPin != null
                && inputPin.HasDefinedInputValue)
            {
                varOutputName = builder.CreateExpression(string.Format("{0}.{1}", this.RoutedConnMarkGlobalVariableName, inputPin.DefinedInputValue));
            }
            else
            {
                varOutputName = builder.CreateExpression(this.RoutedConnMarkGlobalVariableName);
            }

            IExpression condExpr = expr;
            if (this.Input.Negated == true)
                condExpr = builder.CreateNegatedExpression(condExpr);

            // SetResetRef is passed on, so Ref assignments are handled here as well as None, Set
            // and Reset.
            IStatement assign = builder.CreateAssignmentStatement(varOutputName, condExpr, this.SetResetRef, false);
            IStatement res = assign;

            if (cond != null)
                res = builder.CreateIfStatement(cond, assign);
            
            return res;
        }

        /// <summary>
        /// An ICFCPin2 supplies SetResetRef directly. Other pins cast SetReset, which requires each
        /// SetReset value to have the same number as its SetResetRef counterpart.
        /// </summary>
        private SetResetRef SetResetRef
        {
            get
            {
                if (this.Input is ICFCPin2)
                    return ((ICFCPin2)this.Input).SetResetRef;
                else
                    return (SetResetRef)this.Input.SetReset;
            }
        }

        /// <summary>
        /// Gets the statements of the connection mark, if it is routed over 2 editors. Exclusive error pragmas, if the input has no connection or ...
        /// </summary>
        public override string StatementsNoErrors
        {
            get
            {
                if( APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq( 3, 5, 16, 0 ) == true
                    && IsRoutedOver2Editors == true )
                {
                    ICFCConnection conn = GetInputConnection( 0 );
                    string stExpr = ( conn != null ) ? conn.GetExpression( 0 ) : "ExpressionExpectedAtTheInputOfTheOutput";

				    //in/out pin of the sink/source connected to the coupling
				    ICFCPin pin = ( conn != null ) ? conn.SourcePin : null;

				    //element of the coupling
				    ICFCElement item = null;
				    if( pin != null && pin.OwningList != null)
					    item = pin.OwningList.Owner as ICFCElement;

				    string stCond = null;
				    if( item != null && item.HasEnEno == true && item.EnEno == true )
				    {
					    //retrieve condition if source pin is not the ENO
					    stCond = item.GetExpression( 0 );
					    if( item.Outputs.IndexOf( pin ) == 0 )
						    stCond = null;
				    }

				    string stCondStat;
				    if( Input.Negated == true )
					    stCondStat = "NOT(" + stExpr + ")";
				    else
					    stCondStat = stExpr;

				    string stStat = null;

				    switch( Input.SetReset )
				    {
					    case SetReset.None:
                        default:
                            Debug.Assert(Input.SetReset == SetReset.None);
                            stStat = this.RoutedConnMarkGlobalVariableName
                                        + " := " + stCondStat + ";";
						    break;
					    case SetReset.Set:
						    stStat = this.RoutedConnMarkGlobalVariableName
							    + " S= " + stCondStat + ";";
						    break;
					    case SetReset.Reset:
						    stStat = this.RoutedConnMarkGlobalVariableName
							    + " R= " + stCondStat + ";";
						    break;
				    }

				    string stStatements;
				    if( stCond != null )
					    stStatements = "IF " + stCond + " THEN " + stStat 
						    + " END_IF";
				    else
					    stStatements = stStat;

				    return stStatements;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the complete generated code of the connection mark.
        /// </summary>
        public override string FullStatementsNotImplicit
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the pragmas for the statements, if expression at input is missing.
        /// </summary>
        public override string PragmaStatements 
        { 
            get
            {
                // This check runs whether or not the mark is routed and regardless of compiler
                // version. Any mark without an input connection gets the error.
                ICFCConnection conn = GetInputConnection( 0 );
				if( conn == null )
				{
					string warning = String.Format( Strings.ExpressionExpectedAtTheInputOfTheSourceConnectionMark, Name );
					return PositionPragma + AbstractCFCItem.GetErrorPragma( warning );
				}
                return null;
            }
        }

        public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
        {
            ICFCConnection conn = GetInputConnection(0);
            if (conn == null)
                return builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheSourceConnectionMark, this.Name);
            return null;
        }

        /// <summary>
        /// Returns whether the connection mark has a definite execution order. True, if the property IsRoutedOver2Editors is set.
        /// </summary>
        public override bool HasExecutionOrder
		{
			get 
			{
                // Only routed marks have an execution order, and the value follows
                // IsRoutedOver2Editors.
                return _bIsRoutedConnection; 
			}
		}

        /// <summary>
        /// Returns a string which represents the contents of the indexed output
        /// </summary>
        /// <param name="nIndex">The ordinative number of the output, zero based</param>
        /// <returns>The expression string</returns>
        public override string GetExpression(int nIndex)
        {
            return null;
        }

        /// <summary>
        /// Returns an IExpression representing the contents of the index-th output.
        /// </summary>
        public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
        {
            return null;
        }

        /// <summary>
        /// Returns a bool indicating whether the index-th output is an implicit variable.
        /// </summary>
        public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
        {
            return false;
        }

        #endregion Statements

        #region Input Assistant support

        /// <summary>
        /// Gets the list of input assistant supporting categories
        /// </summary>
        public override IInputAssistantCategory[] InputAssistantCategories
        {
            get
            {
                // A new array is built on each read.
                return new IInputAssistantCategory[] { new ConnectionMarksInputAssistantCategory() };
            }
        }

        /// <summary>
        /// Gets for text editing at the item the list of input assistant supporting categories.
        /// </summary>
        /// <param name="text">The input assistant provider object</param>
        /// <returns> The list of input assistant supporting categories</returns>
        public override IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
        {
            // Every text item of the mark gets the same connection-mark categories.
            return this.InputAssistantCategories;
        }

        #endregion Input Assistant support

        #region Attributes

        /// <summary>
        /// The name contents of the source connection mark
        /// </summary>
        internal string Name
        {
            get
            {
                // The mark's name is the content of its single text item.
                if (this.Text == null)
                    return null;
                return this.Text.Text;
            }
        }


        /// <summary>
        /// The input pin is archived through this private property, not through _inputs. The setter
        /// rejects null and replaces slot 0, so the list never holds more than one pin.
        /// </summary>
        [DefaultSerialization("Input")]
        [StorageVersion("3.5.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private ICFCPin Input
        {
            get { return (ICFCPin)_inputs[0]; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                if (_inputs.Count == 0)
                    _inputs.Add(value);
                else
                    _inputs[0] = value;
            }
        }

        /// <summary>
        /// The text follows the same rule as Input: it is archived through this property, null is
        /// rejected, and slot 0 is replaced.
        /// </summary>
        [DefaultSerialization("Text")]
        [StorageVersion("3.5.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private ICFCText Text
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

        #endregion Attributes


        #region ICFCSourceConnectionMarker Members

        public static Guid TypeGuid
        {
            get
            {
                // The GUID is read by reflection on every call. Indexing [0] depends on the
                // TypeGuid attribute that is declared on this class.
                return ((TypeGuidAttribute)(typeof(CFCSourceConnectionMark).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid;
            }
        }

        /// <summary>
        /// Returns whether routing over 2 editors is allowed for this item.
        /// </summary>
        public override bool CanRouteOver2Editors
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True, if the connection mark is part of a routed connection, false otherwise.
        /// </summary>
        public override bool IsRoutedOver2Editors
        {
            get { return _bIsRoutedConnection; }

            set
            {
                _bIsRoutedConnection = value;
            }
        }
        #endregion

        #region IConnMarkAttributes Members
        /// <summary>
        /// Guid of the compiler host containing the connected sink element
        /// </summary>        
        public override Guid ConnectedSourceHostGuid
        {
            // This value is part of Equals and GetHashCode.
            get { return _gdConnectedSourceHost; }
            set { _gdConnectedSourceHost = value; }
        }

        /// <summary>
        /// Guid of the compiler host containing the connected sink element
        /// </summary>
        public override Guid ConnectedSinkHostGuid
        {
            get { return _gdConnectedSinkHost; }
            set { _gdConnectedSinkHost = value; }
        }

        public override long ConnectedSrcConnMarkId
        {
            get { return _nConnectedSrcConnMarkId; }
            set { _nConnectedSrcConnMarkId = value; }
        }

        /// <summary>
        /// Name of the variable allowing the routed connection to be broken
        /// </summary>
        public override string RoutedConnMarkGlobalVariableName
        {
            get { return _stGlobalVarName; }
            set { _stGlobalVarName = value; }
        }

        /// <summary>
        /// Type of the variable allowing the routed connection to be broken
        /// </summary>
        public override string RoutedConnMarkGlobalVariableType
        {
            get { return _stGlobalVarType; }
            set { _stGlobalVarType = value; }
        }
        #endregion IConnMarkAttributes Members

        #region Private data

        /// <summary>
        /// These lists carry no serialization attribute. Their single items are archived through
        /// Input and Text.
        /// </summary>
        private ICFCItemList _inputs;
        private ICFCItemList _texts;

        /// <summary>
        /// All routing fields were added at storage version 3.5.16.0. Declared defaults are given
        /// here for the flag, the id and the variable name and type.
        /// </summary>
        [DefaultSerialization( "IsRoutedOver2Editors" )]
        [StorageVersion( "3.5.16.0" )]
        [DefaultDuplication( DuplicationMethod.Deep)]
        [StorageDefaultValueAttribute( false )]
        protected bool _bIsRoutedConnection;

        [DefaultSerialization( "ConnectedSourceHostGuid" )]
        [StorageVersion( "3.5.16.0" )]
        [DefaultDuplication( DuplicationMethod.Deep )]
        [StorageIgnorable]
        protected Guid _gdConnectedSourceHost;

        [DefaultSerialization( "ConnectedSinkHostGuid" )]
        [StorageVersion( "3.5.16.0" )]
        [DefaultDuplication( DuplicationMethod.Deep )]
        [StorageIgnorable]
        protected Guid _gdConnectedSinkHost;

        /// <summary>
        /// The storage default of -1 matches the constructor's initial value.
        /// </summary>
        [DefaultSerialization("ConnectedSrcConnMarkId")]
        [StorageVersion("3.5.16.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue(-1L)]
        protected long _nConnectedSrcConnMarkId;

        [DefaultSerialization( "RoutedConnMarkGlobalVariableName" )]
        [StorageVersion( "3.5.16.0" )]
        [DefaultDuplication( DuplicationMethod.Deep)]
        [StorageDefaultValue( "" )]
        protected string _stGlobalVarName;

        [DefaultSerialization( "RoutedConnMarkGlobalVariableType" )]
        [StorageVersion( "3.5.16.0" )]
        [DefaultDuplication( DuplicationMethod.Deep )]
        [StorageDefaultValue( "" )]
        protected string _stGlobalVarType;

        #endregion Private data
    }
}
