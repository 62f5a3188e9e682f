using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.UndoRedo;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;
using System;

#region ClassGuids

namespace PELTELOR.ElreVia.CFCObject
{
    //{3487D131-7FD4-48ac-9E99-9E275C3B8FF8}
    [TypeGuid("{3487D131-7FD4-48ac-9E99-9E275C3B8FF8}")]
    [StorageVersion("3.3.0.0")]
    public class CFCCommentElement : AbstractCFCElement
    {
        /// <summary>
        /// Holds the comment text at index 0. The private Text property reads and writes that slot
        /// during storage.
        /// </summary>
        private ICFCItemList _texts;

        //***************************************************************************
        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// 
        public CFCCommentElement()
            : base()
        {
            // The list is created before the Text property is assigned, because that setter writes
            // into _texts. Swapping these lines would throw on a null list.
            _texts = new CFCItemList();
            // Sets the owner before any text is added. CFCText.InputAssistantCategories looks
            // through Owner to reach this element.
            _texts.Owner = this;
            // Seeds an empty text so that index 0 always exists. The Text getter and the Texts
            // list depend on this after construction.
            Text = new CFCText();
        }

        #endregion

        //***************************************************************************
        #region ICFCElement

        /// <summary>
        /// The minimum number of input pins which the element must contain.
        /// </summary>
        /// <value>The minimum number of input pins which the element must contain.</value>
        public override int MinInputPinCount
        {
            // All pin counts are 0, so the editor cannot add pins to a comment.
            get { return 0; }
        }
        /// <summary>
        /// The maximum number of input pins which the element can contain.
        /// </summary>
        /// <value>The maximum number of input pins which the element can contain.</value>
        public override int MaxInputPinCount
        {
            get { return 0; }
        }
        /// <summary>
        /// The minimum number of outputs pins which the element must contain.
        /// </summary>
        /// <value>The minimum number of outputs pins which the element must contain.</value>
        public override int MinOutputPinCount
        {
            get { return 0; }
        }
        /// <summary>
        /// The maximum number of outputs pins which the element can contain.
        /// </summary>
        /// <value>The maximum number of outputs pins which the element can contain.</value>
        public override int MaxOutputPinCount
        {
            get { return 0; }
        }
        /// <summary>
        /// If <c>true</c> the element has a boolean enable and a boolean enable out.
        /// </summary>
        /// <value><c>true</c>, if the element has a boolean enable and a boolean enable out, otherwise <c>false</c>.</value>
        public override bool HasEnEno
        {
            get { return false; }
        }
        /// <summary>
        /// Returns the state of the enable pin. Has no meaning unless <c>HasEnEno</c> is <c>true</c>.
        /// </summary>
        /// <value>The state of the enable pin.</value>
        public override bool EnEno
        {
            get { return false; }
            // Writes are ignored on purpose. A comment has no enable pin, so the getter always
            // returns false.
            set { }
        }
        /// <summary>
        /// Returns <c>true</c> if the item has a modifiable kind of call.
        /// </summary>
        /// <value><c>true</c> if the item has a modifiable kind of call, otherwise <c>false</c>.</value>
        public override KindOfCall KindOfCall
        {
            get { return KindOfCall.None; }
            // Writes are ignored; the kind of call stays None.
            set { }
        }
        /// <summary>
        /// Gets the input pins of the element.
        /// </summary>
        /// <value>The input pins of the element.</value>
        public override ICFCItemList Inputs
        {
            // Inputs and Outputs share the static empty list instead of a per-instance list.
            // Nothing may add items through these properties.
            get { return CFCItemList.Empty; }
        }
        /// <summary>
        /// Gets the output pins of the element.
        /// </summary>
        /// <value>The output pins of the element.</value>
        public override ICFCItemList Outputs
        {
            get { return CFCItemList.Empty; }
        }
        /// <summary>
        /// Gets the texts of the element.
        /// </summary>
        /// <value>The texts of the element.</value>
        public override ICFCItemList Texts
        {
            get { return _texts; }
        }
        /// <summary>
        /// Gets the parameters of the element.
        /// </summary>
        /// <value>The parameters of the element.</value>
        public override ICFCItemList Parameters
        {
            // Parameters and Items return null, not an empty list. Callers must check for null
            // before iterating.
            get { return null; }
        }
        /// <summary>
        /// Returns a list containing all items.
        /// </summary>
        /// 
        public override ICFCItemList Items
        {
            get { return null; }
        }

        #endregion

        #region ILanguageModel

