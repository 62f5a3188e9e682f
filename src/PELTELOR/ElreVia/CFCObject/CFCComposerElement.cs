/*
 * Models a composer block that fills the fields of a structured variable from its input pins and
 * exposes that variable as its single output. The texts list doubles as layout: entry i names the
 * field written by input pin i, and the entry at index Inputs.Count holds the type name.
 * Declarations emit a hidden implicit variable of that type, keyed by the output pin's id. The
 * statement members assign each connected input expression to its field of that variable, either
 * as text or through a language-model builder. Downstream items read the result through
 * GetExpression, which returns the variable itself.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuidAttribute("{A4751422-6E5B-4ae2-A4E0-8FFF1ADC15A8}")]
	[StorageVersion("3.3.0.0")]
	public class CFCComposerElement
		: AbstractCFCElement
	{
		private ICFCItemList _inputs;
		private ICFCItemList _outputs;
		private ICFCItemList _texts;

		#region --- Construction
		public CFCComposerElement()
		{
			// Each list gets this element as owner so the serialization setters below can detect
			// lists that are already owned elsewhere.
			_inputs = new CFCItemList();
			_inputs.Owner = this;
			_outputs = new CFCItemList();
			_outputs.Owner = this;
			_texts = new CFCItemList();
			_texts.Owner = this;
			Output = new CFCOutputPin();
			// With zero inputs, this first text sits at index Inputs.Count and so serves as the
			// type name read by Name.
			CFCText text = new CFCText();
			text.Modifiable = true;
			_texts.Add(text);
		}
		#endregion
	
		#region --- AbstractCFCItem members
		public override int MinInputPinCount
		{
			get { return 0; }
		}

		public override int MaxInputPinCount
		{
			get { return Int32.MaxValue; }
		}

		public override int MinOutputPinCount
		{
			get { return 1; }
		}

		public override int MaxOutputPinCount
		{
			get { return 1;  }
		}

		public override bool HasEnEno
		{
			get { return false; }
		}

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
			// The type-name text sits right after the per-input field texts, so its index equals
			// the input count.
			ICFCText spText = _texts[Inputs.Count] as ICFCText;
			if (spText != null)
			{
				string strCtx = spText.Text;
				// A zero length asks the method to choose the range itself: either the word around
				// nOffset or the whole text.
				if (nLength == 0)
				{
					if (bWord)
					{
						if (nOffset < strCtx.Length)
						{
							// For the text "MyStruct" with nOffset 3, the start and end bound the
							// word that contains offset 3, and the ref parameters are rewritten to
							// that range.
							int nStart = TextUtilities.FindWordStart(strCtx, nOffset, null);
							int nEnd = TextUtilities.FindWordEnd(strCtx, nOffset, null);
							nOffset = (short)nStart;
							nLength = nEnd - nStart;
							return strCtx.Substring(nOffset, nLength);
						}
						else
							return null;
					}
					else
					{
						// Without word mode, the whole text is returned and the ref range is
						// widened to cover it.
						nOffset = 0;
						nLength = strCtx.Length;
						return strCtx;
					}
				}
				else
				{
					// An explicit length is clamped to the text's end, so the text "MyStruct" with
					// nOffset 3 and nLength 10 gives a length of min(10, 8-3)=5 and returns
					// "truct".
					nLength = Math.Min(nLength, strCtx.Length - nOffset);
					return strCtx.Substring(nOffset, nLength);
				}
			}
			return null;
		}

		public override string Declarations
		{
			get
			{ 
				LStringBuilder strBuilder = new LStringBuilder();
				strBuilder.Append("VAR\r\n");
				strBuilder.Append("\t{implicit on}\r\n");
				strBuilder.AppendFormat("\t{{attribute 'hide'}} {0}: {1};\r\n", GetImplicitVariable(true), Name);
				strBuilder.Append("\t{implicit off}\r\n");
				strBuilder.Append("END_VAR");
				return strBuilder.ToString();
			}
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IStatement GetDeclarations(ICFCLanguageModelBuilder builder)
		{
			// Maps the output pin id to the variable name, so builders that support the newer
			// interface can relate the declaration to the pin. Older builders receive only the
			// names.
			var dictionary = new LDictionary<Int64, string>(1);
			dictionary.Add(Output.Id, GetImplicitVariable(true));
			if (builder is ICFCLanguageModelBuilder5)
				return (builder as ICFCLanguageModelBuilder5).CreateImplicitVariableDeclarations(dictionary, Name, null);
			else
				return builder.CreateImplicitVariableDeclarations(dictionary.Values, Name, null);
		}

		public override string Statements
		{
			get
			{
				LStringBuilder strBuilder = new LStringBuilder();

				strBuilder.Append(PositionPragma);

				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 3, 1, 0))
				{
					string composerNotSupportedForEnums;
					if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 2, 0) && APEnvironment.Engine.OEMCustomization.HasValue("CFCObject", "StringComposerNotSupportedForEnums"))
						composerNotSupportedForEnums = APEnvironment.Engine.OEMCustomization.GetStringValue("CFCObject", "StringComposerNotSupportedForEnums");
					else
						composerNotSupportedForEnums = Strings.ComposerNotSupportedForEnums;
					strBuilder.Append(String.Format("{{assert(NOT isenumtype({0}), '{1}')}}", Name, composerNotSupportedForEnums));
				}

				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
				{
					if (Output.Negated && !ProcessValueService.HasProcessValue(Object, Name))
					{
						strBuilder.Append(AbstractCFCItem.GetErrorPragma(Strings.CannotNegateTheOutputOfAComposer));
					}
				}
				else if (Output.Negated)
				{
					strBuilder.Append(AbstractCFCItem.GetErrorPragma(Strings.CannotNegateTheOutputOfAComposer));
				}

				// Unconnected inputs, and connections that give no expression, produce no
				// assignment. For variable x, field text "a" and a negated input with expression
				// "b", the output is "x.a := NOT(b); ".
				for (int i = 0; i < Inputs.Count; i++)
				{
					ICFCConnection connection = GetInputConnection(i);
					string expression = (connection != null) ? connection.GetExpression(0) : null;
					if (expression != null)
					{
						if (GetInput(i).Negated)
							strBuilder.AppendFormat("{0}.{1} := NOT({2}); ", GetImplicitVariable(false), GetInputText(i), expression);
						else
							strBuilder.AppendFormat("{0}.{1} := {2}; ", GetImplicitVariable(false), GetInputText(i), expression);
					}
				}

				return strBuilder.ToString();
			}
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IStatement GetStatements(ICFCLanguageModelBuilder builder)
		{
			var statements = builder.CreateSequenceStatement();

			// All checks and assignments depend on a known type name. Otherwise only an error
			// statement naming the type is produced.
			if (builder.IsValidTypeSpecification(Name))
			{
				string composerNotSupportedForEnums;
				if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 2, 0) && APEnvironment.Engine.OEMCustomization.HasValue("CFCObject", "StringComposerNotSupportedForEnums"))
					composerNotSupportedForEnums = APEnvironment.Engine.OEMCustomization.GetStringValue("CFCObject", "StringComposerNotSupportedForEnums");
				else
					composerNotSupportedForEnums = Strings.ComposerNotSupportedForEnums;
				var notIsEnumTypes = builder.CreateNotIsEnumTypeAssertionStatement(Name, composerNotSupportedForEnums);
				statements.AddStatement(notIsEnumTypes);

				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
				{
					if (Output.Negated && !ProcessValueService.HasProcessValue(Object, Name))
					{
						var error = builder.CreateErrorStatement(Strings.CannotNegateTheOutputOfAComposer);
						statements.AddStatement(error);
					}
				}
				else if (Output.Negated)
				{
					var error = builder.CreateErrorStatement(Strings.CannotNegateTheOutputOfAComposer);
					statements.AddStatement(error);
				}

				for (int i = 0; i < Inputs.Count; i++)
				{
					ICFCConnection connection = GetInputConnection(i);
					// The builder receives the connection even when it is null and decides whether
					// an expression exists.
					var expression = builder.GetExpressionForItem(connection, 0);
					if (expression != null)
					{
						var target = builder.CreateCompoAccessExpression(GetImplicitVariable(false), GetInputText(i));
						var exp = expression;
						if (GetInput(i).Negated)
							exp = builder.CreateNegatedExpression(expression);
						var assignment = builder.CreateAssignmentStatement(target, exp, SetResetRef.None, false);
						statements.AddStatement(assignment);
					}
				}
			}
			else
			{
				string error = String.Format(Strings.UnknownTypeForComposer, Name);
				var statement = builder.CreateErrorStatement(error);
				statements.AddStatement(statement);
			}

			return statements;
		}

		public override string StatementsNoErrors
		{
			get
			{
				LStringBuilder strBuilder = new LStringBuilder();

				for (int i = 0; i < Inputs.Count; i++)
				{
					ICFCConnection connection = GetInputConnection(i);
					string expression = (connection != null) ? connection.GetExpression(0) : null;
					if (expression != null)
					{
						if (GetInput(i).Negated)
							strBuilder.AppendFormat("{0}.{1} := NOT({2}); ", GetImplicitVariable(false), GetInputText(i), expression);
						else
							strBuilder.AppendFormat("{0}.{1} := {2}; ", GetImplicitVariable(false), GetInputText(i), expression);
					}
				}

				return strBuilder.ToString();
			}
		}

		public override string FullStatementsNotImplicit
		{
			get { return null; }
		}

		public override string PragmaStatements
		{
			get { return null; }
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		public override bool HasExecutionOrder
		{
			get { return true; }
		}

		public override string GetExpression(int nIndex)
		{
			// The element has exactly one output, so index 0 is the only valid index. Its
			// expression is the implicit variable's name in expression form.
			if (nIndex != 0)
				throw new ArgumentOutOfRangeException(nameof(nIndex));
			else
				return GetImplicitVariable(false);
		}

		public override PELTELOR.ElreVia.Core.LanguageModel.IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
		{
			if (index != 0)
				throw new ArgumentOutOfRangeException(nameof(index));
			else
				return builder.CreateVariableExpression(GetImplicitVariable(false));
		}

		public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
		{
			if (index != 0)
				throw new ArgumentOutOfRangeException(nameof(index));

			return true;
		}

		private IInputAssistantCategory[] GetInputAssistantCategories()
		{
			// A new array and category are built on each call. Candidates are limited to
			// structured types plus function and function block POUs, and the list is shown even
			// when only one candidate matches.
			IInputAssistantCategory[] categories = new IInputAssistantCategory[1];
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

			// Only the type-name text at index Inputs.Count gets input assistance. Field-name
			// texts get null.
			long nTypeNameTextId = Inputs.Count >= 0 && Inputs.Count < Texts.Count ? Texts[Inputs.Count].Id : -1;
			if (text.Id != nTypeNameTextId)
				return null;

			return GetInputAssistantCategories();
		}
		#endregion

		#region --- Serialization / Duplication
		[DefaultSerialization("Output")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		ICFCPin Output
		{
			// The single output pin is always stored at index 0 of the outputs list.
			get { return (ICFCPin)_outputs[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// During deserialization the list may still be empty, so the pin is appended.
				// Otherwise the existing pin is replaced, keeping the count at one.
				if (_outputs.Count == 0)
					_outputs.Add(value);
				else
					_outputs[0] = value;
			}
		}
		
		[DefaultSerialization("Inputs")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		ICFCItemList TheInputs
		{
			get { return _inputs; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// A list can belong to only one element. The previous list is released before the
				// new one is adopted, so ownership moves cleanly.
				if (value.Owner != null)
					throw new ArgumentException("The list is already owned by another object.");

				if (_inputs != null)
					_inputs.Owner = null;

				_inputs = value;
				_inputs.Owner = this;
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
		string Name
		{
			get
			{
				// The type name follows the per-input texts. It is null when the texts list has no
				// entry at that index.
				int nTypeNameIndex = Inputs.Count;
				if (nTypeNameIndex >= 0 && nTypeNameIndex < Texts.Count)
					return ((ICFCText)Texts[nTypeNameIndex]).Text;
				return null;
			}
		}

		ICFCPin GetInput(int nIndex)
		{
			return (ICFCPin)_inputs[nIndex];
		}

		string GetInputText(int nIndex)
		{
			// Field texts share their index with the input pins. An index outside the texts list
			// yields null.
			if (nIndex >= 0 && nIndex < Texts.Count)
				return ((ICFCText)Texts[nIndex]).Text;
			return null;
		}

		string GetImplicitVariable(bool bDecl)
		{
			Debug.Assert(Output != null);
			// The name is derived from the owning object and the output pin's id, so it stays tied
			// to this pin. bDecl selects the declaration form over the expression form.
			return Common.GetImplicitVariable(Object.OwnerObject, Output.Id, bDecl);
		}
		#endregion
	}
}
