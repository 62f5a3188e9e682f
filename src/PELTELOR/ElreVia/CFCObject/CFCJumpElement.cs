namespace PELTELOR.ElreVia.CFCObject
{
    using System;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.InputAssistant;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// CFC-Element-"Jump".
    /// </summary>
    /// <remarks>
    /// This class isn't in use anymore since ElreVia V3.4 Build 3.4.3.x.
    /// It sill supports reading and writing old project files, where this class had been in use.
    /// </remarks>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{404FA8FC-32E0-49d9-B784-1152D85CE7B3}")]
    public class CFCJumpElement : AbstractCFCElement
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CFCJumpElement"/> class.
        /// </summary>
        public CFCJumpElement()
            : base()
        {
            // The list is created and owned before Input is assigned, because the Input setter
            // writes into _inputs and would fail on a null list.
            _inputs = new CFCItemList();
            _inputs.Owner = this;
            _texts = new CFCItemList();
            _texts.Owner = this;
            // Every element starts with exactly one input pin and one text, so the Input and Text
            // getters can always index slot 0; a loaded project replaces these through the
            // setters.
            Input = new CFCInputPin();
            Text = new CFCText();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating the minimum number of input pins - only relevant if <see cref="HasInputPins"/> is <c>true</c>
        /// </summary>
        public override int MinInputPinCount { get { return 1; } }

        /// <summary>
        /// Gets a value indicating the maximum number of input pins - only relevant if <see cref="HasInputPins"/> is <c>true</c>
        /// </summary>
        public override int MaxInputPinCount { get { return 1; } }

        /// <summary>
        /// Gets a value indicating the minimum number of output pins - only relevant if <see cref="HasOutputPins"/> is <c>true</c>
        /// </summary>
        public override int MinOutputPinCount { get { return 0; } }

        /// <summary>
        /// Gets a value indicating the maximum number of output pins - only relevant if <see cref="HasOutputPins"/> is <c>true</c>
        /// </summary>
        public override int MaxOutputPinCount { get { return 0; } }

        /// <summary>
        /// Gets a value indicating if the element has EN/ENO-pins.
        /// </summary>
        public override bool HasEnEno { get { return false; } }

        /// <summary>
        /// Gets or sets a value indicating if the element has EN/ENO-pins.
        /// </summary>
        public override bool EnEno { get { return false; } set { } }

        /// <summary>
        /// Gets or sets the kind of call of the element.
        /// </summary>
        public override KindOfCall KindOfCall { get { return KindOfCall.FunctionVariableCall; } set { } }

        /// <summary>
        /// Gets a modifiable collection of the inputs of the element.
        /// </summary>
        public override ICFCItemList Inputs { get { return _inputs; } }

        /// <summary>
        /// Gets a modifiable collection of the outputs of the element.
        /// It is not allowed to add items to this collection in derived classes.
        /// </summary>
        public override ICFCItemList Outputs { get { return CFCItemList.Empty; } }

        /// <summary>
        /// Gets a modifiable collection of the texts of the element.
        /// It is not allowed to add items to this collection in derived classes.
        /// </summary>
        public override ICFCItemList Texts { get { return _texts; } }

        /// <summary>
        /// Gets a modifiable collection of the parameters of the element.
        /// It is not allowed to add items to this collection in derived classes.
        /// </summary>
        public override ICFCItemList Parameters { get { return null; } }

        /// <summary>
        /// Gets a modifiable collection of the items which are not connected to a CFC object.
        /// </summary>
        public override ICFCItemList Items { get { return null; } }
        #endregion

        #region Text output
        /// <summary>
        /// Not in use, returns <c>null</c>.
        /// </summary>
        /// <param name="nOffset">int holding the element counter which contents the current position in byTextBuffer</param>
        /// <param name="nLength">int holding the length of byTextBuffer</param>
        /// <param name="bWord"> if true, output is in DEC-file format, otherwise it's in Documentation-format</param>
        /// <returns>String</returns>
        public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
        {
            // Text output for this element goes through Statements and GetStatements; this legacy
            // path yields nothing.
            return null;
        }
        #endregion

        #region Interface ILanguageModelElement
        /// <summary>
        /// This element doesn't require implicit variables, so no declarations are returned.
        /// </summary>
        /// <returns>Always <c>null</c>.</returns>
        public override string Declarations { get { return null; } }

        /// <summary>
        /// This element doesn't require implicit variables, so no declaration statement is returned.
        /// </summary>
        /// <param name="builder">Used to build the statement.</param>
        /// <returns>Always <c>null</c>.</returns>
        public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
        {
            return null;
        }

        /// <summary>
        /// Returns the statement of this element as text.
        /// </summary>
        /// <overloads>
        /// Returns the statement of this element.
        /// </overloads>
        /// <returns>The statements as <c>string</c>.</returns>
        public override string Statements
        {
            get
            {
                string strError;
                ICFCConnection connection;
                if (!GetUniqueCFCConnection(0, out connection, out strError))
                {
                    return string.Format("{0}{1}", PositionPragma, AbstractCFCItem.GetErrorPragma(strError));
                }

                // An open input leaves strInput null here, which is reported further down unless a
                // structure value from the pin takes its place.
                string strInput = (connection != null) ? connection.GetExpression(0) : null;
                ProcessValueAccess access;

                // insert structure value from pin
                String strStructureValue = Common.GetStructureValueInput(strInput, this.Input, out access);
                // A structure value from the pin wins over the connected expression; an empty or
                // null result keeps the connected expression.
                if (!String.IsNullOrEmpty(strStructureValue))
                {
                    strInput = strStructureValue;
                }

                // With neither a connection nor a structure value there is no condition to test,
                // so an error naming the jump target is emitted in place of the jump.
                if (strInput == null)
                {
                    strError = string.Format(Strings.ExpressionExpectedAtTheInputOfTheJump, Text.Text);
                    return string.Format("{0}{1}", PositionPragma, AbstractCFCItem.GetErrorPragma(strError));
                }
                else
                {
                    String strStatements;
                    // A negated pin wraps the whole input in NOT(...), so the complete expression
                    // is inverted and not just its first operand.
                    if (Input.Negated)
                    {
                      // With input "a AND b" and target "L1" this gives "IF NOT(a AND b) THEN
                      // {cfc_conditional_statement} {nobp} JMP L1; {bp} END_IF ". The doubled
                      // braces come out as single braces, and {nobp}/{bp} bracket the jump so no
                      // breakpoint is set on it.
                      strStatements = String.Format("IF NOT({0}) THEN {{cfc_conditional_statement}} {{nobp}} JMP {1}; {{bp}} END_IF ", strInput, Text.Text);
                    }
                    else
                    {
                      // Keep this text the same as the negated branch apart from NOT(...), and the
                      // same as in StatementsNoErrors, so that both paths give matching output.
                      strStatements = String.Format("IF {0} THEN {{cfc_conditional_statement}} {{nobp}} JMP {1}; {{bp}} END_IF ", strInput, Text.Text);
                    }

                    return string.Format("{0}{1}", PositionPragma, strStatements);
                }
            }
        }

        /// <summary>
        /// Returns the statement of this element.
        /// </summary>
        /// <param name="builder">Used to build the statement.</param>
        /// <returns>The statements.</returns>
        public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
        {
            string strError;
            ICFCConnection connection;
            if (!GetUniqueCFCConnection(0, out connection, out strError))
            {
                return builder.CreateErrorStatement(strError);
            }

            // A null expression means nothing is wired to input 0; the error names the jump target
            // as the text version does.
            IExpression expInput = builder.GetExpressionForItem(connection, 0);
            if (expInput == null)
            {
                // no connection
                return builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheJump, Text.Text);
            }

            // insert structure value from pin
            IStatement ret;
            // Only builders that implement ICFCLanguageModelBuilder7 can insert the structure
            // value; with older builders the connected expression is used as it is.
            if (builder is ICFCLanguageModelBuilder7)
            {
              ProcessValueAccess access;
              expInput = ((ICFCLanguageModelBuilder7)builder).GetStructureValueInputExpression(Input, expInput, out access);
            }

            // Negation is applied after the structure value is inserted, so it inverts the final
            // condition, matching the NOT(...) in the text form.
            if (Input.Negated) { expInput = builder.CreateNegatedExpression(expInput); }
            ret = builder.CreateJumpStatement(Text.Text);

            // The jump is only reached when the condition holds; it is never emitted on its own.
            return builder.CreateIfStatement(expInput, ret);
        }

        /// <summary>
        /// Returns the statement of this element like <see cref="Statements"/> but without error infos.
        /// </summary>
        /// <returns>The statements as <c>string</c>.</returns>
        /// <remarks>
        /// Used to calculate the data which depends on the statement and must only be calculated it the statement does not contain errors.
        /// </remarks>
        public override string StatementsNoErrors
        {
            get
            {
                String strCondition;
                // No unique-connection check here: the first input connection is taken directly,
                // and the structure value from the pin is not inserted.
                ICFCConnection connection = GetInputConnection(0);
                // With no connection the fixed word ExpressionExpectedAtTheInputOfTheJump stands
                // in as the condition.
                strCondition = (connection != null) ? connection.GetExpression(0) : "ExpressionExpectedAtTheInputOfTheJump";

                if (Input.Negated)
                {
                  return String.Format("IF NOT({0}) THEN {{cfc_conditional_statement}} {{nobp}} JMP {1}; {{bp}} END_IF ", strCondition, Text.Text);
                }
                else
                {
                  return String.Format("IF {0} THEN {{cfc_conditional_statement}} {{nobp}} JMP {1}; {{bp}} END_IF ", strCondition, Text.Text);
                }
            }
        }

        /// <summary>
        /// Not in use.
        /// </summary>
        public override String FullStatementsNotImplicit
        {
            get { return null; }
        }

        /// <summary>
        /// This element doesn't need enabling/disabling.
        /// </summary>
        public override String PragmaStatements
        {
            get { return null; }
        }

        /// <summary>
        /// This element doesn't need enabling/disabling.
        /// </summary>
        public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
        {
            return null;
        }

        /// <summary>
        /// Indicates that this element has an execution order.
        /// </summary>
        public override Boolean HasExecutionOrder
        {
            get { return true; }
        }

        /// <summary>
        /// Not in use, returns <c>null</c>.
        /// </summary>
        /// <param name="nIndex">index of input</param>
        /// <returns>Always <c>null</c>.</returns>
        public override String GetExpression(int nIndex)
        {
            return null;
        }

        /// <summary>
        /// Not in use, returns <c>null</c>.
        /// </summary>
        /// <param name="builder">Used to create the expression.</param>
        /// <param name="index">Index of input.</param>
        /// <returns>Always <c>null</c>.</returns>
        public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
        {
            return null;
        }

        /// <summary>
        /// The expressions of this element are never implicit variables.
        /// </summary>
        /// <param name="builder">Ignored.</param>
        /// <param name="index">the index</param>
        /// <returns>Always <c>false</c>.</returns>
        public override Boolean IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
        {
            return false;
        }
        #endregion

        #region Interface IInputAssist
        /// <summary>
        /// A new array is built on every call; the jump offers only the label category, so its text
        /// is filled in from label names.
        /// </summary>
        private IInputAssistantCategory[] GetInputAssistantCategories()
        {
            return new[] { APEnvironment.CreateLabelsInputAssistantCategory() };
        }

        /// <summary>
        /// Redirects to <see cref="GetInputAssistantCategories"/>.
        /// </summary>
        /// <overloads>
        /// Get a list of categorys of the input assistant corresponding to the element.
        /// </overloads>
        /// <returns>A list of categories of the input assistant</returns>
        public override IInputAssistantCategory[] InputAssistantCategories
        {
            // Both input-assistant entry points share one result, whether they are asked about the
            // element or about its text.
            get { return GetInputAssistantCategories(); }
        }

        /// <summary>
        /// See the overloaded version.<br/>
        /// Calls <see cref="GetInputAssistantCategories"/>, cause the given item is no element in this case.
        /// </summary>
        /// <param name="text">The item.</param>
        /// <returns>A list of categories of the input assistant</returns>
        public override IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
        {
            return GetInputAssistantCategories();
        }
        #endregion
        #region private members, properties and methods
        #region Serialization properties
        /// <summary>
        /// Gets or sets the input of the jump element.
        /// </summary>
        /// <remarks>used for Storage and Duplication</remarks>
        [DefaultSerialization("Input")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Duplicate)]
        private ICFCPin Input
        {
            get
            {
                // Assumes slot 0 is filled, which the constructor guarantees; an empty list would
                // throw here.
                return (ICFCPin)_inputs[0];
            }
            set
            {
                // Null is refused so slot 0 never holds null, since Statements and GetStatements
                // read Input.Negated without checking.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                // The first assignment adds the pin and later ones replace it, so the list never
                // holds more than one pin, as MaxInputPinCount requires.
                if (_inputs.Count == 0)
                {
                    _inputs.Add(value);
                }
                else
                {
                    _inputs[0] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the text of the jump element.
        /// </summary>
        /// <remarks>used for Storage and Duplication</remarks>
        [DefaultSerialization("Text")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Duplicate)]
        private ICFCText Text
        {
            get
            {
                // Like Input, this relies on the constructor having put a text in slot 0.
                return (ICFCText)_texts[0];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                // Replacing rather than appending keeps exactly one text, so Text.Text is always
                // the single jump target.
                if (_texts.Count == 0)
                {
                    _texts.Add(value);
                }
                else
                {
                    _texts[0] = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the input of the jump element.
        /// </summary>
        private ICFCItemList _inputs;

        /// <summary>
        /// Holds the text of the jump element.
        /// </summary>
        private ICFCItemList _texts;
        #endregion private members, properties and methods
    }
}