        /// <summary>
        /// Returns the content quietly as a string. Always <c>null</c>.
        /// </summary>
        /// <param name="nOffset">The offset of the text part, or 0 if the whole text is requested.</param>
        /// <param name="nLength">The length of the text part, or 0 if the whole text is requested.</param>
        /// <param name="bWord"><c>true</c> if a word is to be scanned.</param>
        /// <returns>The content as a string.</returns>
        public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
        {
            // None of the language-model members produce code for a comment. They all return null,
            // even where the inherited docs mention an empty string.
            return null;
        }
        /// <summary>
        /// The declarations for the element as a string, if any (empty string otherwise).
        /// </summary>
        /// <value>The declarations for the element.</value>
        public override string Declarations
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the declarations for the element. If element has no declarations it returns <c>null</c>.
        /// </summary>
        /// <returns>The declarations for the element.</returns>
        public override IStatement GetDeclarations( ICFCLanguageModelBuilder builder )
        {
            return null;
        }
        /// <summary>
        /// The statements of the element as a string, if any (empty string otherwise).
        /// </summary>
        /// <value>The statements of the element.</value>
        public override string Statements
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the statement of the element. If element has no statement it returns <c>null</c>.
        /// </summary>
        /// <returns>The statements of the element.</returns>
        public override IStatement GetStatements( ICFCLanguageModelBuilder builder )
        {
            return null;
        }
        /// <summary>
        /// The statements of the element as a string without any error corrections/completions, if any (empty string otherwise).
        /// </summary>
        /// <value>The statements of the element.</value>
        public override string StatementsNoErrors
        {
            get { return null; }
        }
        /// <summary>
        /// The statements of the element as a string without any implicit code, if any (empty string otherwise).
        /// </summary>
        /// <value>The statements of the element.</value>
        public override string FullStatementsNotImplicit
        {
            get { return null; }
        }
        /// <summary>
        /// Returns the code in the pragma-section as a string (empty string otherwise).
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override string PragmaStatements
        {
            get { return null; }
        }
        /// <summary>
        /// Returns the code in the pragma-section. Returns <c>null</c> otherwise.
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override IStatement GetPragmaStatements( ICFCLanguageModelBuilder builder )
        {
            return null;
        }
        /// <summary>
        /// Returns <c>true</c> if the item has an execution order.
        /// </summary>
        /// <value><c>true</c> if the item has an execution order, otherwise <c>false</c>.</value>
        public override bool HasExecutionOrder
        {
            get { return false; }
        }
        /// <summary>
        /// The expression at the given index in the element.
        /// </summary>
        /// <param name="nIndex">The index of the expression.</param>
        /// <returns>The expression at the given index in the element.</returns>
        public override string GetExpression( int nIndex )
        {
            return null;
        }
        /// <summary>
        /// Gets the expression at the given index in the element. If no expression at index <paramref name="index"/> exists returns <c>null</c>.
        /// </summary>
        /// <param name="index">The index of the expression.</param>
        /// <returns>The expression at the given index in the element.</returns>
        public override IExpression GetExpression( ICFCLanguageModelBuilder builder, int index)
        {
            return null;
        }
        /// <summary>
        /// Checks if the expression for the pin at the given index is an implicit variable.
        /// </summary>
        /// <param name="index">The index of the pin.</param>
        /// <returns><c>true</c> if the expression for the pin is an implicit variable, otherwise false.</returns>
        public override bool IsExpressionAnImplicitVariable( ICFCLanguageModelBuilder builder, int index)
        {
            return false;
        }

        #endregion

        #region IInputAssistantClient

        /// <summary>
        /// Returns an array of input assistant categories, which are related with this item (ItemType.None is permitted in the categories delivered).
        /// </summary>
        /// <returns>An array of input assistant categories, which are related with this item.</returns>
        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get { return null; }
        }
        /// <summary>
        /// Returns an array of input assistant categories, which are related with this item and the given text.
        /// </summary>
        /// <returns>An array of input assistant categories, which are related with this item and the given text.</returns>
        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
        {
            return null;
        }

        #endregion // IInputAssistantClient

        #region Storage

        /// <summary>
        /// Storage-only accessor. The stored text is persisted under the key "Text" and deep-copied
        /// when the element is duplicated, so a copy gets its own text object.
        /// </summary>
        [DefaultSerialization("Text")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private ICFCText Text
        {
            // Returns null if slot 0 holds something that is not an ICFCText. The constructor
            // normally guarantees the slot is filled.
            get { return _texts[0] as ICFCText; }
            set
            {
                // A null text is rejected, because the slot must stay an ICFCText for the getter.
                if (value == null)
                    throw new ArgumentNullException();
                // When loading, the constructor has already filled slot 0, so the stored text
                // replaces it instead of being appended as a second text.
                if (_texts.Count == 0)
                    _texts.Add(value);
                else
                    _texts[0] = value;
            }
        }
        #endregion // Storage
    }

