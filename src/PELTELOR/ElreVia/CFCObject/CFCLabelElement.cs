namespace PELTELOR.ElreVia.CFCObject
{
    using System;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.InputAssistant;
    using PELTELOR.ElreVia.Core.LanguageModel;

    /// <summary>
    /// CFC-Element-"Label".
    /// </summary>
    /// <remarks>
    /// This class isn't in use anymore since ElreVia V3.4 Build 3.4.3.x.
    /// It sill supports reading and writing old project files, where this class had been in use.
    /// </remarks>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{0ED44292-0B2C-49ee-B8BF-907DDCA2ABD0}")]
    public class CFCLabelElement : AbstractCFCElement
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CFCLabelElement"/> class.
        /// </summary>
        public CFCLabelElement()
            : base()
        {
            // The list must exist before Text is assigned, because the Text setter writes into it.
            _texts = new CFCItemList();
            _texts.Owner = this;
            // A label has no pins; its only state is this one text, which serves as the label
            // name.
            Text = new CFCText();
        }
        #endregion construction

        #region Properties
        /// <summary>
        /// Gets a value indicating the minimum number of input pins - only relevant if <see cref="HasInputPins"/> is <c>true</c>
        /// </summary>
        public override int MinInputPinCount { get { return 0; } }

        /// <summary>
        /// Gets a value indicating the maximum number of input pins - only relevant if <see cref="HasInputPins"/> is <c>true</c>
        /// </summary>
        public override int MaxInputPinCount { get { return 0; } }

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
        /// It is not allowed to add items to this collection in derived classes.
        /// </summary>
        public override ICFCItemList Inputs { get { return CFCItemList.Empty; } }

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
                return string.Format("{0}{1}:", PositionPragma, Text.Text);
            }
        }

        /// <summary>
        /// Returns the statement of this element.
        /// </summary>
        /// <param name="builder">Used to build the statement.</param>
        /// <returns>The statements.</returns>
        public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
        {
            // No error path: an empty or unchecked name is passed to the builder as it stands.
            return builder.CreateLabelStatement(Text.Text);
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
                return Text.Text;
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
        /// This element doesn't have an input or output, so it doesn't need enabling/disabling
        /// </summary>
        public override String PragmaStatements
        {
            get { return null; }
        }

        /// <summary>
        /// This element doesn't have an input or output, so it doesn't need enabling/disabling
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
            // No suggestions are offered; a label defines a name instead of referring to one,
            // unlike the jump, which offers existing labels.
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
        /// Gets or sets the text of the label element.
        /// </summary>
        /// <remarks>used for Storage and Duplication</remarks>
        [DefaultSerialization("Text")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Duplicate)]
        private ICFCText Text
        {
            get
            {
                // Assumes slot 0 is filled, which the constructor guarantees.
                return (ICFCText)_texts[0];
            }
            set
            {
                // Null is refused because Statements, GetStatements and StatementsNoErrors all
                // read Text.Text without checking.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                // The first assignment adds the text and later ones replace it, so the label keeps
                // exactly one name.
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
        /// Holds the text of the label element.
        /// </summary>
        private ICFCItemList _texts;
        #endregion
    }
}
