using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// CFC-Element-"Input": a variable or an expression whose value leaves through the one output pin.
	/// </summary>
	/// <remarks>
	/// The element generates no code of its own; the elements connected to its output read its
	/// text as their argument (<see cref="GetExpression(int)"/>).
	/// </remarks>
	[TypeGuid("{2E6B9C41-7D3A-4F58-B0C2-91A4E6D35F07}")]
	[StorageVersion("3.3.0.0")]
	public class CFCInputElement : AbstractCFCElement
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="CFCInputElement"/> class with one output
		/// pin and one empty text.
		/// </summary>
		public CFCInputElement()
			: base()
		{
			// The lists exist before Output and Text are assigned, because the setters write into them.
			_outputs = new CFCItemList();
			_outputs.Owner = this;
			_texts = new CFCItemList();
			_texts.Owner = this;
			Output = new CFCOutputPin();
			Text = new CFCText();
		}

		#endregion

		#region Properties

		public override int MinInputPinCount { get { return 0; } }

		public override int MaxInputPinCount { get { return 0; } }

		public override int MinOutputPinCount { get { return 1; } }

		public override int MaxOutputPinCount { get { return 1; } }

		public override bool HasEnEno { get { return false; } }

		public override bool EnEno { get { return false; } set { } }

		public override KindOfCall KindOfCall { get { return KindOfCall.Neutral; } set { } }

		public override ICFCItemList Inputs { get { return CFCItemList.Empty; } }

		public override ICFCItemList Outputs { get { return _outputs; } }

		public override ICFCItemList Texts { get { return _texts; } }

		public override ICFCItemList Parameters { get { return null; } }

		public override ICFCItemList Items { get { return null; } }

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
		/// No statements: the value is read where it is connected.
		/// </summary>
		public override string Statements { get { return null; } }

		public override IStatement GetStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		public override string StatementsNoErrors { get { return null; } }

		/// <summary>
		/// The expression of the output, as the sink connection mark gives it.
		/// </summary>
		public override string FullStatementsNotImplicit
		{
			get { return GetExpression(0); }
		}

		public override string PragmaStatements { get { return null; } }

		public override IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		/// <summary>
		/// An input is evaluated where it is used, so it has no execution order.
		/// </summary>
		public override bool HasExecutionOrder { get { return false; } }

		/// <summary>
		/// The text of the element, wrapped in NOT(...) when the output is negated; <c>null</c>
		/// for an empty text or another index.
		/// </summary>
		/// <param name="nIndex">Index of the output.</param>
		public override string GetExpression(int nIndex)
		{
			if (nIndex != 0 || string.IsNullOrWhiteSpace(Text.Text))
				return null;
			return Output.Negated ? "NOT(" + Text.Text + ")" : Text.Text;
		}

		/// <summary>
		/// The parsed text of the element, negated when the output is negated.
		/// </summary>
		public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
		{
			if (index != 0 || string.IsNullOrWhiteSpace(Text.Text))
				return null;
			IExpression expression = builder.CreateExpression(Text.Text);
			return Output.Negated ? builder.CreateNegatedExpression(expression) : expression;
		}

		public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
		{
			return false;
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

		[DefaultSerialization("Output")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private ICFCPin Output
		{
			get { return (ICFCPin)_outputs[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (_outputs.Count == 0)
					_outputs.Add(value);
				else
					_outputs[0] = value;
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

		#endregion

		private ICFCItemList _outputs;

		private ICFCItemList _texts;
	}
}