    //***************************************************************************
    /// <summary>
    /// Implementation of the ICFCPin and the IAbstractCFCPin interface. The pin has a name, 
    /// a data type and a negation information.
    /// </summary>
    public abstract class AbstractCFCPin : AbstractCFCItem, ICFCPin2
    {
        /// <summary>
        /// Each field has a StorageDefaultValue, so data stored before the field's StorageVersion
        /// loads with that default.
        /// </summary>
        [DefaultSerialization("Negated")]
        [StorageVersion("3.3.0.0")]
        [StorageDefaultValue(false)]
        [DefaultDuplication(DuplicationMethod.Simple)]
        protected bool _bNegated;
        [DefaultSerialization("SetReset")]
        [StorageVersion("3.3.0.0")]
        [StorageDefaultValue(SetReset.None)]
        [DefaultDuplication(DuplicationMethod.Simple)]
        protected SetReset _setReset;
        [DefaultSerialization("SetResetRef")]
        [StorageVersion("3.5.1.0")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        [StorageDefaultValue(SetResetRef.None)]
        protected SetResetRef _setResetRef;

        /// <summary>
        /// Marked StorageIgnorable, so stores that lack this field still load.
        /// </summary>
        [DefaultSerialization("PretendsToBeConnected")]
        [StorageVersion("3.5.3.0")]
        [StorageIgnorable]
        [DefaultDuplication(DuplicationMethod.Simple)]
        protected bool _bPretendsToBeConnected;

        //***************************************************************************
        #region ICFCPin

        #region ICFCPin

        /// <summary>
        /// Returns the direction of the pin.
        /// </summary>
        /// <value>The direction of the pin.</value>
        public abstract PinDirection Direction { get; }
        /// <summary>
        /// If <c>true</c> the pin is negated.
        /// </summary>
        /// <value><c>true</c>, if the pin is negated, otherwise <c>false</c>.</value>
        public bool Negated
        {
            // The event is raised only on a real change and carries both the old and the new
            // value, which the undo/redo layer can use.
            get { return _bNegated; }
            set
            {
                if (value != _bNegated)
                {
                    bool bOld = _bNegated;
                    _bNegated = value;
                    OnItemChanged(new CFCItemChangedEventArgs(this, "Negated", bOld, _bNegated));
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether this pin has a set/reset attribute.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if it has a set/reset attribute; otherwise, <c>false</c>.
        /// </value>
        public abstract bool HasSetReset { get; }
        /// <summary>
        /// Gets or sets on typed set/reset flags (S or R).
        /// </summary>
        /// <value>The set/reset ref flags.</value>
        public SetReset SetReset
        {
            // Returns the plain S/R part. While NonRetaining is active, this reads SetReset.None.
            get { return _setReset; }
            set
            {
                // Pins without set/reset ignore writes silently instead of throwing.
                if (!HasSetReset)
                    return;

                // The old value is captured through the property so the change check compares the
                // same view the getter gives.
                SetReset oldValue = SetReset;

                SetReset srToSet;
                SetResetRef srrToSet;

                // Casts SetReset to SetResetRef. This relies on the two enums sharing numeric
                // values for their common members.
                DetermineSetResetRefToSet((SetResetRef)value, out srToSet, out srrToSet);

                // Both fields are written every time, so setting S or R clears a previous
                // NonRetaining and the reverse.
                _setReset = srToSet;
                _setResetRef = srrToSet;

                // The event fires only when the visible SetReset value changes. Switching from
                // None to NonRetaining raises no "SetReset" event here.
                if (oldValue != SetReset)
                    OnItemChanged(new CFCItemChangedEventArgs(this, "SetReset", oldValue, SetReset));
            }
        }
        /// <summary>
        /// Gets or sets on set/reset flags.
        /// </summary>
        /// <value>The set/reset ref flags.</value>
        public SetResetRef SetResetRef
        {
            // The combined view: NonRetaining if set, otherwise the S/R value cast over.
            get { return GetSetResetRef(); }
            set
            {
                if (!HasSetReset)
                    return;

                // Read through GetSetResetRef, so the comparison below is on the combined value.
                SetResetRef oldValue = SetResetRef;

                SetReset srToSet;
                SetResetRef srrToSet;

                DetermineSetResetRefToSet(value, out srToSet, out srrToSet);

                _setReset = srToSet;
                _setResetRef = srrToSet;

                if (oldValue != SetResetRef)
                    OnItemChanged(new CFCItemChangedEventArgs(this, "SetResetRef", oldValue, SetResetRef));
            }
        }
        /// <summary>
        /// Determines the set reset ref to set.
        /// </summary>
        /// <param name="srr">The value to set.</param>
        /// <param name="srToSet">The sr to set.</param>
        /// <param name="srrToSet">The srr to set.</param>
        private void DetermineSetResetRefToSet(SetResetRef srr, out SetReset srToSet, out SetResetRef srrToSet)
        {
            if (srr == SetResetRef.NonRetaining)
            {
                srToSet = SetReset.None;
                srrToSet = SetResetRef.NonRetaining;
            }
            else
            {
                // The cast only holds if every SetResetRef member other than NonRetaining has a
                // matching SetReset value.
                srToSet = (SetReset)srr;
                srrToSet = SetResetRef.None;
            }
        }
        /// <summary>
        /// Gets the set reset flag.
        /// </summary>
        /// <returns>the current set reset flag.</returns>
        private SetResetRef GetSetResetRef()
        {
            if (_setResetRef == SetResetRef.None)
                return (SetResetRef)_setReset;
            else
                return _setResetRef;
        }

        #endregion

        #endregion // ICFCPin

        //***************************************************************************
        #region ILanguageModel

        /// <summary>
        /// Returns the content quietly as a string.
        /// To be used for intellisense to compare FB decl pin with expressions.
        /// </summary>
        /// <param name="nOffset">The offset of the text part, or 0 if the whole text is requested.</param>
        /// <param name="nLength">The length of the text part, or 0 if the whole text is requested.</param>
        /// <param name="bWord"><c>true</c> if a word is to be scanned.</param>
        /// <returns>The content as a string.</returns>
        public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
        {
            // Pins give no content or code of their own; connections and elements supply
            // expressions. All members in this region return null or false.
            return null;
        }
        /// <summary>
        /// The declarations of the item as a string, if any (empty string otherwise).
        /// </summary>
        /// <value>The declarations of the item.</value>
        public override string Declarations
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the declarations for the item. If item has no declarations it returns <c>null</c>.
        /// </summary>
        /// <returns>The declarations for the item.</returns>
        public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// The statements of the item as a string, if any (empty string otherwise).
        /// </summary>
        /// <value>The statements of the item.</value>
        public override string Statements
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the statement of the item. If item has no statement it returns <c>null</c>.
        /// </summary>
        /// <returns>The statements of the item.</returns>
        public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// The statements of the item as a string without any error corrections/completions, if any (empty string otherwise).
        /// </summary>
        /// <value>The statements of the item.</value>
        public override string StatementsNoErrors
        {
            get { return null; }
        }
        /// <summary>
        /// The statements of the item as a string without any implicit code, if any (empty string otherwise).
        /// </summary>
        /// <value>The statements of the item.</value>
        public override string FullStatementsNotImplicit
        {
            get { return null; }
        }
        /// <summary>
        /// Returns the code in the pragma-section as a string (empty string otherwise).
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override string PragmaStatements
        {
            get { return null; }
        }
        /// <summary>
        /// Returns the code in the pragma-section. Returns <c>null</c> otherwise.
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// Returns <c>true</c> if the item has an execution order.
        /// </summary>
        /// <value><c>true</c> if the item has an execution order, otherwise <c>false</c>.</value>
        public override bool HasExecutionOrder
        {
            get { return false; }
        }
        /// <summary>
        /// The expression at the given index in the item.
        /// </summary>
        /// <param name="nIndex">The index of the expression.</param>
        /// <returns>The expression at the given index in the item.</returns>
        public override string GetExpression(int nIndex)
        {
            return null;
        }
        /// <summary>
        /// Gets the expression at the given index in the element. If no expression at index <paramref name="index"/> exists returns <c>null</c>.
        /// </summary>
        /// <param name="index">The index of the expression.</param>
        /// <returns>The expression at the given index in the element.</returns>
        public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
        {
            return null;
        }
        /// <summary>
        /// Checks if the expression for the pin at the given index is an implicit variable.
        /// </summary>
        /// <param name="index">The index of the pin.</param>
        /// <returns><c>true</c> if the expression for the pin is an implicit variable, otherwise false.</returns>
        public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
        {
            return false;
        }

        #endregion

        #region IInputAssistantClient

        /// <summary>
        /// A null visitor throws instead of being ignored.
        /// </summary>
        public override void Accept(ICFCItemVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        /// <summary>
        /// Returns an array of input assistant categories, which are related with this item (ItemType.None is permitted in the categories delivered).
        /// </summary>
        /// <returns>An array of input assistant categories, which are related with this item.</returns>
        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get { return null; }
        }

        #endregion // IInputAssistantClient
    }

    /// <summary>
    /// Base class for pins with a defined input value and an access mode.
    /// </summary>
    /// 
    public abstract class AbstractDefinedInputValuePin : AbstractCFCPin, ICFCDefinedInputValuePin
    {
        [DefaultSerialization("Access")]
        [StorageVersion("3.5.13.0")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        [StorageDefaultValue(ProcessValueAccess.Full)]
        protected ProcessValueAccess _access;

        [DefaultSerialization("ProcessValue")]
        [StorageVersion("3.5.13.0")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        [StorageDefaultValue("")]
        protected string _stProcessValue = String.Empty;

        /// <summary>
        /// True for any non-empty stored name, even when no variable of that name resolves.
        /// </summary>
        public bool HasDefinedInputValue
        {
            get
            {
                return !string.IsNullOrEmpty(_stProcessValue);
            }
        }

        /// <summary>
        /// Looked up through ProcessValueService on every access and not cached. Item1 is the
        /// variable and Item2 its signature; the result is null when nothing resolves.
        /// </summary>
        private Tuple<IVariable, ISignature> ProcessValueVariable
        {
            get { return ProcessValueService.GetProcessVariable(Object, this); }
        }

        /// <summary>
        /// Resolves afresh on every call and returns the variable's original-cased name with its
        /// signature, or null.
        /// </summary>
        public Tuple<string, ISignature> ProcessValueWithoutCache
        {
            get
            {
                Tuple<IVariable, ISignature> processVariable = ProcessValueVariable;
                if (processVariable != null)
                {
                    return new Tuple<string, ISignature>(processVariable.Item1.OrgName, processVariable.Item2);
                }
                return null;
            }
        }

        public string DefinedInputValue
        {
            // A getter with a side effect. When a variable resolves and its name differs from the
            // stored one only in letter case (the comparison ignores case), the stored value is
            // replaced with the variable's current spelling. A value that differs by more than
            // case is kept. Each access performs up to three lookups.
            get
            {
                // if an IVariable exists -> update _stProcessValue in case that the casing of an refactored variable changed
                // see MANTIS 0003679: Diagram: Input of a block with an item that was renamed does not work 
                if (ProcessValueVariable != null && ProcessValueVariable.Item1.OrgName.Equals(_stProcessValue, StringComparison.InvariantCultureIgnoreCase))
                    _stProcessValue = ProcessValueVariable.Item1.OrgName;
                return _stProcessValue;
            }
            // Stored as given without validation; null makes HasDefinedInputValue false.
            set { _stProcessValue = value; }
        }
        public ProcessValueAccess Access
        {
            get { return _access; }
            // Plain field access. Unlike Negated, changing this raises no item-changed event.
            set { _access = value; }
        }
    }

    //{C994F6E0-311A-4a1c-BC38-75FE34892406}
    [TypeGuid("{C994F6E0-311A-4a1c-BC38-75FE34892406}")]
    [StorageVersion("3.3.0.0")]
    public class CFCInputPin : AbstractDefinedInputValuePin, ICFCExtensiblePin
    {
        [DefaultSerialization("IsExtensiblePin")]
        [StorageVersion("3.5.8.0")]
        [StorageDefaultValue(false)]
        [DefaultDuplication(DuplicationMethod.Simple)]
        protected bool _bExtensiblePin;

        public override PinDirection Direction
        {
            get { return PinDirection.Input; }
        }

        public override bool HasSetReset
        {
            get { return false; }
        }

        public bool IsExtensiblePin
        {
            get { return _bExtensiblePin; }
            // Set without an item-changed event.
            set { _bExtensiblePin = value; }
        }
    }

    //{5C3476A8-05C5-430e-861C-9CFA51D68CA8}
    /// <summary>
    /// Implementation of the ICFCInputPin interface. This is a pin with an set/reset flag
    /// </summary>
    [TypeGuid("{5C3476A8-05C5-430e-861C-9CFA51D68CA8}")]
    [StorageVersion("3.3.0.0")]
    public class CFCInputPinWithSetReset : AbstractDefinedInputValuePin
    {
        public override PinDirection Direction
        {
            get { return PinDirection.Input; }
        }

        public override bool HasSetReset
        {
            get { return true; }
        }
    }

    //{65582D84-CF18-4ca0-BE59-BF5A3D00B8F8}
    /// <summary>
    /// Implementation of the ICFCOutputPin interface.
    /// </summary>
    [TypeGuid("{65582D84-CF18-4ca0-BE59-BF5A3D00B8F8}")]
    [StorageVersion("3.3.0.0")]
    public class CFCOutputPin : AbstractCFCPin
    {
        public override PinDirection Direction
        {
            get { return PinDirection.Output; }
        }
        public override bool HasSetReset
        {
            get { return false; }
        }
    }

    //{1570565E-4CD5-490e-9211-F9985790D5DB}
    /// <summary>
    /// Implementation of the ICFCInOutPin interface.
    /// This is a pin with an initial value.
    /// </summary>
    [TypeGuid("{1570565E-4CD5-490e-9211-F9985790D5DB}")]
    [StorageVersion("3.3.0.0")]
    public class CFCInOutPin : AbstractDefinedInputValuePin
    {
        public override PinDirection Direction
        {
            get { return PinDirection.InOut; }
        }

        public override bool HasSetReset
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Implementation of an item containing text. This is used for elements containing a single
    /// text as for example action blocks, comments or return texts.
    /// </summary>
    [DebuggerDisplay("ICFCText: {Text}")]
    public abstract class AbstractCFCText : AbstractCFCItem, ICFCText
    {
        //***************************************************************************
        #region ICFCText

        /// <summary>
        /// Returns if the text is modifiable or not.
        /// </summary>
        /// <value>True if modifiable, false otherwise.</value>
        public abstract bool Modifiable { get; set; }

        /// <summary>
        /// The text of the element.
        /// </summary>
        /// <value>The text.</value>
        public abstract string Text { get; set; }

        #endregion // ICFCText

        //***************************************************************************
        #region ILanguageModel

        /// <summary>
        /// The statements of the text as a string. Always <c>null</c>.
        /// </summary>
        /// <value>The statements of the text.</value>
        public override string Statements
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the statement of the item. Always <c>null</c>.
        /// </summary>
        /// <returns>The statements of the item.</returns>
        public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// The statements of the text as a string without any error corrections/completions. Always <c>null</c>.
        /// </summary>
        /// <value>The statements of the text.</value>
        public override string StatementsNoErrors
        {
            get { return null; }
        }
        /// <summary>
        /// The statements of the text as a string without any implicit code. Always <c>null</c>.
        /// </summary>
        /// <value>The statements of the text.</value>
        public override string FullStatementsNotImplicit
        {
            get { return null; }
        }
        /// <summary>
        /// Returns the code in the pragma-section as a string (empty string otherwise).
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override string PragmaStatements
        {
            get { return null; }
        }
        /// <summary>
        /// Returns the code in the pragma-section. Returns <c>null</c> otherwise.
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// Returns <c>true</c> if the item has an execution order.
        /// </summary>
        /// <value><c>true</c> if the item has an execution order, otherwise <c>false</c>.</value>
        public override bool HasExecutionOrder
        {
            get { return false; }
        }
        /// <summary>
        /// The expression at the given index in the text. Always <c>null</c>.
        /// </summary>
        /// <param name="nIndex">The index of the expression.</param>
        /// <returns>The expression at the given index in the text item.</returns>
        public override string GetExpression(int nIndex)
        {
            return null;
        }
        /// <summary>
        /// Gets the expression at the given index in the element. If no expression at index <paramref name="index"/> exists returns <c>null</c>.
        /// </summary>
        /// <param name="index">The index of the expression.</param>
        /// <returns>The expression at the given index in the element.</returns>
        public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
        {
            return null;
        }
        /// <summary>
        /// Checks if the expression for the pin at the given index is an implicit variable.
        /// </summary>
        /// <param name="index">The index of the results pin.</param>
        /// <returns><c>true</c> if the expression for the pin is an implicit variable, otherwise false.</returns>
        public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
        {
            return false;
        }
        /// <summary>
        /// The declarations of the item as a string, if any (empty string otherwise).
        /// </summary>
        /// <value>The declarations of the item.</value>
        public override string Declarations
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the declarations for the item. If item has no declarations it returns <c>null</c>.
        /// </summary>
        /// <returns>The declarations for the item.</returns>
        public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder )
        {
            return null;
        }
        /// <summary>
        /// Returns the content quietly as a string.
        /// To be used for intellisense to compare FB decl pin with expressions.
        /// </summary>
        /// <param name="nOffset">The offset of the text part, or 0 if the whole text is requested.</param>
        /// <param name="nLength">The length of the text part, or 0 if the whole text is requested.</param>
        /// <param name="bWord"><c>true</c> if a word is to be scanned.</param>
        /// <returns>The content as a string.</returns>
        public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
        {
            if (nLength == 0)
            {
                if (bWord)
                {
                    // FindWordStart and FindWordEnd on "abc def" with offset 5 would give 4 and 7.
                    // The returned word is "def", with nOffset set to 4 and nLength set to 3.
                    int nStart = Utilities.TextUtilities.FindWordStart(Text, nOffset, null);
                    int nEnd = Utilities.TextUtilities.FindWordEnd(Text, nOffset, null);
                    // nOffset is a short, so the word start is cast down. Texts longer than
                    // short.MaxValue cannot report their offset correctly.
                    nOffset = (short)nStart;
                    nLength = nEnd - nStart;
                    return Text.Substring(nOffset, nLength);
                }
                else
                {
                    nOffset = 0;
                    nLength = Text.Length;
                    return Text;
                }
            }
            else
                if (nLength > Text.Length)
                    return Text;
                else
                    return Text.Substring(nOffset, nLength);
        }

        #endregion // ILanguageModel

        #region Visitor this call

        public override void Accept(ICFCItemVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }
        #endregion
    }

    /// <summary>
    /// Implementation of an item containing text. This is used for elements containing a single
    /// text as for example action blocks, comments or return texts.
    /// </summary>
    /// 
    [TypeGuid("{72F2B13F-5349-4a8a-BBE6-2BCCF3F42179}")]
    [StorageVersion("3.3.0.0")]
    public class CFCText : AbstractCFCText, ICFCText
    {
        //***************************************************************************
        #region Members
        [DefaultSerialization("Text")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        private string _stText = String.Empty;
        /// <summary>
        /// Defaults to true, so a new text accepts edits until it is locked.
        /// </summary>
        [DefaultSerialization("Modifiable")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        private bool _bModifiable = true;

        #endregion //Members
        //***************************************************************************
        #region ICFCText

        /// <summary>
        /// Returns if the text is modifiable or not.  (Default = true.)
        /// </summary>
        /// <value>True if modifiable, false otherwise.</value>
        public override bool Modifiable
        {
            get { return _bModifiable; }
            set { _bModifiable = value; }
        }

        /// <summary>
        /// The text of the element.
        /// </summary>
        /// <value>The text.</value>
        public override string Text
        {
            set
            {
                // A null text throws; use String.Empty to clear the text.
                if (value == null)
                    throw new ArgumentNullException();
                // When Modifiable is false, new values are dropped silently without an event or
                // exception. This also holds when loading or duplicating goes through this setter.
                if (value != _stText && _bModifiable)
                {
                    string stOld = _stText;
                    _stText = value;
                    OnItemChanged(new CFCItemChangedEventArgs(this, "Text", stOld, _stText));
                }
            }
            get { return _stText; }
        }

        #endregion // ICFCText

        public CFCText()
        {
        }
        #region IInputAssistantClient

        /// <summary>
        /// Returns an array of input assistant categories, which are related with this item (ItemType.None is permitted in the categories delivered).
        /// An element control application may swich the complete input assistant OFF by inserting here ItemType.None.
        /// If this is deleted, two requeries are made - one for directly related categories and one for type-based categories.
        /// </summary>
        /// <value>An array of input assistant categories, which are related with this item.</value>
        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get
            {
                // Asks the owning element for categories, because only the element knows what fits
                // the text. Texts not owned by an AbstractCFCElement return null.
                if (Owner is AbstractCFCElement)
                    return ((AbstractCFCElement)Owner).GetInputAssistantCategoriesForText(this);
                else
                    return null;
            }
        }

        #endregion // IInputAssistantClient
    }

    /// <summary>
    /// A fixed RETURN text. Both setters ignore writes, so "RETURN" and Modifiable = false cannot
    /// be changed.
    /// </summary>
    [TypeGuid("{FFF1E223-4C07-403a-8F65-EE9035C0AD4D}")]
    [StorageVersion("3.3.0.0")]
    public class CFCReturnText : AbstractCFCText, ICFCText
    {
        //***************************************************************************
        #region ICFCText

        /// <summary>
        /// Returns if the text is modifiable or not. Always false.
        /// </summary>
        /// <value>True if modifiable, false otherwise.</value>
        public override bool Modifiable
        {
            set { }
            get { return false; }
        }

        /// <summary>
        /// The text of the element. Always "RETURN".
        /// </summary>
        /// <value>The text.</value>
        public override string Text
        {
            set { }
            get { return "RETURN"; }
        }

        #endregion // ICFCText

        //***************************************************************************
        #region IInputAssistantClient

        /// <summary>
        /// Returns an array of input assistant categories, which are related with this item (ItemType.None is permitted in the categories delivered).
        /// </summary>
        /// <returns>An array of input assistant categories, which are related with this item.</returns>
        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get { return null; }
        }

        #endregion // IInputAssistantClient

    }
    /// <summary>
    /// A connection stores only the ids of its two pins and resolves the pins on each access. The
    /// pins can be replaced or removed without the connection being updated, which is why the
    /// getters may return null.
    /// </summary>
    [TypeGuid("{5AE2E111-ECFF-4a21-B647-2D4DA63F8DB7}")]
    [StorageVersion("3.3.0.0")]
    /// <summary>
    /// Implementation of ICFCConnection.
    /// </summary>
    [DebuggerDisplay("Connection. Id = {Id}, SourcePinId = {SourcePinId}, DestinationPinId = {DestinationPinId}")]
    public class CFCConnection : AbstractCFCItem, ICFCConnection
    {
        //***************************************************************************
        #region Members

        /// <summary>
        /// Id of the source pin of the connection. 
        /// </summary>
        [DefaultSerialization("SourcePinId")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        private long _nSourcePinId;
        /// <summary>
        /// Id of the destination pin of the connection.
        /// </summary>
        [DefaultSerialization("DestPinId")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Simple)]
        private long _nDestPinId;

        #endregion

        /// <summary>
        /// Returns or sets the destination pin of the connection.
        /// </summary>
        /// <value>The destination pin.</value>
        public ICFCPin DestinationPin
        {
            // The comparison is against the resolved pin, not the id. A dangling id resolves to
            // null, so setting null on it raises no event and keeps the old id.
            set
            {
                if (value != DestinationPin)
                {
                    ICFCPin pinOld = DestinationPin;
                    // A null pin is stored as id -1. The getter then returns null as long as no
                    // item has id -1.
                    _nDestPinId = (value != null) ? value.Id : -1;
                    OnItemChanged(new CFCItemChangedEventArgs(this, "DestinationPin", pinOld, value));
                }
            }
            get
            {
                // Returns null while the connection is not attached to an implementation object,
                // for example before it is inserted.
                ICFCImplementationObject implObj = Object;
                if (implObj == null)
                    return null;
                // Find is followed by an "as" cast, so an id that now names something other than a
                // pin reads as null.
                return implObj.Find(_nDestPinId) as ICFCPin;
            }
        }
        /// <summary>
        /// Returns or sets the source pin of the connection.
        /// </summary>
        /// <value>The source pin.</value>
        public ICFCPin SourcePin
        {
            set
            {
                if (value != SourcePin)
                {
                    ICFCPin pinOld = SourcePin;
                    // Same rules as DestinationPin, with -1 standing for "no source".
                    _nSourcePinId = (value != null) ? value.Id : -1;
                    OnItemChanged(new CFCItemChangedEventArgs(this, "SourcePin", pinOld, value));
                }
            }
            get
            {
                ICFCImplementationObject implObj = Object;
                if (implObj == null)
                    return null;
                return implObj.Find(_nSourcePinId) as ICFCPin;
            }
        }
        /// <summary>
        /// The id of the source pin of the connection.
        /// </summary>
        /// <value>The id of the source pin.</value>
        public long SourcePinId
        {
            // The raw stored id, available even when the pin no longer resolves.
            get { return _nSourcePinId; }
        }
        /// <summary>
        /// The id of the destination pin of the connection.
        /// </summary>
        /// <value>The id of the destination pin.</value>
        public long DestinationPinId
        {
            get { return _nDestPinId; }
        }

        public override void Accept(ICFCItemVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        //***************************************************************************
        #region ILanguageModel

        /// <summary>
        /// The declarations of the connection as a string. Always <c>null</c>.
        /// </summary>
        /// <value>The declarations of the connection.</value>
        public override string Declarations
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the declarations for the item. If item has no declarations it returns <c>null</c>.
        /// </summary>
        /// <returns>The declarations for the item.</returns>
        public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// The statements of the connection as a string. Always <c>null</c>.
        /// </summary>
        /// <value>The statements of the connection.</value>
        public override string Statements
        {
            get { return null; }
        }
        /// <summary>
        /// Gets the statement of the item. If item has no statement it returns <c>null</c>.
        /// </summary>
        /// <returns>The statements of the item.</returns>
        public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// The statements of the connection as a string without any error corrections/completions. Always <c>null</c>.
        /// </summary>
        /// <value>The statements of the connection.</value>
        public override string StatementsNoErrors
        {
            get { return null; }
        }
        /// <summary>
        /// The statements without any implicit code of the element owning the source pin, if any (<c>null</c> otherwise).
        /// </summary>
        /// <value>The statements of the source pin's element.</value>
        public override string FullStatementsNotImplicit
        {
            get
            {
                // Forwards to the element that owns the source pin, but only when that pin is one
                // of the element's outputs. A source pin on an input list, or an element that is
                // not an ICFCItem5, gives null.
                ICFCPin pin = SourcePin;
                ICFCElement elem = null;
                string stStatements = null;
                if (pin != null && pin.OwningList != null)
                    elem = pin.OwningList.Owner as ICFCElement;
                if (elem != null && elem.Outputs != null)
                {
                    for (int n = 0; n < elem.Outputs.Count; n++)
                    {
                        // The loop does not stop at the first match. Since all matches assign the
                        // same value, the result is unchanged.
                        if (elem.Outputs[n] == pin)
                            stStatements = (elem is ICFCItem5) ? ((ICFCItem5)elem).FullStatementsNotImplicit : null;
                    }
                }
                return stStatements;
            }
        }
        /// <summary>
        /// Returns the code in the pragma-section as a string. Always <c>null</c>.
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override string PragmaStatements
        {
            get { return null; }
        }
        /// <summary>
        /// Returns the code in the pragma-section. Always <c>null</c>.
        /// </summary>
        /// <value>The code in the pragma-section.</value>
        public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
        {
            return null;
        }
        /// <summary>
        /// Returns <c>true</c> if the item has an execution order.
        /// </summary>
        /// <value><c>true</c> if the item has an execution order, otherwise <c>false</c>.</value>
        public override bool HasExecutionOrder
        {
            get { return false; }
        }
        /// <summary>
        /// Returns the content quietly as a string. Always <c>null</c>.
        /// </summary>
        /// <param name="nOffset">The offset of the text part, or 0 if the whole text is requested.</param>
        /// <param name="nLength">The length of the text part, or 0 if the whole text is requested.</param>
        /// <param name="bWord"><c>true</c> if a word is to be scanned.</param>
        /// <returns>The content as a string.</returns>
        public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
        {
            return null;
        }
        /// <summary>
        /// Returns the string of the source pin, which has delivered the connected output variable.
        /// After having an intensive look on the operator-FBD-connection mechanism we have come to the conclusion:
        /// .------.
        /// first.Q0 ---2-->( ) second.Q0
        /// |      |
        /// third.Q1 --1-->[+]   |
        /// '------'
        /// The htm-doc. expects the "2" to be the first choosed operator, making "second.Q0" = "third.Q1 + first.Q0"
        /// That means, that operator1 ist not [+](part of the FB or box element, making GetExpression... ),
        /// instead it is the connection from the source pin ("first.Q0") TO the box element operator pin ("operator1").
        /// So, we pass the string of the source-pins element.
        /// </summary>
        /// <param name="nIndex">Should be 0. If 0, we have delivered an (connected) operator, we pass our source pins element's string, 
        ///     if not, we should deliver a element operator pin, for example if deliever a call for an FBD (Box), and we pass the operator pin's string.</param>
        /// <returns>The source pin's element's string.</returns>
        public override string GetExpression(int nIndex)
        {
            // Only index 0 is served: the expression of the output feeding this connection. All
            // other indexes return null.
            if (nIndex == 0)
            {
                ICFCPin pin = SourcePin;
                ICFCElement elem = null;
                if (pin != null && pin.OwningList != null)
                    elem = pin.OwningList.Owner as ICFCElement;
                if (elem != null && elem.Outputs != null)
                {
                    for (int n = 0; n < elem.Outputs.Count; n++)
                    {
                        if (elem.Outputs[n] == pin) 
                        {
                            // The element is asked by output position n, not by pin id. The order
                            // of elem.Outputs must therefore match the element's expression
                            // indexes.
                            string stExp = elem.GetExpression(n);
                            // A "{p <destination pin id>}" prefix is added once. Expressions that
                            // already start with "{p" pass through unchanged, so a chain of
                            // connections does not stack prefixes.
                            if (stExp != null && !stExp.StartsWith("{p"))
                            {
                                // The prefix is added only when the compiler version is at least
                                // 3.5.4.0. With older compilers the bare expression is returned.
                                // For example, destination id 42 and expression "x" give "{p
                                // 42}x".
                                if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 4, 0))
                                    return "{p " + this.DestinationPinId.ToString() + "}" + stExp;
                            }
                            // A null expression is returned as null.
                            return stExp;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the expression at the given index in the element. If no expression at index <paramref name="index"/> exists returns <c>null</c>.
        /// </summary>
        /// <param name="index">The index of the expression.</param>
        /// <returns>The expression at the given index in the element.</returns>
        public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
        {
            if (index == 0)
            {
                ICFCPin pin = SourcePin;
                ICFCElement elem = null;
                if (pin != null && pin.OwningList != null)
                    elem = pin.OwningList.Owner as ICFCElement;
                if (elem != null && elem.Outputs != null)
                {
                    for (int n = 0; n < elem.Outputs.Count; n++)
                    {
                        if (elem.Outputs[n] == pin)
                        {
                            // Same lookup as the string overload, but the builder produces the
                            // expression and no "{p ...}" prefix is added here.
                            return builder.GetExpressionForItem(elem, n);
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Checks if the expression for the pin at the given index is an implicit variable.
        /// </summary>
        /// <param name="index">The index of the expression.</param>
        /// <returns><c>true</c> if the expression for the pin is an implicit variable, otherwise false.</returns>
        public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
        {
            if (index == 0)
            {
                ICFCPin pin = SourcePin;
                ICFCElement elem = null;
                if (pin != null && pin.OwningList != null)
                    elem = pin.OwningList.Owner as ICFCElement;
                if (elem != null && elem.Outputs != null)
                {
                    for (int n = 0; n < elem.Outputs.Count; n++)
                    {
                        if (elem.Outputs[n] == pin)
                        {
                            // Index 0 only; any other index, or a source pin that does not
                            // resolve, returns false.
                            return builder.IsExpressionForItemAnImplicitVariable(elem, n);
                        }
                    }
                }
            }
            return false;
        }

        #endregion // ILanguageModel

        #region IInputAssistantClient

        /// <summary>
        /// Returns an array of input assistant categories, which are related with this item (ItemType.None is permitted in the categories delivered).
        /// </summary>
        /// <returns>An array of input assistant categories, which are related with this item.</returns>
        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get { return null; }
        }
        #endregion // IInputAssistantClient

        #region ICFCConnection
        /// <summary>
        /// Returns the text of the pin given by the pin index from the <c>GetExpression</c> call.
        /// </summary>
        /// <param name="nIndex">Should be 0. If 0, we have delivered an (connected) operator, otherwise it should be the boxelement's operator pin index.</param>
        /// <param name="bQualified">Should the text be qualified with the box element name. For instance in KOP.</param>
        /// <returns>The text of the pin given by the delivery of the expression.</returns>
        public string GetTextAt(int nIndex, bool bQualified)
        {
            // to understand: read comment for GetExpression()!
            if (nIndex == 0)
            {
                // The source pin is matched among the owner's outputs with the same index rules as
                // GetExpression, so this returns the text for what GetExpression(0) delivers.
                ICFCPin pin = SourcePin;
                ICFCElement elem = null;
                if (pin != null && pin.OwningList != null)
                    elem = pin.OwningList.Owner as ICFCElement;
                if (elem != null && elem.Outputs != null)
                {
                    for (int n = 0; n < elem.Outputs.Count; n++)
                    {
                        ICFCPin pinChild = elem.Outputs[n] as ICFCPin;
                        // Reference equality on the resolved pin. A connection whose source id no
                        // longer resolves gives null instead of a text.
                        if (pinChild != null && pinChild == pin)
                        {
                            if (bQualified)
                            {
                                // Qualified names depend on the kind of call: Prg and Property use
                                // the box name, FB uses the instance, as GetExpression reads them,
                                // and other calls use the bare pin text. For example, an FB box
                                // with instance "first" and pin text "Q0" gives "first.Q0".
                                if (elem is CFCBoxElement)
                                {
                                    CFCBoxElement boxElement = elem as CFCBoxElement;
                                    switch (boxElement.KindOfCall)
                                    {
                                        case KindOfCall.Prg:
                                        case KindOfCall.Property:
                                            // The null-conditional means a pin without text yields
                                            // "first." with the name part only, not an exception.
                                            return boxElement.Name + "." + Common.GetTextForPin(pinChild)?.Text;
                                        case KindOfCall.FB:
                                            return boxElement.Instance + "." + Common.GetTextForPin(pinChild)?.Text;
                                        default:
                                            return Common.GetTextForPin(pinChild)?.Text;
                                    }
                                }
                                else if (elem is CFCComposerElement)
                                {
                                    // fix CR6131
                                    return elem.GetExpression(nIndex);
                                }
                                else
                                    return Common.GetTextForPin(pinChild)?.Text;
                            }
                            else
                                return Common.GetTextForPin(pinChild)?.Text;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the text of the pin given by the pin index from the <c>GetExpression</c> call.
        /// </summary>
        /// <param name="nIndex">Should be 0. If 0, we have delivered an (connected) operator, otherwise it should be the boxelement's operator pin index.</param>
        /// <returns>The text of the pin given by the delivery of the expression.</returns>
        internal string GetTextAt(int nIndex)
        {
            // The internal shortcut always asks for the unqualified text.
            return GetTextAt(nIndex, false);
        }
        #endregion
    }
}
#endregion
