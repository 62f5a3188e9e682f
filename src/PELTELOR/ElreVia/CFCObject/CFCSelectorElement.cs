using System;

using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Diagram element that splits a structured value: each output reads one member of the value
	/// connected to the single input; the first text holds the type name.
	/// </summary>
	[TypeGuidAttribute("{F7F87748-4E00-446f-A611-911D09BA7BCC}")]
	[StorageVersion("3.3.0.0")]
	public class CFCSelectorElement
		: AbstractCFCElement
	{
		/// <summary>
		/// Each list is owned by this element; the serialization setters below refuse lists that
		/// already have an owner, and _inputs holds the single pin reached through Input.
		/// </summary>
		private ICFCItemList _inputs;
		private ICFCItemList _outputs;
		private ICFCItemList _texts;

		#region --- Construction
		public CFCSelectorElement()
		{
			_inputs = new CFCItemList();
			_inputs.Owner = this;
			_outputs = new CFCItemList();
			_outputs.Owner = this;
			_texts = new CFCItemList();
			_texts.Owner = this;
			// The input pin and the type name text are created together so Texts[0] and Inputs[0]
			// always exist after construction.
			Input = new CFCInputPin();
			CFCText text = new CFCText();
			text.Modifiable = true;
			_texts.Add(text);
		}
		#endregion
	
		#region --- AbstractCFCItem members
		/// <summary>
		/// Minimum and maximum are both 1, so the element always has exactly one input; outputs
		/// range from zero upward, one per member text.
		/// </summary>
		public override int MinInputPinCount
		{
			get { return 1; }
		}

		public override int MaxInputPinCount
		{
			get { return 1;  }
		}

		public override int MinOutputPinCount
		{
			get { return 0; }
		}

		public override int MaxOutputPinCount
		{
			get { return Int32.MaxValue; }
		}

		public override bool HasEnEno
		{
			get { return false; }
		}

		/// <summary>
		/// The setter ignores its value because HasEnEno is false, so EnEno always reads false.
		/// </summary>
		public override bool EnEno
		{
			get { return false;  }
			set { }
		}

		public override KindOfCall KindOfCall
		{
			get { return KindOfCall.Function;  }
			set { }
		}
		
		public override ICFCItemList Inputs
		{
			get { return _inputs;  }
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

		public override string GetContentString(
			ref short nOffset,
			ref int nLength,
			bool bWord)
		{
			// The editable content is the type name in Texts[0]; member texts are not offered
			// here.
			ICFCText spText = _texts[0] as ICFCText;
			if (spText != null)
			{
				string strCtx = spText.Text;
				if (nLength == 0)
				{
					if (bWord)
					{
						if (nOffset < strCtx.Length)
						{
							int nStart = TextUtilities.FindWordStart(strCtx, nOffset, null);
							int nEnd = TextUtilities.FindWordEnd(strCtx, nOffset, null);
							// The cast to short narrows the start offset; texts longer than
							// short.MaxValue would wrap.
							nOffset = (short)nStart;
							nLength = nEnd - nStart;
							return strCtx.Substring(nOffset, nLength);
						}
						else
							return null;
					}
					else
					{
						nOffset = 0;
						nLength = strCtx.Length;
						return strCtx;
					}
				}
				else
				{
					// Clamps the requested length to what remains after nOffset, e.g. offset 2 and
					// length 10 on a 6-character text give 4.
					nLength = Math.Min(nLength, strCtx.Length - nOffset);
					return strCtx.Substring(nOffset, nLength);
				}
			}
			return null;
		}

		/// <summary>
		/// No implicit variable is declared, unlike the composer, because each output is evaluated
		/// as an expression over the input.
		/// </summary>
		public override string Declarations
		{
			get { return null;  }
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
		{
			return null;
		}
		
		public override string Statements
		{
			get { return null; }
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IStatement GetStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		public override string StatementsNoErrors
		{
			get { return null; }
		}

		public override string FullStatementsNotImplicit
		{
			get { return null; }
		}

		public override string PragmaStatements
		{
			get
			{
				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 3, 1, 0))
				{
					LStringBuilder strBuilder = new LStringBuilder();
					// The assertion rejects an enum type named in Texts[0], with the
					// selector-specific message.
					strBuilder.AppendFormat("{0}{{assert(NOT isenumtype({1}), '{2}')}}", PositionPragma, Name, Strings.SelectorNotSupportedForEnums);

					// The negation and missing-input checks are added only from compiler 3.5.1.0.
					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
					{
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
						{
							if (Input.Negated && !ProcessValueService.HasProcessValue(Object, Name))
								strBuilder.Append(AbstractCFCItem.GetErrorPragma(Strings.CannotNegateTheInputOfASelector));
						}
						else
						{
							if (Input.Negated)
								strBuilder.Append(AbstractCFCItem.GetErrorPragma(Strings.CannotNegateTheInputOfASelector));
						}
						
						ICFCConnection connection = GetInputConnection(0);
						// A missing connection and a connection without an expression are both
						// reported as a missing input expression.
						if ((connection != null ? connection.GetExpression(0) : null) == null)
							strBuilder.Append(AbstractCFCItem.GetErrorPragma(Strings.ExpressionExpectedAtTheInputOfTheSelector));
					}

					return strBuilder.ToString();
				}
				return null;
			}
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
		{
			var statements = builder.CreateSequenceStatement();

			// An unknown type name yields only an error statement, skipping the enum and input
			// checks.
			if (builder.IsValidTypeSpecification(Name))
			{
				var notIsEnumTypes = builder.CreateNotIsEnumTypeAssertionStatement(Name, Strings.SelectorNotSupportedForEnums);
				statements.AddStatement(notIsEnumTypes);

				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
				{
					if (Input.Negated && !ProcessValueService.HasProcessValue(Object, Name))
					{
						var error = builder.CreateErrorStatement(Strings.CannotNegateTheInputOfASelector);
						statements.AddStatement(error);
					}
				}
				else
				{
					if (Input.Negated)
					{
						var error = builder.CreateErrorStatement(Strings.CannotNegateTheInputOfASelector);
						statements.AddStatement(error);
					}
				}

				ICFCConnection connection = GetInputConnection(0);
				var expression = builder.GetExpressionForItem(connection, 0);
				// A null expression adds the missing-input error, after any enum assertion and
				// negation error already added.
				if (expression == null)
				{
					var error = builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheSelector);
					statements.AddStatement(error);
				}
			}
			else
			{
				string error = String.Format(Strings.UnknownTypeForSelector, Name);
				var statement = builder.CreateErrorStatement(error);
				statements.AddStatement(statement);
			}

			return statements;
		}
		
		public override bool HasExecutionOrder
		{
			// No execution order is needed because each reader evaluates the member access itself.
			get { return false; }
		}
		#endregion

		#region --- General methods
		string Name
		{
			get
			{
				// Null when the text list is empty; the constructor adds a text, but a list set
				// through TheTexts may have none.
				if (Texts.Count > 0)
					return ((ICFCText)Texts[0]).Text;
				return null;
			}
		}

		/// <summary>
		/// Builds "input.member" for output nIndex, e.g. input x and member text a give "x.a", or
		/// "NOT(x.a)" for a negated output.
		/// </summary>
		public override string GetExpression(int nIndex)
		{
			ICFCConnection connection = GetInputConnection(0);
			string expression = (connection != null) ? connection.GetExpression(0) : null;
			if (expression != null)
			{
				bool hasProcessValue = ProcessValueService.HasProcessValue(Object, Name);

				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0) && hasProcessValue)
				{
					string ret = expression + "." + GetOutputText(nIndex);

					if (Input.Negated)
						ret = "NOT(" + ret + ")";

					// The connection is non-null here because expression was taken from it.
					if (connection.SourcePin.Negated)
						ret = "NOT(" + ret + ")";

					if (GetOutput(nIndex).Negated)
						ret = "NOT(" + ret + ")";

					return ret;
				}
				else
				{
					if (Input.Negated)
						return AbstractCFCItem.GetErrorPragma(Strings.CannotNegateTheInputOfASelector);

					if (GetOutput(nIndex).Negated)
						return String.Format("NOT({0}.{1})", expression, GetOutputText(nIndex));
					else
						return String.Format("{0}.{1}", expression, GetOutputText(nIndex));
				}
			}
			else
				return AbstractCFCItem.GetErrorPragma(Strings.ExpressionExpectedAtTheInputOfTheSelector);
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
		{
			ICFCConnection connection = GetInputConnection(0);
			var expression = builder.GetExpressionForItem(connection, 0);
			if (expression == null)
				return builder.CreateExpression(AbstractCFCItem.GetErrorPragma(Strings.ExpressionExpectedAtTheInputOfTheSelector));

			bool hasProcessValue = ProcessValueService.HasProcessValue(Object, Name);

			// The negated-input check comes before the member access is built, so an error returns
			// early and skips all later wrapping.
			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
			{
				if (Input.Negated && !hasProcessValue)
					return builder.CreateExpression(AbstractCFCItem.GetErrorPragma(Strings.CannotNegateTheInputOfASelector));
			}
			else
			{
				if (Input.Negated)
					return builder.CreateExpression(AbstractCFCItem.GetErrorPragma(Strings.CannotNegateTheInputOfASelector));
			}

			// The member access is built from the input expression's text form.
			var ret = builder.CreateCompoAccessExpression(expression.ToString(), GetOutputText(index));

			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
			{
				if (Input.Negated)
					ret = builder.CreateNegatedExpression(ret);

				if (connection.SourcePin.Negated)
					ret = builder.CreateNegatedExpression(ret);
			}
			
			if (GetOutput(index).Negated)
				ret = builder.CreateNegatedExpression(ret);

			return ret;
		}

		/// <summary>
		/// Outputs are member-access expressions computed from the input, never implicit variables.
		/// </summary>
		public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
		{
			return false;
		}

		private IInputAssistantCategory[] GetInputAssistantCategories()
		{
			IInputAssistantCategory[] categories = new IInputAssistantCategory[1];
			// A single category of structured types; SkipIfOnlyOneCandidate is cleared so the list
			// is still shown when only one type matches.
			IStructuredTypesInputAssistantCategory category = APEnvironment.CreateStructuredTypesInputAssistantCategory();
			category.POUTypes = new Operator[] { Operator.Function, Operator.FunctionBlock };
			((IInputAssistantCategory2)category).SetFlag(CategoryFlags.SkipIfOnlyOneCandidate, false);
			categories[0] = category;
			return categories;
		}
		
		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get { return GetInputAssistantCategories(); }
		}

		public override IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));

			// Input assistance is offered only on the type name text; -1 is used when there are no
			// texts and never matches a real id.
			long nTypeNameTextId = Texts.Count > 0 ? Texts[0].Id : -1;
			if (text.Id != nTypeNameTextId)
				return null;

			return GetInputAssistantCategories();
		}
		#endregion

		#region --- Serialization / Duplication
		[DefaultSerialization("Input")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		ICFCPin Input
		{
			// Throws when no input pin exists; the constructor always adds one, and the setter
			// either adds the pin to an empty list or replaces pin 0.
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
		
		[DefaultSerialization("Outputs")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		ICFCItemList TheOutputs
		{
			get { return _outputs; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// Refusing an owned list keeps one list from being shared by two elements; the old
				// list is released before the new one is taken.
				if (value.Owner != null)
					throw new ArgumentException("The list is already owned by another object.");

				if (_outputs != null)
					_outputs.Owner = null;

				_outputs = value;
				_outputs.Owner = this;
			}
		}

		[DefaultSerialization("Texts")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		ICFCItemList TheTexts
		{
			get { return _texts; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (value.Owner != null)
					throw new ArgumentException("The list is already owned by another object.");

				if (_texts != null)
					_texts.Owner = null;

				_texts = value;
				_texts.Owner = this;
			}
		}
		#endregion

		#region --- General methods
		ICFCPin GetOutput(int nIndex)
		{
			// The cast assumes every output item is a pin; the index must lie within Outputs.
			return (ICFCPin)_outputs[nIndex];
		}

		string GetOutputText(int nIndex)
		{
			// Output i maps to Texts[i + 1] because Texts[0] holds the type name; indices beyond
			// the member texts give null.
			if (nIndex >= 0 && nIndex < Texts.Count - 1)
				return ((ICFCText)Texts[nIndex + 1]).Text;
			return null;
		}
		#endregion

		public static Guid TypeGuid
		{
			// Reads the GUID from the class attribute; the attribute is always present on this
			// class, so index 0 exists.
			get { return ((TypeGuidAttribute)typeof(CFCSelectorElement).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
		}
	}
}
