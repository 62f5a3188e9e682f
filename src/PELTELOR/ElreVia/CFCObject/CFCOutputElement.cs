using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// CFC-Element-"Output": assigns the value at its one input pin to the variable in its text.
	/// </summary>
	/// <remarks>
	/// The input pin supports S, R and REF, so the statement is one of "x := e;", "x S= e;",
	/// "x R= e;" and "x REF= e;". When the value comes from an output of an element with EN/ENO,
	/// the assignment only runs while that element is enabled.
	/// </remarks>
	[TypeGuid("{8D9E2B78-3EFE-4fe4-8160-F3A7381DDD8F}")]
	[StorageVersion("3.3.0.0")]
	public class CFCOutputElement : AbstractCFCElement
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="CFCOutputElement"/> class with one input
		/// pin (with set/reset) and one empty text.
		/// </summary>
		public CFCOutputElement()
			: base()
		{
			// The lists exist before Input and Text are assigned, because the setters write into them.
			_inputs = new CFCItemList();
			_inputs.Owner = this;
			_texts = new CFCItemList();
			_texts.Owner = this;
			Input = new CFCInputPinWithSetReset();
			Text = new CFCText();
		}

		#endregion

		#region Properties

		public override int MinInputPinCount { get { return 1; } }

		public override int MaxInputPinCount { get { return 1; } }

		public override int MinOutputPinCount { get { return 0; } }

		public override int MaxOutputPinCount { get { return 0; } }

		public override bool HasEnEno { get { return false; } }

		public override bool EnEno { get { return false; } set { } }

		public override KindOfCall KindOfCall { get { return KindOfCall.AssignmentKind; } set { } }

		public override ICFCItemList Inputs { get { return _inputs; } }

		public override ICFCItemList Outputs { get { return CFCItemList.Empty; } }

		public override ICFCItemList Texts { get { return _texts; } }

		public override ICFCItemList Parameters { get { return null; } }

		public override ICFCItemList Items { get { return null; } }

		/// <summary>
		/// The variable the element assigns to.
		/// </summary>
		internal string Name
		{
			get { return Text.Text; }
		}

		#endregion

		#region Text output

		public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
		{
			return null;
		}

		#endregion

		#region Interface ILanguageModelElement

		public override string Declarations { get { return null; } }

		public override IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		/// <summary>
		/// The assignment as text, e.g. "{p 7}c := {p 5}PLC_PRG__ImpVar__4; ", or the error pragma.
		/// </summary>
		public override string Statements
		{
			get { return GetStatementText(); }
		}

		/// <summary>
		/// Returns the assignment of the input to the text variable.
		/// </summary>
		/// <param name="builder">Used to build the statement.</param>
		public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
		{
			string strError;
			ICFCConnection connection;
			if (!GetUniqueCFCConnection(0, out connection, out strError))
			{
				return builder.CreateErrorStatement(strError);
			}

			IExpression expInput = builder.GetExpressionForItem(connection, 0);
			if (expInput == null)
			{
				return builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheOutput, Name);
			}

			SetResetRef setResetRef = SetResetRef;
			if (setResetRef == SetResetRef.Ref && Input.Negated)
			{
				return builder.CreateErrorStatement(Strings.RefAssignNotSupported);
			}
			if (setResetRef == SetResetRef.Ref && builder.IsExpressionForItemAnImplicitVariable(connection, 0))
			{
				return builder.CreateErrorStatement(Strings.RefAssignNeedsLValue);
			}

			// insert structure value from pin
			ProcessValueAccess access = ProcessValueAccess.Read;
			if (builder is ICFCLanguageModelBuilder7)
			{
				IExpression expStructure = ((ICFCLanguageModelBuilder7)builder).GetStructureValueInputExpression(Input, expInput, out access);
				if (access == ProcessValueAccess.Value)
				{
					expInput = expStructure;
				}
			}

			if (Input.Negated) { expInput = builder.CreateNegatedExpression(expInput); }
			IStatement assignment = builder.CreateAssignmentStatement(builder.CreateExpression(GetTarget(access)), expInput, setResetRef, false);

			ICFCElement enabledSource = GetEnabledSource(connection);
			if (enabledSource != null)
			{
				return builder.CreateIfStatement(builder.GetExpressionForItem(enabledSource, 0), assignment);
			}
			return assignment;
		}

		public override string StatementsNoErrors { get { return null; } }

		public override string FullStatementsNotImplicit { get { return null; } }

		public override string PragmaStatements { get { return null; } }

		public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		/// <summary>
		/// Indicates that this element has an execution order.
		/// </summary>
		public override bool HasExecutionOrder { get { return true; } }

		/// <summary>
		/// An output has no outputs; returns <c>null</c>.
		/// </summary>
		public override string GetExpression(int nIndex)
		{
			return null;
		}

		public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
		{
			return null;
		}

		public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
		{
			return false;
		}

		/// <summary>
		/// Builds the text statement with its position pragma, or the error pragma.
		/// </summary>
		private string GetStatementText()
		{
			string strError;
			ICFCConnection connection;
			if (!GetUniqueCFCConnection(0, out connection, out strError))
			{
				return PositionPragma + GetErrorPragma(strError);
			}

			string strInput = (connection != null) ? connection.GetExpression(0) : null;

			// insert structure value from pin
			ProcessValueAccess access;
			string strStructureValue = Common.GetStructureValueInput(strInput, Input, out access);
			if (!string.IsNullOrEmpty(strStructureValue))
			{
				strInput = strStructureValue;
			}

			if (strInput == null)
			{
				return PositionPragma + GetErrorPragma(string.Format(Strings.ExpressionExpectedAtTheInputOfTheOutput, Name));
			}

			SetResetRef setResetRef = SetResetRef;
			if (setResetRef == SetResetRef.Ref && Input.Negated)
			{
				return PositionPragma + GetErrorPragma(Strings.RefAssignNotSupported);
			}

			string strOperator;
			switch (setResetRef)
			{
				case SetResetRef.Set:
					strOperator = " S= ";
					break;
				case SetResetRef.Reset:
					strOperator = " R= ";
					break;
				case SetResetRef.Ref:
					strOperator = " REF= ";
					break;
				default:
					strOperator = " := ";
					break;
			}

			string strStatement = GetTarget(access) + strOperator + (Input.Negated ? "NOT(" + strInput + ")" : strInput) + ";";

			ICFCElement enabledSource = GetEnabledSource(connection);
			if (enabledSource != null)
			{
				strStatement = "IF " + enabledSource.GetExpression(0) + " THEN " + strStatement + " END_IF";
			}

			return PositionPragma + strStatement + " ";
		}

		/// <summary>
		/// The variable to assign to; with reference access to a defined input value its member.
		/// </summary>
		private string GetTarget(ProcessValueAccess access)
		{
			ICFCDefinedInputValuePin pin = Input as ICFCDefinedInputValuePin;
			if (access == ProcessValueAccess.Reference && pin != null && pin.HasDefinedInputValue)
			{
				return Name + "." + pin.DefinedInputValue;
			}
			return Name;
		}

		/// <summary>
		/// The element feeding the input when it has EN/ENO switched on and the value is not its
		/// ENO: the assignment then depends on its enable.
		/// </summary>
		private static ICFCElement GetEnabledSource(ICFCConnection connection)
		{
			ICFCPin pin = (connection != null) ? connection.SourcePin : null;
			ICFCElement element = (pin != null && pin.OwningList != null) ? pin.OwningList.Owner as ICFCElement : null;
			if (element != null && element.HasEnEno && element.EnEno && element.Outputs.IndexOf(pin) != 0)
			{
				return element;
			}
			return null;
		}

		#endregion

		#region Interface IInputAssist

		/// <summary>
		/// The text names a variable, so the variables are offered.
		/// </summary>
		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get { return new IInputAssistantCategory[] { APEnvironment.CreateVariablesInputAssistantCategory() }; }
		}

		public override IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
		{
			return InputAssistantCategories;
		}

		#endregion

		#region Serialization properties

		[DefaultSerialization("Input")]
		[StorageVersion("3.3.0.0")]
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

		[DefaultSerialization("Text")]
		[StorageVersion("3.3.0.0")]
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

		private SetResetRef SetResetRef
		{
			get
			{
				if (Input is ICFCPin2)
					return ((ICFCPin2)Input).SetResetRef;
				return (SetResetRef)Input.SetReset;
			}
		}

		#endregion

		private ICFCItemList _inputs;

		private ICFCItemList _texts;
	}
}
