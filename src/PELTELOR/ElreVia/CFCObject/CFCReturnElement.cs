namespace PELTELOR.ElreVia.CFCObject
{
    using System;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.InputAssistant;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// CFC-Element-"Return".
    /// </summary>
    /// <remarks>
    /// This class isn't in use anymore since ElreVia V3.4 Build 3.4.3.x.
    /// It sill supports reading and writing old project files, where this class had been in use.
    /// </remarks>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{B3224749-F9D1-4135-A0DB-010F406D1105}")]
    public class CFCReturnElement : AbstractCFCElement
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CFCReturnElement"/> class.
        /// </summary>
        public CFCReturnElement()
            : base()
        {
            // Both lists must exist and be owned before the setters below write into them.
            _inputs = new CFCItemList();
            _inputs.Owner = this;
            _texts = new CFCItemList();
            _texts.Owner = this;

            // A CFCReturnText is used, unlike the plain CFCText of the jump. The text is stored
            // but not used in the generated statement, which only contains RETURN.
            Text = new CFCReturnText();
            // The single input pin carries the condition for returning early.
            Input = new CFCInputPin();
        }
        #endregion construction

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

                string strInput = (connection != null) ? connection.GetExpression(0) : null;
                ProcessValueAccess access;

                // insert structure value from pin
                String strStructureValue = Common.GetStructureValueInput(strInput, this.Input, out access);
                // A non-empty structure value from the pin replaces the connected expression.
                if (!String.IsNullOrEmpty(strStructureValue))
                {
                    strInput = strStructureValue;
                }

                // Without a condition nothing is generated except the error. Unlike the jump
                // message, this one has no argument, since a return has no target.
                if (strInput == null)
                {
                    strError = Strings.ExpressionExpectedAtTheInputOfTheReturn;
                    return string.Format("{0}{1}", PositionPragma, AbstractCFCItem.GetErrorPragma(strError));
                }
                else
                {
                    String strStatements;
                    // A negated pin inverts the whole condition by wrapping it in NOT(...).
                    if (Input.Negated)
                    {
                      // With input "done" this gives "IF NOT(done) THEN
                      // {cfc_conditional_statement} {nobp} RETURN; {bp} END_IF ". This is the same
                      // frame as the jump with RETURN in place of JMP.
                      strStatements = String.Format("IF NOT({0}) THEN {{cfc_conditional_statement}} {{nobp}} RETURN; {{bp}} END_IF ", strInput);
                    }
                    else
                    {
                      strStatements = String.Format("IF {0} THEN {{cfc_conditional_statement}} {{nobp}} RETURN; {{bp}} END_IF ", strInput);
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
            // Same single-connection check as Statements, reported as an error statement from the
            // builder.
            if (!GetUniqueCFCConnection(0, out connection, out strError))
            {
                return builder.CreateErrorStatement(strError);
            }

            // A null expression means input 0 is open; the error is reported without an argument.
            IExpression expInput = builder.GetExpressionForItem(connection, 0);
            if (expInput == null)
            {
                // no connection
                return builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheReturn);
            }

            // insert structure value from pin
            IStatement ret;
            // The structure value is inserted only when the builder implements
            // ICFCLanguageModelBuilder7; otherwise the connected expression is used.
            if (builder is ICFCLanguageModelBuilder7)
            {
              ProcessValueAccess access;
              expInput = ((ICFCLanguageModelBuilder7)builder).GetStructureValueInputExpression(Input, expInput, out access);
            }

            // Negation comes after the structure value is inserted, matching the order used in the
            // text form.
            if (Input.Negated) { expInput = builder.CreateNegatedExpression(expInput); }
            ret = builder.CreateReturnStatement();

            // The return only happens when the condition holds.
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
                // The first connection is taken without the unique-connection check and without
                // inserting the structure value.
                ICFCConnection connection = GetInputConnection(0);
                // With no connection the fixed word ExpressionExpectedAtTheInputOfTheReturn
                // becomes the condition text.
                strCondition = (connection != null) ? connection.GetExpression(0) : "ExpressionExpectedAtTheInputOfTheReturn";

                if (Input.Negated)
                {
                  return String.Format("IF NOT({0}) THEN {{cfc_conditional_statement}} {{nobp}} RETURN; {{bp}} END_IF ", strCondition);
                }
                else
                {
                  return String.Format("IF {0} THEN {{cfc_conditional_statement}} {{nobp}} RETURN; {{bp}} END_IF ", strCondition);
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
        /// This element offers no categories of the input assistant.
        /// </summary>
        /// <overloads>
        /// Get a list of categories of the input assistant corresponding to the element.
        /// </overloads>
        /// <returns>Always <c>null</c>.</returns>
        public override IInputAssistantCategory[] InputAssistantCategories
        {
            // A return has no name to fill in, so no suggestions are offered.
            get { return null; }
        }

        /// <summary>
        /// This element offers no categories of the input assistant for its text.
        /// </summary>
        /// <param name="text">The item.</param>
        /// <returns>Always <c>null</c>.</returns>
        public override IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
        {
            return null;
        }
        #endregion

        #region private members, properties and methods
        #region Serialization properties
        /// <summary>
        /// Gets or sets the input of the return element.
        /// </summary>
        /// <remarks>used for Storage and Duplication</remarks>
        [DefaultSerialization("Input")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Duplicate)]
        private ICFCPin Input
        {
            get
            {
                // Assumes slot 0 is filled, which the constructor guarantees.
                return (ICFCPin)_inputs[0];
            }
            set
            {
                // Null is refused because the statement builders read Input.Negated without
                // checking.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                // The first assignment adds the pin and later ones replace it, so the element
                // keeps exactly one input, as Min- and MaxInputPinCount require.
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
        /// Gets or sets the text of the return element.
        /// </summary>
        /// <remarks>used for Storage and Duplication</remarks>
        [DefaultSerialization("Text")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Duplicate)]
        private ICFCText Text
        {
            get
            {
                // Assumes the constructor has put a text in slot 0.
                return (ICFCText)_texts[0];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                // The first assignment adds the text and later ones replace it, so there is only
                // ever one text.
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
        /// Holds the input of the return element.
        /// </summary>
        private ICFCItemList _inputs;

        /// <summary>
        /// Holds the text of the return element.
        /// </summary>
        private ICFCItemList _texts;
        #endregion
    }
}
