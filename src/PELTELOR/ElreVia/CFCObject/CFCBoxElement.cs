/*
 * Turns a CFC box (an operator, function, method, program, instance or action call drawn as a
 * block) into compiler input in two forms: structured-text strings (Declarations, Statements,
 * StatementsNoErrors, FullStatementsNotImplicit) and language-model statements built through a
 * builder (GetDeclarations, GetStatements, GetCallStatement). Pins live in Inputs and Outputs, and
 * every label lives in one flat Texts list: input texts first, then output texts, then the type
 * name, then the instance expression. KindOfCall picks the call form. When EnEno is set, input 0
 * and output 0 are EN/ENO, so argument loops start at 1. Many branches are gated on
 * CompilerVersionMgr, so one box can yield different code for different target compiler versions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

using ILanguageModelBuilder = PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelBuilder;
using ILanguageModelStatement = PELTELOR.ElreVia.Core.LanguageModel.IStatement;
                     
namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// The DebuggerDisplay text reads the type and instance from the same Texts positions that Name
	/// and Instance use: the type at Inputs.Count + Outputs.Count and the instance at the next
	/// index.
	/// </summary>
	[TypeGuid("{F5BECF35-B1F3-4274-B411-81D4B63A1516}")]
	[StorageVersion("3.3.0.0")]
	[DebuggerDisplay("Box Element. Id = {Id}, Type = {(Texts[Inputs.Count+Outputs.Count] as ICFCText).Text}, Instance = {(Texts[Inputs.Count+Outputs.Count + 1] as ICFCText).Text}, InputsCount = {Inputs.Count}")]
	public class CFCBoxElement : AbstractCFCElement
	{
		/// <summary>
		/// When true, input 0 is EN and output 0 is ENO. Argument and output loops then start at
		/// index 1, the call is wrapped in an IF on the EN expression, and ENO is assigned the EN
		/// value afterwards.
		/// </summary>
		[DefaultSerialization("EnEno")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		private bool _bEnEno;

		[DefaultSerialization("KindOfCall")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		private KindOfCall _kindOfCall = KindOfCall.Operator;

		[DefaultSerialization("ContainsExtensibleInputs")]
		[StorageVersion("3.5.8.0")]
		[StorageDefaultValue(false)]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		protected bool _bContainsExtensibleInputs;

		[DefaultSerialization("Forced")]
		[StorageVersion("3.5.11.0")]
		[StorageDefaultValue(false)]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		protected bool _bForced;

		/// <summary>
		/// Backs IsFeedbackStart. The property setter stores the value without raising
		/// OnItemChanged, unlike EnEno and KindOfCall.
		/// </summary>
		[DefaultSerialization("IsFeedbackStart")]
		[StorageVersion("3.5.15.0")]
		[StorageDefaultValue(false)]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		protected bool _bIsFeedbackStart;

		/// <summary>
		/// Input pin list owned by this box. It is replaced only through TheInputs, which moves
		/// ownership to the box.
		/// </summary>
		private ICFCItemList _inputs;

		private ICFCItemList _outputs;

		/// <summary>
		/// Flat label list. Indices 0 to Inputs.Count-1 are input texts, the next Outputs.Count
		/// entries are output texts, and the type name and instance follow. For example, 2 inputs
		/// and 1 output put the type at index 3 and the instance at index 4.
		/// </summary>
		private ICFCItemList _texts;

		private ICFCItemList _parameters;

		/// <summary>
		/// Unlike the other four lists, this one is not created by the constructor and may stay
		/// null. Its storage default is null.
		/// </summary>
		private ICFCItemList _preparedParameters;

		/// <summary>
		/// Each list is assigned through its storage setter so that the list's Owner becomes this
		/// box. A new list has no owner, so the setter's ownership check passes.
		/// </summary>
		public CFCBoxElement()
			: base()
		{
			TheInputs = new CFCItemList();
			TheOutputs = new CFCItemList();
			TheTexts = new CFCItemList();
			TheParameters = new CFCItemList();
		}

		/// <summary>
		/// Only operator boxes have a lower bound. A known operator uses the table minimum, and a
		/// conversion name such as INT_TO_REAL or TO_INT requires 1. Every other kind, and an
		/// unknown operator name, accepts zero inputs. Statements and GetStatements compare this
		/// bound against the input count without EN.
		/// </summary>
		public override int MinInputPinCount
		{
			get
			{
				if (KindOfCall == KindOfCall.Operator)
				{
					OperatorInfo info = this.OperatorInfo;
					if (info != null)
						return info.MinInputPinCount;
					// Conversion names are not in OPERATORS, so OperatorInfo is null for them.
					// This check gives them exactly one input.
					if (IsConversionOperator || IsOverloadedConversionOperator)
						return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Operator bounds come from the table: SUB allows exactly 2 inputs and ADD up to
		/// int.MaxValue. An unknown operator name that is not a conversion gets 0, so any connected
		/// input is then reported as too many. Action and LocalAction take no inputs, and other
		/// kinds are unbounded.
		/// </summary>
		public override int MaxInputPinCount
		{
			get
			{
				switch (KindOfCall)
				{
					case KindOfCall.Operator:
						OperatorInfo info = this.OperatorInfo;
						if (info != null)
							return info.MaxInputPinCount;
						if (IsConversionOperator || IsOverloadedConversionOperator)
							return 1;
						return 0;
					case KindOfCall.Action:
					case KindOfCall.LocalAction:
						return 0;
					default:
						return int.MaxValue;
				}
			}
		}

		public override int MinOutputPinCount
		{
			get
			{
				switch (KindOfCall)
				{
					case KindOfCall.Operator:
					case KindOfCall.Function:
						return 1;
					case KindOfCall.Method:
						// The same box can pass the pin-count check on a newer compiler and fail
						// it on an older one, because the bound depends on the active compiler
						// version.
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
							return 0;
						return 1;
					case KindOfCall.LocalAction:
					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// An operator produces exactly one value and actions produce none. Every other kind may
		/// have any number of outputs.
		/// </summary>
		public override int MaxOutputPinCount
		{
			get
			{
				switch (KindOfCall)
				{
					case KindOfCall.Operator:
						return 1;
					case KindOfCall.Action:
					case KindOfCall.LocalAction:
						return 0;
					default:
						return int.MaxValue;
				}
			}
		}

		/// <summary>
		/// Every box can show EN/ENO. Whether it actually does is decided by the EnEno flag.
		/// </summary>
		public override bool HasEnEno
		{
			get { return true; }
		}

		/// <summary>
		/// The setter raises OnItemChanged with the old and new value only when the value changes,
		/// so assigning the current value again raises no event.
		/// </summary>
		public override bool EnEno
		{
			get { return _bEnEno; }
			set
			{
				if (value != _bEnEno)
				{
					bool bOld = _bEnEno;

					_bEnEno = value;

					OnItemChanged(new CFCItemChangedEventArgs(this, "EnEno", bOld, _bEnEno));
				}
			}
		}

		/// <summary>
		/// Same change-only notification as EnEno. Changing the kind does not add or remove pins;
		/// the pin-count checks in Statements report any mismatch afterwards.
		/// </summary>
		public override KindOfCall KindOfCall
		{
			get { return _kindOfCall; }
			set
			{
				if (value != _kindOfCall)
				{
					KindOfCall oldKindOfCall = _kindOfCall;

					_kindOfCall = value;

					OnItemChanged(new CFCItemChangedEventArgs(this, "KindOfCall", oldKindOfCall, _kindOfCall));
				}
			}
		}

		public override ICFCItemList Inputs
		{
			get { return _inputs; }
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
			get { return _parameters; }
		}

		/// <summary>
		/// A null value is ignored rather than clearing the list, so once this list is set it can
		/// only be replaced. The previous list's Owner is cleared before the new list is claimed.
		/// </summary>
		public override ICFCItemList PreparedParameters
		{
			get { return _preparedParameters; }
			set
			{
				if (value == null)
					return;
				if (_preparedParameters != null)
					_preparedParameters.Owner = null;
				_preparedParameters = value;
				_preparedParameters.Owner = this;
			}
		}

		/// <summary>
		/// A box has no child items. All of its content is held in the pin, text and parameter
		/// lists.
		/// </summary>
		public override ICFCItemList Items
		{
			get { return null; }
		}

		#region IAutomationItem Members

		/// <summary>
		/// Works only on the type-name text. With nLength 0 and bWord set, nOffset and nLength are
		/// widened to the word around nOffset using TextUtilities. With nLength 0 and bWord clear,
		/// the whole text is returned with offset 0. With nLength above 0, the length is clipped to
		/// the end of the text. Returns null when the type text is missing, or in word mode when
		/// the offset lies past the end.
		/// </summary>
		public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
		{
			ICFCText text = _texts[Inputs.Count + Outputs.Count] as ICFCText;
			if (text != null)
			{
				string s = text.Text;
				// A length of 0 means "no selection": return either the word under the cursor or
				// the whole name, and report the chosen range back through the ref parameters.
				if (nLength == 0)
				{
					if (bWord)
					{
						if (nOffset < s.Length)
						{
							int nStart = TextUtilities.FindWordStart(s, nOffset, null);
							int nEnd = TextUtilities.FindWordEnd(s, nOffset, null);
							nOffset = (short)nStart;
							nLength = nEnd - nStart;
							return s.Substring(nOffset, nLength);
						}
						return null;
					}
					nOffset = 0;
					nLength = s.Length;
					return s;
				}
				// Clips the request to the end of the text. For example, "LIMIT" with offset 3 and
				// length 5 becomes length 2 and returns "IT".
				nLength = Math.Min(nLength, s.Length - nOffset);
				return s.Substring(nOffset, nLength);
			}
			return null;
		}

		#endregion

		#region ICFCItem Members

		public override string Declarations
		{
			get
			{
				LStringBuilder sb = new LStringBuilder();

				// write variable list
				sb.Append("VAR\r\n");
				sb.Append("\t{implicit on}\r\n");
				// When this is null, the action attribute lines are left out of every declaration
				// below.
				string actionName = Common.GetActionName(Object.OwnerObject);

				KindOfCall kindOfCall = KindOfCall;
				if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 1, 0))
				{
					if (kindOfCall == KindOfCall.LocalMethod)
						kindOfCall = KindOfCall.Method;
					if (kindOfCall == KindOfCall.LocalAction)
						kindOfCall = KindOfCall.Operator;
				}

				// Call-like kinds store their results in implicit variables that GetExpression
				// hands to connected elements. With EN/ENO, output 0 also gets one, and that
				// variable holds the ENO value.
				switch (kindOfCall)
				{
					case KindOfCall.Operator:
					case KindOfCall.Function:
					case KindOfCall.Method:
					case KindOfCall.LocalMethod:

						// write one variable for each output
						for (int i = 0; i < Outputs.Count; i++)
						{
							if (actionName != null)
								sb.AppendFormat("\t{{attribute 'action':='{0}'}}\r\n", actionName);
							sb.AppendFormat("\t{{attribute 'hide'}} {0}: __LAZY;\r\n", GetImplicitVariable(i, true));
						}
						break;
					default:
						if (EnEno)
						{
							// write one variable for EN/ENO
							if (actionName != null)
								sb.AppendFormat("\t{{attribute 'action':='{0}'}}\r\n", actionName);
							sb.AppendFormat("\t{{attribute 'hide'}} {0}: __LAZY;\r\n", GetImplicitVariable(0, true));
						}
						break;
				}

				// Types from UseImplicitVariableForProcessValue are used as they come. An empty
				// type falls back to __LAZY. The variable name is built from index i through
				// GetImplicitVariable, the same call that Statements uses when filling the
				// variable.
				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0))
				{
					for (int i = 0; i < Inputs.Count; i++)
					{
						string stType;
						var inputPin = Inputs[i] as ICFCPin;
						if (UseImplicitVariableForProcessValue(inputPin, out stType))
						{
							if (actionName != null)
								sb.AppendFormat("\t{{attribute 'action':='{0}'}}\r\n", actionName);
							sb.AppendFormat("\t{{attribute 'hide'}} {0}: {1};\r\n", GetImplicitVariable(i, true), string.IsNullOrEmpty(stType) ? "__LAZY" : stType);
						}
					}
				}

				sb.Append("\t{implicit off}\r\n");
				sb.Append("END_VAR");

				return sb.ToString();
			}
		}

		public override ILanguageModelStatement GetDeclarations(ICFCLanguageModelBuilder builder)
		{
			string actionName = Common.GetActionName(Object.OwnerObject);
			LDictionary<long, string> implicitVariables = null;
			LDictionary<long, Tuple<string, string>> extendedImplicitVariables = null;//not readonly, because it could be init within the "for"- Loop later on

			if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0))
			{
				KindOfCall kindOfCall = this.KindOfCall;
				switch (kindOfCall)
				{
					case KindOfCall.Operator:
					case KindOfCall.Function:
					case KindOfCall.Method:
					case KindOfCall.LocalMethod:
						/* implicit variable for each output */
						{
							// Keyed by output pin Id so that a version-5 builder can relate each
							// variable to its pin. Older builders get only the names through
							// Values.
							implicitVariables = new LDictionary<long, string>(Outputs.Count);
							for (int i = 0; i < Outputs.Count; ++i)
							{
								ICFCPin output = GetOutput(i);
								Debug.Assert(output != null);
								implicitVariables.Add(output.Id, GetImplicitVariable(i, true));
							}
							// The builder's capability is tested at run time.
							// ICFCLanguageModelBuilder5 takes the Id-to-name map, and the base
							// interface takes the bare names.
							if (builder is ICFCLanguageModelBuilder5)
								return ((ICFCLanguageModelBuilder5)builder).CreateImplicitVariableDeclarations(implicitVariables, null, actionName);
							return builder.CreateImplicitVariableDeclarations(implicitVariables.Values, null, actionName);
						}
					default:
						if (EnEno)
						{
							/* implicit variable for EN/ENO */
							{
								implicitVariables = new LDictionary<long, string>(1);
								ICFCPin output = GetOutput(0);
								Debug.Assert(output != null);
								implicitVariables.Add(output.Id, GetImplicitVariable(0, true));
								if (builder is ICFCLanguageModelBuilder5)
									return ((ICFCLanguageModelBuilder5)builder).CreateImplicitVariableDeclarations(implicitVariables, null, actionName);
								return builder.CreateImplicitVariableDeclarations(implicitVariables.Values, null, actionName);
							}
						}
						else
						{
							return null;
						}
				}
			}

			KindOfCall kOfCall = this.KindOfCall;
			switch (kOfCall)
			{
				case KindOfCall.Operator:
				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					implicitVariables = new LDictionary<long, string>();
					for (int i = 0; i < Outputs.Count; ++i)
					{
						ICFCPin output = GetOutput(i);
						Debug.Assert(output != null);
						implicitVariables.Add(output.Id, GetImplicitVariable(i, true));
					}
					break;

				default:
					if (EnEno)
					{
						implicitVariables = new LDictionary<long, string>();
						ICFCPin output = GetOutput(0);
						Debug.Assert(output != null);
						implicitVariables.Add(output.Id, GetImplicitVariable(0, true));
					}
					break;
			}

			// Each process-value input gets its own declaration statement because each carries its
			// own type in Item2. The dictionary is created lazily on the first match, so it stays
			// null when no input qualifies.
			for (int i = 0; i < Inputs.Count; ++i)
			{
				string stType;
				var inputPin = Inputs[i] as ICFCPin;
				if (UseImplicitVariableForProcessValue(inputPin, out stType))
				{
					if (extendedImplicitVariables == null)
						extendedImplicitVariables = new LDictionary<long, Tuple<string, string>>();
					extendedImplicitVariables.Add(inputPin.Id, new Tuple<string, string>(GetImplicitVariable(i, true), stType));
				}
			}

			ISequenceStatement res = builder.CreateSequenceStatement();

			if (implicitVariables != null && implicitVariables.Any())
			{
				if (builder is ICFCLanguageModelBuilder5)
					res.AddStatement(((ICFCLanguageModelBuilder5)builder).CreateImplicitVariableDeclarations(implicitVariables, null, actionName));
				else
					res.AddStatement(builder.CreateImplicitVariableDeclarations(implicitVariables.Values, null, actionName));
			}

			if (extendedImplicitVariables != null && extendedImplicitVariables.Any())
			{
				foreach (var KVP in extendedImplicitVariables)
				{
					var tmpDict = new Dictionary<long, string> { { KVP.Key, KVP.Value.Item1 } };
					if (builder is ICFCLanguageModelBuilder5)
						res.AddStatement(((ICFCLanguageModelBuilder5)builder).CreateImplicitVariableDeclarations(tmpDict, KVP.Value.Item2, actionName));
					else
						res.AddStatement(builder.CreateImplicitVariableDeclarations(tmpDict.Values, KVP.Value.Item2, actionName));
				}
			}

			return res;
		}

		/// <summary>
		/// Returns the ST text through which a connected element reads output nIndex. With EN/ENO,
		/// output 0 is always the implicit ENO variable. Program and instance kinds read the pin as
		/// a member, e.g. Program "Main" with output text "q" gives "Main.q", wrapped in NOT(...)
		/// if that pin is negated. Call-like kinds return their implicit variable, whose value
		/// already has negation applied where it is assigned. Unknown kinds give an empty string.
		/// </summary>
		public override string GetExpression(int nIndex)
		{
			if (nIndex == 0 && EnEno)
				return GetImplicitVariable(nIndex, false);

			switch (KindOfCall)
			{
				case KindOfCall.Program:
					if (GetOutput(nIndex).Negated)
						return string.Format("NOT({0}.{1})", Name, GetOutputText(nIndex));
					return string.Format("{0}.{1}", Name, GetOutputText(nIndex));

				case KindOfCall.ProgramAction:
				case KindOfCall.Action:
					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
					{
						int nPos = Name.IndexOf('.');
						string sThis = nPos >= 0 ? Name.Substring(0, nPos) : Name;
						if (GetOutput(nIndex).Negated)
							return string.Format("NOT({0}.{1})", sThis, GetOutputText(nIndex));
						return string.Format("{0}.{1}", sThis, GetOutputText(nIndex));
					}
					if (GetOutput(nIndex).Negated)
						return string.Format("NOT({0}.{1})", Name, GetOutputText(nIndex));
					return string.Format("{0}.{1}", Name, GetOutputText(nIndex));

				case KindOfCall.Instance:
				case KindOfCall.InstanceAction:
					if (GetOutput(nIndex).Negated)
						return string.Format("NOT({0}.{1})", Instance, GetOutputText(nIndex));
					return string.Format("{0}.{1}", Instance, GetOutputText(nIndex));

				case KindOfCall.Operator:
				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					return GetImplicitVariable(nIndex, false);

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Builder form of GetExpression(int). It builds member-access, negation and variable
		/// expressions the same way, except that ProgramAction and Action always cut the name at
		/// its first dot, whatever the compiler version, and unknown kinds return null.
		/// </summary>
		public override IExpression GetExpression(ICFCLanguageModelBuilder builder, int index)
		{
			if (index == 0 && EnEno)
			{
				string name = GetImplicitVariable(index, false);
				return builder.CreateVariableExpression(name);
			}

			switch (KindOfCall)
			{
				case KindOfCall.Program:
					{
						IExpression e = builder.CreateCompoAccessExpression(Name, GetOutputText(index));
						if (GetOutput(index).Negated)
							return builder.CreateNegatedExpression(e);
						return e;
					}
				case KindOfCall.ProgramAction:
				case KindOfCall.Action:
					{
						// It would be cleaner to interpret the Instance property as the 
						// scoping item. It has to be one of THIS, SUPER or another expression.
						// The Name property must be the name of the method.
						// This would suit better to the underlying model of the compiler.
						int nPos = Name.IndexOf('.');
						string sThis = nPos >= 0 ? Name.Substring(0, nPos) : Name;

						IExpression e = builder.CreateCompoAccessExpression(sThis, GetOutputText(index));
						if (GetOutput(index).Negated)
							return builder.CreateNegatedExpression(e);
						return e;
					}
				case KindOfCall.Instance:
				case KindOfCall.InstanceAction:
					{
						IExpression e = builder.CreateCompoAccessExpression(Instance, GetOutputText(index));
						if (GetOutput(index).Negated)
							return builder.CreateNegatedExpression(e);
						return e;
					}

				case KindOfCall.Operator:
				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					return builder.CreateVariableExpression(GetImplicitVariable(index, false));

				default:
					return null;
			}
		}

		/// <summary>
		/// True exactly when the expression for this output is an implicit variable: output 0 with
		/// EN/ENO, or any output of an operator, function, method or local method. Program and
		/// instance outputs are member accesses instead.
		/// </summary>
		public override bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index)
		{
			if (index == 0 && EnEno)
				return true;

			switch (KindOfCall)
			{
				case KindOfCall.Operator:
				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					return true;

				default:
					return false;
			}
		}

		public override string Statements
		{
			get
			{
				LList<string> errorList = new LList<string>();

				ICFCConnection conn = null;

				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10)
					|| APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
				{
					CorruptedDataException exc;
					conn = GetInputConnectionChecked(0, out exc);
					if (exc != null)
					{
						errorList.Add(GetErrorPragma(exc.Reason));
					}
				}
				else
				{
					conn = GetInputConnection(0);
				}
				string enEno = conn != null ? conn.GetExpression(0) : null;
				// A box with EN/ENO needs an expression at EN. Without one, an error is queued,
				// and that error later keeps the call out of the output.
				if (EnEno && enEno == null)
				{
					errorList.Add(GetErrorPragma(string.Format(Strings.ExpressionExpectedAtTheInputOfTheBox, "EN", Name)));
				}
				LStringBuilder sb = new LStringBuilder();
				sb.Append(PositionPragma);

				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0))
				{
					for (int i = 0; i < Inputs.Count; i++)
					{
						var inputPin = Inputs[i] as AbstractDefinedInputValuePin;
						string stType;
						if (UseImplicitVariableForProcessValue(inputPin, out stType))
						{
							var conn1 = GetInputConnection(i);
							string value = conn1 != null ? conn1.GetExpression(0) : null;

							if (!string.IsNullOrEmpty(value))
							{
								// Writes the connected value into the process-value member of the
								// implicit variable. For implicit variable v, defined input value
								// Value and source expr, the line is "{nobp} v.Value := expr
								// {bp};". GetArgListExcludingEN later passes v itself as the
								// argument.
								string implicitVariable = GetImplicitVariable(i, false) + "." + inputPin.DefinedInputValue;
								string implicitStatement = "{nobp} " + implicitVariable + " := " + value + " {bp};";
								sb.AppendLine(implicitStatement);
							}
						}
					}
				}

				if (errorList.Count == 0)
				{
					string stCall = GetCall(false);
					if (EnEno)
					{
						Debug.Assert(enEno != null);

						// The call runs only when EN is true, or when EN is false if the EN pin is
						// negated.
						if (GetInput(0).Negated)
							sb.AppendFormat("IF NOT({0}) THEN {{cfc_conditional_statement}} {{nobp}} {1} {{bp}} END_IF ", enEno, stCall);
						else
							sb.AppendFormat("IF {0} THEN {{cfc_conditional_statement}} {{nobp}} {1} {{bp}} END_IF ", enEno, stCall);

						// ENO receives EN whether or not the call ran. XOR of the two negation
						// flags inverts it when exactly one pin is negated; with both negated, the
						// two inversions cancel.
						if (GetOutput(0).Negated ^ GetInput(0).Negated)
							sb.AppendFormat("{{nobp}} {0} := NOT({1}); {{bp}} ", GetExpression(0), enEno);
						else
							sb.AppendFormat("{{nobp}} {0} := {1}; {{bp}} ", GetExpression(0), enEno);
					}
					else
						sb.Append(stCall);
				}

				// EN and ENO are not counted as pins. An EN/ENO operator box with 3 inputs and 2
				// outputs is therefore checked as having 2 inputs and 1 output.
				int nEffectiveInputCount = EnEno ? Inputs.Count - 1 : Inputs.Count;
				int nEffectiveOutputCount = EnEno ? Outputs.Count - 1 : Outputs.Count;

				// At most one of "too few" and "too many" can fire in each direction, because the
				// else-if compares against the maximum only when the minimum is met.
				if (nEffectiveInputCount < MinInputPinCount)
				{
					string stFewInputs = Strings.TooFewInputsForTheBox;
					errorList.Add(GetErrorPragma(string.Format(stFewInputs, Name, MinInputPinCount)));
				}
				else if (nEffectiveInputCount > MaxInputPinCount)
				{
					string stManyInputs = Strings.TooManyInputsForTheBox;
					errorList.Add(GetErrorPragma(string.Format(stManyInputs, Name, MaxInputPinCount)));
				}

				if (nEffectiveOutputCount < MinOutputPinCount)
				{
					string stFewOutputs = Strings.TooFewOutputsForTheBox;
					errorList.Add(GetErrorPragma(string.Format(stFewOutputs, Name, MinOutputPinCount)));
				}
				else if (nEffectiveOutputCount > MaxOutputPinCount)
				{
					string stManyOutputs = Strings.TooManyOutputsForTheBox;
					errorList.Add(GetErrorPragma(string.Format(stManyOutputs, Name, MaxOutputPinCount)));
				}

				for (int i = 0; i < errorList.Count; ++i)
					sb.Append(errorList[i]);

				return sb.ToString();
			}
		}

		/// <summary>
		/// Builder form of Statements, in the same order. Process-value assignments are built only
		/// when the builder implements ICFCLanguageModelBuilder7, which converts the connected
		/// value into a structure-value expression before it is assigned to the member of the
		/// implicit variable.
		/// </summary>
		public override ILanguageModelStatement GetStatements(ICFCLanguageModelBuilder builder)
		{
			LList<ILanguageModelStatement> errorList = new LList<ILanguageModelStatement>();

			ICFCConnection conn = null;

			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
				APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
			{
				CorruptedDataException exc;
				conn = GetInputConnectionChecked(0, out exc);
				if (exc != null)
				{
					errorList.Add(builder.CreateErrorStatement(exc.Reason));
				}
			}
			else
			{
				conn = GetInputConnection(0);
			}
			// When EnEno is set and the builder returns no expression here, the missing EN is
			// reported below and the call is left out.
			IExpression enEno = builder.GetExpressionForItem(conn);

			if (EnEno && enEno == null)
			{
				errorList.Add(builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheBox, "EN", Name));
			}

			ISequenceStatement res = builder.CreateSequenceStatement();

			// The assignment is created with the same trailing true flag as the ENO assignment
			// below.
			if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0)
				&& builder is ICFCLanguageModelBuilder7)
			{
				var implicitBuilder = builder as ICFCLanguageModelBuilder7;
				for (int i = 0; i < Inputs.Count; i++)
				{
					var inputPin = Inputs[i] as AbstractDefinedInputValuePin;

					string stType;
					if (UseImplicitVariableForProcessValue(inputPin, out stType))
					{
						var inConn = GetInputConnection(i);
						var value = builder.GetExpressionForItem(inConn);

						if (value != null)
						{
							// The access kind returned through this out parameter is not needed,
							// because the left side is always the implicit variable's member.
							ProcessValueAccess dummy;
							var rvalue = implicitBuilder.GetStructureValueInputExpression(inputPin, value, out dummy);
							var lvalue = implicitBuilder.CreateCompoAccessExpression(GetImplicitVariable(i, false), inputPin.DefinedInputValue);
							var stat = implicitBuilder.CreateAssignmentStatement(lvalue, rvalue, SetResetRef.None, true);
							res.AddStatement(stat);
						}
					}
				}
			}

			if (errorList.Count == 0)
			{
				ILanguageModelStatement stCall = GetCallStatement(builder, false);
				if (EnEno)
				{
					Debug.Assert(enEno != null);
					// The IF condition is EN, or NOT EN when the EN pin is negated.
					IExpression cond = enEno;
					if (GetInput(0).Negated)
						cond = builder.CreateNegatedExpression(cond);
					ILanguageModelStatement branch = builder.CreateIfStatement(cond, stCall);
					res.AddStatement(branch);
					// Because EnEno is set, GetExpression returns the implicit ENO variable for
					// index 0.
					IExpression lhs = GetExpression(builder, 0);
					IExpression rhs = enEno;
					if (GetOutput(0).Negated ^ GetInput(0).Negated)
						rhs = builder.CreateNegatedExpression(rhs);
					ILanguageModelStatement assignment =
						builder.CreateAssignmentStatement(lhs, rhs, SetResetRef.None, true);
					res.AddStatement(assignment);
				}
				else
					res.AddStatement(stCall);
			}

			int nEffectiveInputCount = EnEno ? Inputs.Count - 1 : Inputs.Count;
			int nEffectiveOutputCount = EnEno ? Outputs.Count - 1 : Outputs.Count;

			if (nEffectiveInputCount < MinInputPinCount)
			{
				ILanguageModelStatement stat = builder.CreateErrorStatement(Strings.TooFewInputsForTheBox, Name, MinInputPinCount);
				errorList.Add(stat);
			}
			else if (nEffectiveInputCount > MaxInputPinCount)
			{
				ILanguageModelStatement stat = builder.CreateErrorStatement(Strings.TooManyInputsForTheBox, Name, MaxInputPinCount);
				errorList.Add(stat);
			}

			if (nEffectiveOutputCount < MinOutputPinCount)
			{
				ILanguageModelStatement stat = builder.CreateErrorStatement(Strings.TooFewOutputsForTheBox, Name, MinOutputPinCount);
				errorList.Add(stat);
			}
			else if (nEffectiveOutputCount > MaxOutputPinCount)
			{
				ILanguageModelStatement stat = builder.CreateErrorStatement(Strings.TooManyOutputsForTheBox, Name, MaxOutputPinCount);
				errorList.Add(stat);
			}

			foreach (ILanguageModelStatement stErr in errorList)
				res.AddStatement(stErr);
			return res;
		}

		public override string FullStatementsNotImplicit
		{
			get
			{
				// Re-entry guard. If evaluating an input leads back to this box through a feedback
				// loop, the nested call returns an empty string instead of recursing. The finally
				// block clears the flag even when an exception is thrown.
				if (_bDuringLazyInference)
					return string.Empty;

				_bDuringLazyInference = true;
				try
				{
					IList<string> additionalStatements;
					ICFCConnection conn = null;

					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
						APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
					{
						CorruptedDataException exc;
						conn = GetInputConnectionChecked(0, out exc);
						if (exc != null)
						{
							return GetErrorPragma(exc.Reason);
						}
					}
					else
					{
						conn = GetInputConnection(0);
					}
					string enEno = conn != null ? conn.GetExpression(0) : null;
					LStringBuilder sb = new LStringBuilder();
					KindOfCall kindOfCall = KindOfCall;
					if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 1, 0))
					{
						if (kindOfCall == KindOfCall.LocalMethod)
							kindOfCall = KindOfCall.Method;
						if (kindOfCall == KindOfCall.LocalAction)
							kindOfCall = KindOfCall.Operator;
					}
					switch (kindOfCall)
					{
						case KindOfCall.Instance:
							{
								// parameter assignments
								if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 7, 0) || Common.AvoidImprovedParameterInitialization(OwnerObject))
								{
									for (int i = 0; i < Parameters.Count; i++)
									{
										ICFCParameter param = GetParameter(i);
										if (param.Value != null && param.Value.Trim().Length > 0)
											sb.AppendFormat("{0}.{1} := {2}; ", Instance, param.Identifier, param.Value);
									}
								}
								LList<string> error;
								string argList;
								string additionalInputAssignments;
								GetArgListExcludingEN(true, out error, out argList, out additionalInputAssignments, out additionalStatements);

								sb.AppendFormat("{0}({1}); ", Instance, argList);
								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
									sb.Append(additionalInputAssignments);
								sb.Append(AssertNameInstanceMatch(false));
								break;
							}

						// Only names found in the table, or containing "_TO_", are handled here.
						// Other operator names, including TO_ overloads, produce an empty string.
						case KindOfCall.Operator:
							{
								OperatorInfo info = this.OperatorInfo;
								if (info != null || IsConversionOperator)
								{
									LList<string> listArgs = new LList<string>();
									LList<string> listErrors = null;
									// Operands start after EN. Each input's negation is applied as
									// NOT(...) around that operand.
									for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
									{
										ICFCConnection c = null;
										if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
											APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
										{
											CorruptedDataException exc;
											c = GetInputConnectionChecked(i, out exc);
											if (exc != null)
											{
												if (listErrors == null)
													listErrors = new LList<string>();
												listErrors.Add(GetErrorPragma(exc.Reason));
											}
										}
										else
										{
											c = GetInputConnection(i);
										}
										// A missing connection, or one that is not an ICFCItem5,
										// makes the whole inline expression empty, so the caller
										// gets nothing rather than a partial expression.
										if (!(c is ICFCItem5))
											return string.Empty;
										string str = c != null && (c is ICFCItem5) ? ((ICFCItem5)c).FullStatementsNotImplicit : null;
										if (str == null)
											str = "ExpressionExpectedAtTheInputOfTheBox2";
										if (str != null)
										{
											if (GetInput(i).Negated)
												listArgs.Add(string.Format("NOT({0})", str));
											else
												listArgs.Add(str);
										}
										else
										{
											if (listErrors == null)
												listErrors = new LList<string>();
											string stErr = Strings.ExpressionExpectedAtTheInputOfTheBox2;
											string stPIN = (i + (EnEno ? 0 : 1)).ToString();
											string err = string.Format(stErr, stPIN, Name);
											listErrors.Add(GetErrorPragma(err));
										}
									}
									if (listErrors == null || listErrors.Count == 0)
									{
										LStringBuilder call = new LStringBuilder();
										if (info != null && info.Infix)
										{
											for (int i = 0; i < listArgs.Count; ++i)
											{
												if (i > 0)
													call.AppendFormat(" {0} ", info.Name);
												if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 3, 0))
													call.Append(listArgs[i]);
												else
												{
													call.Append("(");
													call.Append(listArgs[i]);
													call.Append(")");
												}
											}
										}
										else
										{
											for (int i = 0; i < listArgs.Count; ++i)
											{
												if (i > 0)
													call.Append(", ");
												call.Append(listArgs[i]);
											}
											if (info != null)
												call = new LStringBuilder(string.Format("{0}({1})", info.Name, call));
											else
												call = new LStringBuilder(string.Format("{0}({1})", Name, call));
										}
										// The result pin is output 1 with EN/ENO and output 0
										// without. If that pin does not exist, nothing is emitted.
										int offset = EnEno ? 1 : 0;
										if (offset < Outputs.Count)
										{
											bool bNeg = GetOutput(offset).Negated;
											if (bNeg)
												sb.AppendFormat(" NOT({0}) ", call);
											else
												sb.AppendFormat(" {0} ", call);
										}
									}
									else
									{
										foreach (string stError in listErrors)
										{
											sb.AppendFormat("{0}", stError);
										}
									}
								}
								break;
							}
						case KindOfCall.Function:
							{
								string argList;
								LList<string> error;
								string additionalInputAssignments;
								GetArgListExcludingEN(true, out error, out argList, out additionalInputAssignments, out additionalStatements);
								if (error == null || error.Count == 0)
								{
									int offset = EnEno ? 1 : 0;
									int nIndexResult = GetMainOutputIndex();
									if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nIndexResult == -1)
									{
										sb.AppendFormat("{0}({1}); ", Name, argList);
									}
									else
									{
										if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nIndexResult > -1)
											offset = nIndexResult;

										if (offset < Outputs.Count)
										{
											bool bNeg = GetOutput(offset).Negated;
											if (bNeg)
												sb.AppendFormat(" NOT({0}({1})) ", Name, argList);
											else
												sb.AppendFormat(" {0}({1}) ", Name, argList);
										}
									}
									if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
										sb.Append(additionalInputAssignments);
								}
								else
								{
									foreach (string stError in error)
									{
										sb.AppendFormat("{0}", stError);
									}
								}
								break;
							}
						case KindOfCall.Method:
							{
								// The method is the part after the last dot of the box name and is
								// called on Instance: "Valve.Open" with instance "v1" gives
								// "v1.Open(args)". A name without a dot emits nothing in this
								// inline form.
								int idx = Name.LastIndexOf('.');
								if (idx >= 0)
								{
									string stMethod = Name.Substring(idx + 1);
									string argList;
									LList<string> error;
									string additionalInputAssignments;
									GetArgListExcludingEN(true, out error, out argList, out additionalInputAssignments, out additionalStatements);
									if (error == null || error.Count == 0)
									{
										int offset = EnEno ? 1 : 0;
										int nIndexResult = GetMainOutputIndex();
										if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nIndexResult == -1)
										{
											sb.AppendFormat("{0}.{1}({2}) ", Instance, stMethod, argList);
										}
										else
										{
											if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nIndexResult > -1)
												offset = nIndexResult;

											if (offset < Outputs.Count)
											{
												bool bNeg = GetOutput(offset).Negated;
												if (bNeg)
													sb.AppendFormat("NOT({0}.{1}({2})) ", Instance, stMethod, argList);
												else
													sb.AppendFormat("{0}.{1}({2}) ", Instance, stMethod, argList);
											}
										}
										if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
											sb.Append(additionalInputAssignments);
										sb.Append(AssertNameInstanceMatch(true));
									}
								}
								break;
							}
						// The local-method variant writes its output only when the chosen output
						// index exists; its instance prefix is decided below.
						case KindOfCall.LocalMethod:
							{
								string argList;
								LList<string> error;
								string additionalInputAssignments;
								GetArgListExcludingEN(true, out error, out argList, out additionalInputAssignments, out additionalStatements);

								if (error == null || error.Count == 0)
								{
									int offset = EnEno ? 1 : 0;
									int nMainOutputIdx = GetMainOutputIndex();
									if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nMainOutputIdx > -1)
										offset = nMainOutputIdx;

									// An instance counts as provided only when its trimmed text is
									// longer than one character; the same test is used in
									// GetCallLocalMethodCheckInstanceprovided.
									bool bInstanceProvided = !string.IsNullOrEmpty(Instance) && Instance.Trim().Length > 1;
									if (offset < Outputs.Count)
									{
										if (bInstanceProvided)
										{
											if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nMainOutputIdx == -1)
												sb.AppendFormat("{0}.{1}({2}) ", Instance, Name, argList);
											else if (GetOutput(offset).Negated)
												sb.AppendFormat(" NOT({0}.{1}({2})) ", Instance, Name, argList);
											else
												sb.AppendFormat(" {0}.{1}({2}) ", Instance, Name, argList);
										}
										else if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nMainOutputIdx == -1)
											sb.AppendFormat("{0}({1}) ", Name, argList);
										else if (GetOutput(offset).Negated)
											sb.AppendFormat(" NOT({0}({1})) ", Name, argList);
										else
											sb.AppendFormat(" {0}({1}) ", Name, argList);

										if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
											sb.Append(additionalInputAssignments);
									}
								}
								break;
							}
					}
					return sb.ToString();
				}
				finally
				{
					_bDuringLazyInference = false;
				}
			}
		}

		public override string StatementsNoErrors
		{
			get
			{
				ICFCConnection conn = GetInputConnection(0);
				// Unlike Statements, the EN text is never null here, so the IF wrapper is always
				// emitted when EnEno is set.
				string enEno = conn != null ? conn.GetExpression(0) : "ExpressionExpectedAtTheInputOfTheBox";

				LStringBuilder sb = new LStringBuilder();
				string stCall = GetCall(true);
				if (EnEno)
				{
					Debug.Assert(enEno != null);
					if (GetInput(0).Negated)
						sb.AppendFormat("IF NOT({0}) THEN {{cfc_conditional_statement}} {{nobp}} {1} {{bp}} END_IF ", enEno, stCall);
					else
						sb.AppendFormat("IF {0} THEN {{cfc_conditional_statement}} {{nobp}} {1} {{bp}} END_IF ", enEno, stCall);

					if (GetOutput(0).Negated ^ GetInput(0).Negated)
						sb.AppendFormat("{{nobp}} {0} := NOT({1}); {{bp}} ", GetExpression(0), enEno);
					else
						sb.AppendFormat("{{nobp}} {0} := {1}; {{bp}} ", GetExpression(0), enEno);
				}
				else
					sb.Append(stCall);

				return sb.ToString();
			}
		}

		public override string PragmaStatements
		{
			get { return null; }
		}

		public override ILanguageModelStatement GetPragmaStatements(ICFCLanguageModelBuilder builder)
		{
			return null;
		}

		#endregion

		#region ICFCLayoutable Members

		/// <summary>
		/// Boxes always take part in the diagram's execution ordering.
		/// </summary>
		public override bool HasExecutionOrder
		{
			get { return true; }
		}

		#endregion

		/// <summary>
		/// Builds a single instance-calls category named from Strings.Instances, sets its
		/// DoesNotAppear flag to false, and attaches a callback that rejects every sub-signature.
		/// </summary>
		private IInputAssistantCategory[] GetInputAssistantInstanceCategories()
		{
			IInputAssistantCategory[] cats = new IInputAssistantCategory[] { APEnvironment.CreateInstanceCallsInputAssistantCategory() };
			cats[0].Name = Strings.Instances;
			((IInputAssistantCategory2)cats[0]).SetFlag(CategoryFlags.DoesNotAppear, false);
			(cats[0] as IInstanceCallsInputAssistantCategory).CallbackSubSignature = OnInputAssistantInstanceCallsAcceptSubSignature;
			return cats;
		}

		/// <summary>
		/// Returning false for every candidate means no sub-signature is ever accepted by this
		/// category.
		/// </summary>
		private bool OnInputAssistantInstanceCallsAcceptSubSignature(IPreCompileContext pcc, ISignature signature, ISignature signSub)
		{
			return false;
		}

		/// <summary>
		/// Without a specific text, the box offers the same categories as when its type text is
		/// edited.
		/// </summary>
		public override IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{
				return GetInputAssistantTypeCategories();
			}
		}

		/// <summary>
		/// Chooses categories from the text being edited, compared by Id. The type text gets the
		/// type categories, the instance text gets the instance categories, and pin texts get null.
		/// A slot that does not exist gets Id -1 so that it never matches.
		/// </summary>
		public override IInputAssistantCategory[] GetInputAssistantCategoriesForText(ICFCText text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			// type or instance
			int nTypeIndex = Inputs.Count + Outputs.Count;
			int nInstanceIndex = Inputs.Count + Outputs.Count + 1;

			long nTypeTextId = nTypeIndex >= 0 && nTypeIndex < Texts.Count ? Texts[nTypeIndex].Id : -1;
			long nInstanceTextId = nInstanceIndex >= 0 && nInstanceIndex < Texts.Count ? Texts[nInstanceIndex].Id : -1;

			if (text.Id == nTypeTextId)
			{
				return GetInputAssistantTypeCategories();
			}
			else if (text.Id == nInstanceTextId)
			{
				return GetInputAssistantInstanceCategories();
			}
			return null;
		}

		/// <summary>
		/// The type name follows all pin texts in Texts. It is null when Texts is too short;
		/// OperatorInfo and several call builders use it without checking for null.
		/// </summary>
		internal string Name
		{
			get
			{
				int nIndex = Inputs.Count + Outputs.Count;
				if (nIndex >= 0 && nIndex < Texts.Count)
					return ((ICFCText)Texts[nIndex]).Text;
				return null;
			}
		}

		/// <summary>
		/// The instance text sits one slot after the type name.
		/// </summary>
		internal string Instance
		{
			get
			{
				int nIndex = Inputs.Count + Outputs.Count + 1;
				if (nIndex >= 0 && nIndex < Texts.Count)
					return ((ICFCText)Texts[nIndex]).Text;
				return null;
			}
		}

		/// <summary>
		/// Looks up the upper-cased name (invariant culture), so "add" and "ADD" find the same
		/// entry. Conversion names are not in the table and give null.
		/// </summary>
		private OperatorInfo OperatorInfo
		{
			get
			{
				OperatorInfo info;
				OPERATORS.TryGetValue(Name.ToUpperInvariant(), out info);
				return info;
			}
		}

		/// <summary>
		/// Case-sensitive: "INT_TO_REAL" matches and "int_to_real" does not.
		/// </summary>
		private bool IsConversionOperator
		{
			get
			{
				string sName = Name;
				return sName != null && sName.IndexOf("_TO_") >= 0;
			}
		}
		
		/// <summary>
		/// Names that start with "TO_", such as "TO_INT", match here but not in
		/// IsConversionOperator, because they have nothing before the "_TO_" pattern.
		/// </summary>
		private bool IsOverloadedConversionOperator
		{
			get
			{
				string sName = Name;
				return sName != null && sName.IndexOf("TO_") == 0;
			}
		}

		/// <summary>
		/// These accessors use direct casts and no range check, so a wrong item type throws
		/// InvalidCastException and a bad index fails inside the list.
		/// </summary>
		private ICFCPin GetInput(int nIndex)
		{
			return (ICFCPin)_inputs[nIndex];
		}

		private ICFCPin GetOutput(int nIndex)
		{
			return (ICFCPin)_outputs[nIndex];
		}

		private ICFCParameter GetParameter(int nIndex)
		{
			return (ICFCParameter)_parameters[nIndex];
		}

		/// <summary>
		/// Input texts occupy the first Inputs.Count slots of Texts, so the input index is used
		/// unchanged. An out-of-range index gives null.
		/// </summary>
		private string GetInputText(int nIndex)
		{
			if (nIndex >= 0 && nIndex < Texts.Count)
				return ((ICFCText)Texts[nIndex]).Text;
			return null;
		}

		private ICFCText GetInputCFCText(int nIndex)
		{
			if (nIndex >= 0 && nIndex < Texts.Count)
				return (ICFCText)Texts[nIndex];
			return null;
		}

		/// <summary>
		/// Output texts follow the input texts, so output i sits at Texts[Inputs.Count + i]. With 3
		/// inputs, output 1 is Texts[4].
		/// </summary>
		private string GetOutputText(int nIndex)
		{
			nIndex += Inputs.Count;
			if (nIndex >= 0 && nIndex < Texts.Count)
				return ((ICFCText)Texts[nIndex]).Text;
			return null;
		}

		private ICFCText GetOutputCFCText(int nIndex)
		{
			nIndex += Inputs.Count;
			if (nIndex >= 0 && nIndex < Texts.Count)
				return (ICFCText)Texts[nIndex];
			return null;
		}

		private void GetArgListExcludingEN(bool bNoErrors, out LList<string> errorList, out string argList, out string additionalStatements, out IList<string> earlyExpressions)
		{
			errorList = null;
			earlyExpressions = new List<string>();
			LStringBuilder sb = new LStringBuilder();
			LStringBuilder sbv = new LStringBuilder();
			switch (KindOfCall)
			{
				case KindOfCall.Program:
				case KindOfCall.Instance:
				case KindOfCall.ProgramAction:
				case KindOfCall.InstanceAction:
					bool first1 = true;
					for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
					{
						ICFCConnection conn = null;
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
							APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
						{
							CorruptedDataException exc;
							conn = GetInputConnectionChecked(i, out exc);
							if (exc != null)
							{
								if (errorList == null)
									errorList = new LList<string>();
								errorList.Add(GetErrorPragma(exc.Reason));
							}
						}
						else
						{
							conn = GetInputConnection(i);
						}
						string arg1 = conn != null ? conn.GetExpression(0) : null;
						string processValueArg;
						var inputPin = Inputs[i] as ICFCPin;
						string stType;
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0)
							&& UseImplicitVariableForProcessValue(inputPin, out stType))
						{
							processValueArg = GetImplicitVariable(i, false);
						}
						else
						{
							processValueArg = Common.GetStructureValueInput(arg1, inputPin, out var _);
						}
						if (!string.IsNullOrEmpty(processValueArg))
							arg1 = processValueArg;

						if (arg1 != null)
						{
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
							{
								// When the process-value service returns expressions, this input
								// is left out of the argument list entirely. GetCall writes those
								// expressions before the call as "{nobp} Name.expr; {bp}" lines
								// for Program and Instance calls.
								var strings = ProcessValueService.GetEarlyExpressions(GetInput(i), conn, arg1, GetInputText(i));
								if (strings != null)
								{
									earlyExpressions.AddRange(strings);
									continue;
								}
							}
							// The first-argument flag puts separators only between emitted
							// arguments, so skipped inputs leave no stray commas.
							if (first1)
								first1 = false;
							else
								sb.Append(", ");
							if (GetInput(i).Negated)
								sb.AppendFormat("{0} := NOT({1})", GetInputText(i), arg1);
							else
								sb.AppendFormat("{0} := {1}", GetInputText(i), arg1);
						}
					}
					break;

				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					bool first2 = true;
					// With extensible inputs, arguments are positional: "a, b" instead of "IN1 :=
					// a, IN2 := b". Negation is still written as NOT(...).
					bool extInputs = _bContainsExtensibleInputs && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 8, 0);
					for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
					{
						ICFCConnection conn = null;
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
							APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
						{
							CorruptedDataException exc;
							conn = GetInputConnectionChecked(i, out exc);
							if (exc != null)
							{
								if (errorList == null)
									errorList = new LList<string>();
								errorList.Add(GetErrorPragma(exc.Reason));
							}
						}
						else
						{
							conn = GetInputConnection(i);
						}
						string arg = conn != null ? conn.GetExpression(0) : null;

						if (bNoErrors && arg == null)
							arg = "ExpressionExpectedAtTheInputOfTheBox";
						if (arg != null)
						{
							if (first2)
								first2 = false;
							else
								sb.Append(", ");
							if (extInputs)
							{
								if (GetInput(i).Negated)
									sb.AppendFormat("NOT({0})", arg);
								else
									sb.AppendFormat("{0}", arg);
							}
							else
							{
								if (GetInput(i).Negated)
									sb.AppendFormat("{0} := NOT({1})", GetInputText(i), arg);
								else
									sb.AppendFormat("{0} := {1}", GetInputText(i), arg);
							}
						}
						else
						{
							if (errorList == null)
								errorList = new LList<string>();
							string stError = string.Format(Strings.ExpressionExpectedAtTheInputOfTheBox, GetInputText(i), Name);
							errorList.Add(GetErrorPragma(stError));
						}
					}
					/* assignment to the output pin variable (action) or the method result variable (method) */
					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0))
					{
						int nResultIndex = GetMainOutputIndex();
						for (int i = EnEno ? 1 : 0; i < Outputs.Count; ++i)
						{
							if (i != nResultIndex)
							{
								if (first2)
									first2 = false;
								else
									sb.Append(", ");
								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
								{
									sb.AppendFormat("{0} => {1}", GetOutputText(i), GetExpression(i));
									if (GetOutput(i).Negated)
									{
										sbv.AppendFormat("{0} := NOT({0}); ", GetExpression(i));
									}
								}
								else if (GetOutput(i).Negated)
									sb.AppendFormat("NOT({0}) => {1}", GetOutputText(i), GetExpression(i));
								else
									sb.AppendFormat("{0} => {1}", GetOutputText(i), GetExpression(i));
							}
						}
					}
					else
					{
						for (int i = EnEno ? 2 : 1; i < Outputs.Count; ++i)
						{
							if (first2)
								first2 = false;
							else
								sb.Append(", ");
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
							{
								sb.AppendFormat("{0} => {1}", GetOutputText(i), GetExpression(i));
								if (GetOutput(i).Negated)
								{
									sbv.AppendFormat("{0} := NOT({0}); ", GetExpression(i));
								}
							}
							else if (GetOutput(i).Negated)
								sb.AppendFormat("NOT({0}) => {1}", GetOutputText(i), GetExpression(i));
							else
								sb.AppendFormat("{0} => {1}", GetOutputText(i), GetExpression(i));
						}
					}

					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 1, 0)
						&& KindOfCall == KindOfCall.LocalMethod
						&& !string.IsNullOrEmpty(Instance)
						&& Instance.Trim().Length > 0
						&& Instance.ToUpperInvariant() != "SUPER^"
						&& Instance.ToUpperInvariant() != "THIS^")
					{
						if (errorList == null)
							errorList = new LList<string>();
						string stError = Strings.SuperOrThisExpected;
						errorList.Add(GetErrorPragma(stError));
					}
					break;

				default:
					// Other kinds have no argument list. Outside debug builds, Debug.Fail does
					// nothing and the out strings are empty.
					Debug.Fail("No arglist for this kind of call: " + KindOfCall);
					break;
			}

			argList = sb.ToString();
			additionalStatements = sbv.ToString();
		}

		private string GetCall(bool bNoErrors)
		{
			LStringBuilder sb = new LStringBuilder();
			IList<string> earlyExpressions;
			KindOfCall kindOfCall = KindOfCall;
			if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 1, 0))
			{
				if (kindOfCall == KindOfCall.LocalMethod)
					kindOfCall = KindOfCall.Method;
				if (kindOfCall == KindOfCall.LocalAction)
					kindOfCall = KindOfCall.Operator;
			}
			switch (kindOfCall)
			{
				case KindOfCall.Program:
				case KindOfCall.ProgramAction:
					{
						/* Nur ASSIGNMENTS: "Name(args);" */
						LList<string> error;
						string argList;
						string additionalInputAssignments;
						GetArgListExcludingEN(bNoErrors, out error, out argList, out additionalInputAssignments, out earlyExpressions);

						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
						{
							foreach (string addInputAss in earlyExpressions)
							{
								sb.AppendLine("{nobp} " + Name + "." + addInputAss + "; {bp}");
							}
						}

						// Program outputs are read afterwards as Name.pin members by
						// GetExpression, so no result assignment is written here.
						sb.AppendFormat("{0}({1}); ", Name, argList);
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
							sb.Append(additionalInputAssignments);
						break;
					}
				case KindOfCall.Instance:
					{
						/* parameter assignment: "Instance.Param := Value;"
						 * assignment: "Instance(args);"
						 * cast check: "Instance.checkCast(\"Name\")" 
						 */
						// parameter assignments
						if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 7, 0) || Common.AvoidImprovedParameterInitialization(OwnerObject))
						{
							for (int i = 0; i < Parameters.Count; ++i)
							{
								ICFCParameter param = GetParameter(i);
								if (param.Value != null && param.Value.Trim().Length > 0)
									sb.AppendFormat("{0}.{1} := {2}; ", Instance, param.Identifier, param.Value);
							}
						}
						LList<string> error;
						string argList;
						string additionalInputAssignments;
						GetArgListExcludingEN(bNoErrors, out error, out argList, out additionalInputAssignments, out earlyExpressions);
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
						{
							foreach (string addInputAss in earlyExpressions)
							{
								sb.AppendLine("{nobp} " + Instance + "." + addInputAss + "; {bp}");
							}
						}
						
						sb.AppendFormat("{0}({1}); ", Instance, argList);
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
							sb.Append(additionalInputAssignments);
						sb.Append(AssertNameInstanceMatch(false));
						break;
					}
				case KindOfCall.InstanceAction:
					{
						/* parameter assignment: "Instance.Param := Value;"
						 * assignment: "Instance.Method(args);"
						 * cast check: "Instance.checkCast(\"Instance\")" 
						 */
						int idx = Name.LastIndexOf('.');
						if (idx >= 0)
						{
							string stMethod = Name.Substring(idx + 1);
							if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 7, 0) || Common.AvoidImprovedParameterInitialization(OwnerObject))
							{
								for (int i = 0; i < Parameters.Count; ++i)
								{
									ICFCParameter param = GetParameter(i);
									if (param.Value != null && param.Value.Trim().Length > 0)
										sb.AppendFormat("{0}.{1} := {2}; ", Instance, param.Identifier, param.Value);
								}
							}
							LList<string> error;
							string argList;
							string additionalInputAssignments;
							GetArgListExcludingEN(bNoErrors, out error, out argList, out additionalInputAssignments, out earlyExpressions);
							sb.AppendFormat("{0}.{1}({2}); ", Instance, stMethod, argList);
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
								sb.Append(additionalInputAssignments);
							sb.Append(AssertNameInstanceMatch(true));
						}
						else if (!bNoErrors)
						{
							string stErr = string.Format(Strings.InvalidActionIdentifier, Name);
							sb.Append(GetErrorPragma(stErr));
						}
						break;
					}
				// Actions take no arguments, so only "Name(); " is written.
				case KindOfCall.Action:
					{
						sb.AppendFormat("{0}(); ", Name);
						break;
					}
				case KindOfCall.Function:
					{
						string argList;
						LList<string> error;
						string additionalInputAssignments;
						GetArgListExcludingEN(bNoErrors, out error, out argList, out additionalInputAssignments, out earlyExpressions);
						if (error == null || error.Count == 0)
						{
							int nResultIndex = GetMainOutputIndex();
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nResultIndex == -1)
							{
								sb.AppendFormat("{0}({1}); ", Name, argList);
							}
							else
							{
								int offset = EnEno ? 1 : 0;
								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nResultIndex > -1)
									offset = nResultIndex;

								if (offset < Outputs.Count)
								{
									bool bNeg = GetOutput(offset).Negated;
									if (bNeg)
										sb.AppendFormat("{0} := NOT({1}({2})); ", GetExpression(offset), Name, argList);
									else
										sb.AppendFormat("{0} := {1}({2}); ", GetExpression(offset), Name, argList);
								}
							}
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
								sb.Append(additionalInputAssignments);
						}
						else
						{
							foreach (string err in error)
							{
								sb.AppendFormat("{0}", err);
							}
						}
						break;
					}
				case KindOfCall.Method:
					{
						int idx = Name.LastIndexOf('.');
						if (idx >= 0)
						{
							string stMethod = Name.Substring(idx + 1);
							string argList;
							LList<string> error;
							string additionalInputAssignments;
							GetArgListExcludingEN(bNoErrors, out error, out argList, out additionalInputAssignments, out earlyExpressions);
							if (error == null || error.Count == 0)
							{
								int nResultIndex = GetMainOutputIndex();
								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nResultIndex == -1)
								{
									sb.AppendFormat("{0}.{1}({2}); ", Instance, stMethod, argList);
								}
								else
								{
									int offset = EnEno ? 1 : 0;
									if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nResultIndex > -1)
										offset = nResultIndex;

									if (offset < Outputs.Count)
									{
										bool bNeg = GetOutput(offset).Negated;
										if (bNeg)
											sb.AppendFormat("{0} := NOT({1}.{2}({3})); ", GetExpression(offset), Instance, stMethod, argList);
										else
											sb.AppendFormat("{0} := {1}.{2}({3}); ", GetExpression(offset), Instance, stMethod, argList);
									}
								}

								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
									sb.Append(additionalInputAssignments);
								sb.Append(AssertNameInstanceMatch(true));
							}
							else
							{
								foreach (string err in error)
								{
									sb.AppendFormat("{0}", err);
								}
							}
						}
						else if (!bNoErrors)
						{
							string stErr = string.Format(Strings.InvalidMethodIdentifier, Name);
							sb.Append(GetErrorPragma(stErr));
						}
						break;
					}
				case KindOfCall.Operator:
					{
						OperatorInfo info = this.OperatorInfo;
						if (info != null || IsConversionOperator || IsOverloadedConversionOperator)
						{
							LList<string> listArgs = new LList<string>();
							LList<string> listErrors = null;

							// ignore Short Circuit Operators if they occur in compiler version < 3.5.4.0
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 4, 0))
							{
								if (Common.IsShortCircuitOperator(info))
								{
									if (listErrors == null)
										listErrors = new LList<string>();
									listErrors.Add(GetErrorPragma(Strings.ShortCircuitingOperatorNotSupported));
								}
							}

							for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
							{
								ICFCConnection c = null;
								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
									APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
								{
									CorruptedDataException exc;
									c = GetInputConnectionChecked(i, out exc);
									if (exc != null)
									{
										if (listErrors == null)
											listErrors = new LList<string>();
										listErrors.Add(GetErrorPragma(exc.Reason));
									}
								}
								else
								{
									c = GetInputConnection(i);
								}
								string str = c != null ? c.GetExpression(0) : null;
								// In no-error mode the literal
								// ExpressionExpectedAtTheInputOfTheBox2 fills a missing operand,
								// so the operand count does not change.
								if (str == null && bNoErrors)
									str = "ExpressionExpectedAtTheInputOfTheBox2";
								if (str != null)
								{
									if (GetInput(i).Negated)
										listArgs.Add(string.Format("NOT({0})", str));
									else
										listArgs.Add(str);
								}
								else
								{
									if (listErrors == null)
										listErrors = new LList<string>();
									string stErr = Strings.ExpressionExpectedAtTheInputOfTheBox2;
									// Pin numbers in this message count from 1 and skip EN: with
									// EnEno, index 1 is reported as pin "1", and without EnEno,
									// index 0 is pin "1".
									string stPIN = (i + (EnEno ? 0 : 1)).ToString();
									string err = string.Format(stErr, stPIN, Name);
									listErrors.Add(GetErrorPragma(err));
								}
							}
							if (listErrors == null || listErrors.Count == 0)
							{
								LStringBuilder call = new LStringBuilder();
								// Infix operators are joined by their symbol, with each operand in
								// parentheses from 3.5.3.0. Other operators use call syntax with
								// the table name, or with the box name for conversions that are
								// not in the table.
								if (info != null && info.Infix)
								{
									for (int i = 0; i < listArgs.Count; ++i)
									{
										if (i > 0)
											call.AppendFormat(" {0} ", info.Name);
										if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 3, 0))
											call.Append(listArgs[i]);
										else
										{
											call.Append("(");
											call.Append(listArgs[i]);
											call.Append(")");
										}
									}
								}
								else
								{
									for (int i = 0; i < listArgs.Count; ++i)
									{
										if (i > 0)
											call.Append(", ");
										call.Append(listArgs[i]);
									}
									if (info != null)
										call = new LStringBuilder(string.Format("{0}({1})", info.Name, call));
									else
										call = new LStringBuilder(string.Format("{0}({1})", Name, call));
								}
								// The result goes to the implicit variable of output 1 with
								// EN/ENO, otherwise output 0. For example, inputs a and b on SUB
								// give "v := (a) - (b); " from 3.5.3.0.
								int offset = EnEno ? 1 : 0;
								if (offset < Outputs.Count)
								{
									bool bNeg = GetOutput(offset).Negated;
									if (bNeg)
										sb.AppendFormat("{0} := NOT({1}); ", GetExpression(offset), call);
									else
										sb.AppendFormat("{0} := {1}; ", GetExpression(offset), call);
								}
							}
							else
							{
								foreach (string stError in listErrors)
								{
									sb.AppendFormat("{0}", stError);
								}
							}
						}
						else if (!bNoErrors)
						{
							string stErr = string.Format(Strings.UnknownOperator, Name);
							sb.Append(GetErrorPragma(stErr));
						}
						break;
					}
				case KindOfCall.LocalMethod:
					{
						GetCallLocalMethod(bNoErrors, sb);
						break;
					}
				case KindOfCall.LocalAction:
					{
						sb.AppendFormat("{0}();", Name);
						break;
					}
				default:
					{
						string stErr = string.Format(Strings.UnknownKindOfCall, Name);
						sb.Append(GetErrorPragma(stErr));
						break;
					}
			}
			return sb.ToString();
		}

		private void GetCallLocalMethod(bool bNoErrors, LStringBuilder sbCall)
		{
			LList<string> error;
			string argList;
			string additionalInputAssignments;
			IList<string> earlyExpressions;
			GetArgListExcludingEN(bNoErrors, out error, out argList, out additionalInputAssignments, out earlyExpressions);

			if (error == null || error.Count == 0)
			{
				int outputIdx = EnEno ? 1 : 0;
				int nMainOutputIdx = GetMainOutputIndex();
				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nMainOutputIdx > -1)
					outputIdx = nMainOutputIdx;

				if (outputIdx < Outputs.Count)
				{
					GetCallLocalMethodCheckInstanceprovided(sbCall, argList, outputIdx, nMainOutputIdx);
					if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 1, 0))
						sbCall.Append(additionalInputAssignments);
				}
				else if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 17, 0) && nMainOutputIdx == -1)//Type Method without any outputs implemented
					sbCall.AppendFormat("{0}({1}); ", Name, argList);
				else if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 5, 0))
					sbCall.AppendFormat("{0}(); ", Name);
			}
			else
			{
				foreach (string err in error)
				{
					sbCall.AppendFormat("{0}", err);
				}
			}
		}

		private void GetCallLocalMethodCheckInstanceprovided(LStringBuilder sbCall, string stArgList, int nOutputIdx, int nMainOutputIdx)
		{
			if (!string.IsNullOrEmpty(Instance) && Instance.Trim().Length > 1)
			{
				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nMainOutputIdx == -1)
				{
					sbCall.AppendFormat("{0}.{1}({2}); ", Instance, Name, stArgList);
				}
				else
				{
					// #14842
					if (GetOutput(nOutputIdx).Negated)
						sbCall.AppendFormat("{0} := NOT({1}.{2}({3})); ", GetExpression(nOutputIdx), Instance, Name, stArgList);
					else
						sbCall.AppendFormat("{0} := {1}.{2}({3}); ", GetExpression(nOutputIdx), Instance, Name, stArgList);
				}
			}
			else
			{
				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 4, 3, 0) && nMainOutputIdx == -1)
				{
					sbCall.AppendFormat("{0}({1}); ", Name, stArgList);
				}
				else
				{
					// #14842
					if (GetOutput(nOutputIdx).Negated)
						sbCall.AppendFormat("{0} := NOT({1}({2})); ", GetExpression(nOutputIdx), Name, stArgList);
					else
						sbCall.AppendFormat("{0} := {1}({2}); ", GetExpression(nOutputIdx), Name, stArgList);
				}
			}
		}
	
		/// <summary>
		/// Builder form of GetCall. Most kinds gather input assignments, output bindings and errors
		/// through the Get…ExcludingEN(O) helpers into errorList. Operators are not modelled
		/// structurally; their ST text from GetCall is parsed back instead. When a branch produces
		/// nothing, an empty sequence is returned.
		/// </summary>
		private ILanguageModelStatement GetCallStatement(ICFCLanguageModelBuilder builder, bool noErrors)
		{
			LList<ILanguageModelStatement> errorList = new LList<ILanguageModelStatement>();
			var AllowsExtensibleInputs = _bContainsExtensibleInputs && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 8, 0) &&
				builder is ICFCLanguageModelBuilder5;
			IList<string> extInputAssigns = new List<string>();
			switch (KindOfCall)
			{
				case KindOfCall.Program:
				case KindOfCall.ProgramAction:
					{
						var inputAssignments = GetInputAssignmentsExcludingEN(builder, noErrors, errorList, out extInputAssigns);
						var outputAssignments = GetOutputAssignmentsExcludingENO(builder, noErrors, errorList);
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
							APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
						{
							if (!noErrors)
							{
								var seq = builder.CreateSequenceStatement();
								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
								{
									foreach (string str in extInputAssigns)
									{
										var extInputAssignSt = Name + "." + str + ";";
										seq.AddStatement(builder.ParseSTSnippet(extInputAssignSt));
									}
								}
								seq.AddStatement(builder.CreateCallStatement(null, false, Name, inputAssignments, outputAssignments));
								foreach (ILanguageModelStatement st in errorList)
								{
									seq.AddStatement(st);
								}
								return seq;
							}
						}
						return builder.CreateCallStatement(null, false, Name, inputAssignments, outputAssignments);
					}

				case KindOfCall.Instance:
					{
						// The block holds, in order: legacy parameter writes, early process-value
						// snippets, parameter-conflict warnings, the call, the type assertion and,
						// on the checked-lookup versions, the errors.
						ISequenceStatement block = builder.CreateSequenceStatement();
						if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 7, 0)
							|| Common.AvoidImprovedParameterInitialization(OwnerObject))
							for (int i = 0; i < Parameters.Count; ++i)
							{
								ICFCParameter param = GetParameter(i);
								if (param.Value != null && param.Value.Trim().Length > 0)
								{
									var lhs = builder.CreateCompoAccessExpression(Instance, param.Identifier);
									var rhs = builder.CreateExpression(param.Value);
									var assignment = builder.CreateAssignmentStatement(lhs, rhs);
									block.AddStatement(assignment);
								}
							}
						var inputAssignments = GetInputAssignmentsExcludingEN(builder, noErrors, errorList, out extInputAssigns);
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
						{
							foreach (string str in extInputAssigns)
							{
								var extInputAssignSt = Instance + "." + str + ";";
								block.AddStatement(builder.ParseSTSnippet(extInputAssignSt));
							}
						}

						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 3, 50) && builder is ICFCLanguageModelBuilder2)
						{
							foreach (IAssignmentExpression inputASS in inputAssignments.Where(p => Parameters.Cast<ICFCParameter>().Any(q => q.Identifier == p.LValue.ToString())))
							{
								block.AddStatement((builder as ICFCLanguageModelBuilder2).CreateWarningStatement(Strings.InputAlreadyDefinedByAParameter, inputASS.LValue.ToString()));
							}
						}
						var outputAssignments = GetOutputAssignmentsExcludingENO(builder, noErrors, errorList);
						{
							ILanguageModelStatement call = null;
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 11, 0)
									&& !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0)
									&& Forced
									&& builder is ICFCLanguageModelBuilder6)
							{
								var inoutAssignments = GetInputAssignmentsExcludingEN(builder, noErrors, errorList, out extInputAssigns, true);
								foreach (IAssignmentExpression inoutAssignment in inoutAssignments)
								{
									var stInOutAssignment = inoutAssignment?.ToString();
									if (!string.IsNullOrEmpty(stInOutAssignment))
									{
										inputAssignments.RemoveAll(p => p.ToString().Equals(stInOutAssignment, StringComparison.InvariantCultureIgnoreCase));
									}
								}

								call = ((ICFCLanguageModelBuilder6)builder).CreateCallStatement(null, false, Instance, inputAssignments, outputAssignments, true, inoutAssignments);
							}
							else
							{
								call = builder.CreateCallStatement(null, false, Instance, inputAssignments, outputAssignments);
							}
							block.AddStatement(call);
							{
								ILanguageModelStatement typeCheck = builder.CreateTypeAssertionStatement(Instance, Name, false);
								block.AddStatement(typeCheck);

								if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
									APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
								{
									if (!noErrors)
									{
										foreach (ILanguageModelStatement st in errorList)
										{
											block.AddStatement(st);
										}
									}
								}
								return block;
							}
						}
					}
				case KindOfCall.InstanceAction:
					{
						ISequenceStatement block = builder.CreateSequenceStatement();
						// Same "Type.Action" split as in GetCall. Here, however, early
						// process-value expressions are discarded rather than emitted.
						int idx = Name.LastIndexOf('.');
						if (idx >= 0)
						{
							string stMethod = Name.Substring(idx + 1);
							if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 7, 0)
								|| Common.AvoidImprovedParameterInitialization(OwnerObject))
								for (int i = 0; i < Parameters.Count; ++i)
								{
									ICFCParameter param = GetParameter(i);
									if (param.Value != null && param.Value.Trim().Length > 0)
									{
										var lhs = builder.CreateCompoAccessExpression(Instance, param.Identifier);
										var rhs = builder.CreateExpression(param.Value);
										var assignment = builder.CreateAssignmentStatement(lhs, rhs);
										block.AddStatement(assignment);
									}
								}
							var inputAssignments = GetInputAssignmentsExcludingEN(builder, noErrors, errorList, out extInputAssigns);
							var outputAssignments = GetOutputAssignmentsExcludingENO(builder, noErrors, errorList);
							ILanguageModelStatement call = builder.CreateCallStatement(null, false, Instance + "." + stMethod, inputAssignments, outputAssignments);
							block.AddStatement(call);
							ILanguageModelStatement check = builder.CreateTypeAssertionStatement(Instance, Name, true);
							block.AddStatement(check);
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
								APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
							{
								if (!noErrors)
								{
									foreach (ILanguageModelStatement stat in errorList)
									{
										block.AddStatement(stat);
									}
								}
							}
							return block;
						}
						// Without a dot, an error statement is returned unless noErrors is set; in
						// that case the method falls through to the empty-sequence result.
						if (!noErrors)
						{
							ILanguageModelStatement errorStat = builder.CreateErrorStatement(Strings.InvalidActionIdentifier, Name);
							return errorStat;
						}
						break;
					}

				case KindOfCall.Action:
					{
						// Actions and local actions are called with no inputs and no outputs.
						ILanguageModelStatement call = builder.CreateCallStatement(null, false, Name, null, null);
						return call;
					}

				case KindOfCall.Function:
					{
						List<IExpression> inputVariables = null;
						List<IAssignmentExpression> inputAssignments = null;

						// Output bindings cover every output except ENO and the result pin. Input
						// values then come either as positional expressions or as formal
						// assignments.
						var outputAssignments = GetOutputAssignmentsExcludingENO(builder, noErrors, errorList);

						if (AllowsExtensibleInputs)
							inputVariables = GetInputExpressionsExcludingEN(builder, noErrors, errorList, true);
						else
							inputAssignments = GetInputAssignmentsExcludingEN(builder, noErrors, errorList, out extInputAssigns);

						// Any collected error replaces the call with a sequence holding only the
						// error statements.
						if (errorList == null || errorList.Count == 0)
						{
							int offset = EnEno ? 1 : 0;
							int nIndexResult = GetMainOutputIndex();
							if (AllowsExtensibleInputs)
							{
								if (nIndexResult == -1)
								{
									ILanguageModelStatement call = ((ICFCLanguageModelBuilder5)builder).CreateNonFormalCallStatement(null, false, Name, inputVariables, outputAssignments);
									return call;
								}
								else
								{
									if (nIndexResult >= 0)
										offset = nIndexResult;

									if (offset < Outputs.Count)
									{
										// CurrentItem is pointed at the result pin's text while
										// the left-hand expression is built, then set back to the
										// box.
										builder.CurrentItem = GetOutputCFCText(offset);
										IExpression lhs = GetExpression(builder, offset);
										bool bNeg = GetOutput(offset).Negated;
										builder.CurrentItem = this;
										return ((ICFCLanguageModelBuilder5)builder).CreateNonFormalCallStatement(lhs, bNeg, Name, inputVariables, outputAssignments);
									}
								}
							}
							else
							{
								if (nIndexResult == -1)
								{
									ILanguageModelStatement call = builder.CreateCallStatement(null, false, Name, inputAssignments, outputAssignments);
									return call;
								}
								else
								{
									if (nIndexResult >= 0)
										offset = nIndexResult;

									if (offset < Outputs.Count)
									{
										builder.CurrentItem = GetOutputCFCText(offset);
										IExpression lhs = GetExpression(builder, offset);
										bool bNeg = GetOutput(offset).Negated;
										builder.CurrentItem = this;
										ILanguageModelStatement call = builder.CreateCallStatement(lhs, bNeg, Name, inputAssignments, outputAssignments);
										return call;
									}
								}
							}
						}
						else
						{
							ISequenceStatement seq = builder.CreateSequenceStatement();
							foreach (ILanguageModelStatement stat in errorList)
							{
								seq.AddStatement(stat);
							}
							return seq;
						}
						break;
					}

				case KindOfCall.Method:
					{
						// Unlike the function case, a successful method call is always followed by
						// a type assertion on the instance inside one sequence. A dot-less name
						// gives InvalidMethodIdentifier unless noErrors is set.
						int idx = Name.LastIndexOf('.');
						if (idx >= 0)
						{
							string stMethod = Name.Substring(idx + 1);
							List<IExpression> inputVariables = null;
							List<IAssignmentExpression> inputAssignments = null;
							var outputAssignments = GetOutputAssignmentsExcludingENO(builder, noErrors, errorList);
							if (AllowsExtensibleInputs)
								inputVariables = GetInputExpressionsExcludingEN(builder, noErrors, errorList, true);
							else
								inputAssignments = GetInputAssignmentsExcludingEN(builder, noErrors, errorList, out extInputAssigns);

							if (errorList == null || errorList.Count == 0)
							{
								// The sequence collects the call and the assertion. If no output
								// exists at the chosen index, only the assertion ends up in it.
								ISequenceStatement block = builder.CreateSequenceStatement();
								int nIndexResult = GetMainOutputIndex();
								if (AllowsExtensibleInputs)
								{
									if (nIndexResult == -1)
									{
										ILanguageModelStatement call = ((ICFCLanguageModelBuilder5)builder).CreateNonFormalCallStatement(null, false, Instance + "." + stMethod, inputVariables, outputAssignments);
										block.AddStatement(call);
									}
									else
									{
										int offset = EnEno ? 1 : 0;
										if (nIndexResult >= 0)
											offset = nIndexResult;

										if (offset < Outputs.Count)
										{
											IExpression lhs = GetExpression(builder, offset);
											bool bNeg = GetOutput(offset).Negated;
											ILanguageModelStatement call = ((ICFCLanguageModelBuilder5)builder).CreateNonFormalCallStatement(lhs, bNeg, Instance + "." + stMethod, inputVariables, outputAssignments);
											block.AddStatement(call);
										}
									}
								}
								else if (nIndexResult == -1)
								{
									ILanguageModelStatement call = builder.CreateCallStatement(null, false, Instance + "." + stMethod, inputAssignments, outputAssignments);
									block.AddStatement(call);
								}
								else
								{
									int offset = EnEno ? 1 : 0;
									if (nIndexResult >= 0)
										offset = nIndexResult;

									if (offset < Outputs.Count)
									{
										IExpression lhs = GetExpression(builder, offset);
										bool bNeg = GetOutput(offset).Negated;
										ILanguageModelStatement call = builder.CreateCallStatement(lhs, bNeg, Instance + "." + stMethod, inputAssignments, outputAssignments);
										block.AddStatement(call);
									}
								}
								ILanguageModelStatement check = builder.CreateTypeAssertionStatement(Instance, Name, true);
								block.AddStatement(check);
								return block;
							}

							ISequenceStatement seq = builder.CreateSequenceStatement();
							foreach (ILanguageModelStatement stat in errorList)
							{
								seq.AddStatement(stat);
							}
							return seq;
						}
						if (!noErrors)
						{
							ILanguageModelStatement errorStat = builder.CreateErrorStatement(Strings.InvalidMethodIdentifier, Name);
							return errorStat;
						}
						break;
					}

				case KindOfCall.Operator:
					{
						return builder.ParseSTSnippet(PositionPragma + GetCall(noErrors));
					}

				case KindOfCall.LocalMethod:
					{
						// A false result means nothing was produced, and the empty sequence at the
						// end is returned instead.
						if (GetCallStatementProcessLocalMethod(builder, noErrors, errorList, AllowsExtensibleInputs, out var functionResult))
							return functionResult;
						break;
					}

				case KindOfCall.LocalAction:
					{
						ILanguageModelStatement call = builder.CreateCallStatement(null, false, Name, null, null);
						return call;
					}

				default:
					{
						// Kinds not handled above produce an UnknownKindOfCall error statement
						// even when noErrors is set.
						ILanguageModelStatement errorStat = builder.CreateErrorStatement(Strings.UnknownKindOfCall, Name);
						return errorStat;
					}
			}
			return builder.CreateSequenceStatement();
		}
		
		/// <summary>
		/// Returns true with functionResult set whenever it produced a statement, and false when
		/// the chosen output is missing on an old compiler. Collected errors, including a
		/// local-method instance other than THIS^ or SUPER^, come back as a sequence of error
		/// statements.
		/// </summary>
		private bool GetCallStatementProcessLocalMethod(ICFCLanguageModelBuilder builder, bool noErrors, LList<ILanguageModelStatement> errorList, bool bUseExtensibleInputs, out ILanguageModelStatement functionResult)
		{
			functionResult = null;
			List<IExpression> inputExpressions = null;
			List<IAssignmentExpression> inputAssignments = null;

			var outputAssignments = GetOutputAssignmentsExcludingENO(builder, noErrors, errorList);
			if (bUseExtensibleInputs)
				inputExpressions = GetInputExpressionsExcludingEN(builder, noErrors, errorList, true);
			else
				inputAssignments = GetInputAssignmentsExcludingEN(builder, noErrors, errorList, out var _);

			if (errorList == null || errorList.Count == 0)
			{
				int offset = EnEno ? 1 : 0;
				int nIndexResult = GetMainOutputIndex();
				if (nIndexResult >= 0)
					offset = nIndexResult;

				// In this path any non-blank instance counts as provided, unlike the string path,
				// which requires more than one character.
				bool instanceProvided = !string.IsNullOrEmpty(Instance.Trim());

				if (bUseExtensibleInputs)
				{
					return GetCallStatementProcessLocalMethodExtensibleInputs(builder, offset, nIndexResult, inputExpressions, outputAssignments, instanceProvided, out functionResult);
				}
				return GetCallStatementProcessLocalMethodNonExtensibleInputs(builder, offset, nIndexResult, inputAssignments, outputAssignments, instanceProvided, out functionResult);
			}

			ISequenceStatement seq = builder.CreateSequenceStatement();
			foreach (ILanguageModelStatement stat in errorList)
			{
				seq.AddStatement(stat);
			}
			functionResult = seq;
			return true;
		}

		private bool GetCallStatementProcessLocalMethodExtensibleInputs(ICFCLanguageModelBuilder builder, int outputIdx, int mainOutputIdx, List<IExpression> inputExpressions, List<IOutputAssignmentExpression> outputAssignments, bool instanceProvided, out ILanguageModelStatement functionResult)
		{
			functionResult = null;
			if (outputIdx < Outputs.Count)
			{
				string callee;
				if (instanceProvided)
					callee = Instance + "." + Name;
				else
					callee = Name;
				if (mainOutputIdx < 0)//Type Method without any outputs implemented
				{
					ILanguageModelStatement call = ((ICFCLanguageModelBuilder5)builder).CreateNonFormalCallStatement(null, false, callee, inputExpressions, outputAssignments);
					functionResult = call;
					return true;
				}
				else
				{
					builder.CurrentItem = GetOutputCFCText(outputIdx);
					IExpression lhs = GetExpression(builder, outputIdx);
					bool bNeg = GetOutput(outputIdx).Negated;
					builder.CurrentItem = this;
					functionResult = ((ICFCLanguageModelBuilder5)builder).CreateNonFormalCallStatement(lhs, bNeg, callee, inputExpressions, outputAssignments);
					return true;
				}
			}
			else if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 5, 0))
			{
				functionResult = builder.CreateCallStatement(null, false, Name, null, null);
				return true;
			}
			return false;
		}

		private bool GetCallStatementProcessLocalMethodNonExtensibleInputs(ICFCLanguageModelBuilder builder, int outputIdx, int mainOutputIdx, List<IAssignmentExpression> inputAssignments, List<IOutputAssignmentExpression> outputAssignments, bool instanceProvided, out ILanguageModelStatement functionResult)
		{
			functionResult = null;
			if (outputIdx < Outputs.Count)
			{
				string callee = GetCallee(instanceProvided);
				if (mainOutputIdx < 0)//Type Method without any outputs implemented
				{
					ILanguageModelStatement call = builder.CreateCallStatement(null, false, callee, inputAssignments, outputAssignments);
					functionResult = call;
					return true;
				}
				else
				{
					builder.CurrentItem = GetOutputCFCText(outputIdx);
					IExpression lhs = GetExpression(builder, outputIdx);
					bool bNeg = GetOutput(outputIdx).Negated;
					builder.CurrentItem = this;
					ILanguageModelStatement call = builder.CreateCallStatement(lhs, bNeg, callee, inputAssignments, outputAssignments);
					functionResult = call;
					return true;
				}
			}
			else if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 17, 0) && mainOutputIdx < 0)
			{
				string callee = GetCallee(instanceProvided);
				ILanguageModelStatement call = builder.CreateCallStatement(null, false, callee, inputAssignments, outputAssignments);
				functionResult = call;
				return true;
			}
			else if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 5, 0))
			{
				functionResult = builder.CreateCallStatement(null, false, Name, null, null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Qualifies the name with the instance when one is provided, e.g. "THIS^.Reset"; otherwise
		/// returns the bare name.
		/// </summary>
		private string GetCallee(bool instanceProvided)
		{
			string callee;
			if (instanceProvided)
				callee = Instance + "." + Name;
			else
				callee = Name;
			return callee;
		}

		/// <summary>
		/// True when the pin has a defined input value and the member it feeds, looked up in the
		/// precompile context as "Instance.pinText" (or "Name.pinText" without an instance), has a
		/// user-defined type. stType then holds that type's text. A null pin, a missing context or
		/// identifier, or any exception during the lookup gives false with stType empty.
		/// </summary>
		private bool UseImplicitVariableForProcessValue(ICFCPin inputPin, out string stType)
		{
			stType = string.Empty;

			var definedInputValuePin = inputPin as AbstractDefinedInputValuePin;
			try
			{
				if (definedInputValuePin != null && definedInputValuePin.HasDefinedInputValue)
				{
					// The lookup is scoped to the owner object's project and object GUID.
					var context = Common.GetPrecompileContext(Object.OwnerObject.MetaObject.ProjectHandle, Object.OwnerObject.MetaObject.ObjectGuid);

					var identifiers = context?.GetIdentifierInfo(
						Object.OwnerObject.MetaObject.ObjectGuid, 
						(string.IsNullOrEmpty(Instance) ? Name : Instance) + "." + Common.GetTextForPin(inputPin).Text
					);
					
					var identifierInfo = identifiers?.FirstOrDefault();
					if (identifierInfo?.Type?.Class == TypeClass.Userdef)
					{
						stType = identifierInfo.Type.ToString();
						return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Builder counterpart of the input half of GetArgListExcludingEN, returning formal
		/// assignments. bJustInOut keeps only InOut pins and is used for forced instance calls.
		/// Program kinds skip unconnected inputs. Function kinds report them, or use a fixed
		/// variable name when noErrors is set. Errors go into the caller's errorList, which must
		/// not be null.
		/// </summary>
		private List<IAssignmentExpression> GetInputAssignmentsExcludingEN(
			ICFCLanguageModelBuilder builder, 
			bool noErrors, 
			LList<ILanguageModelStatement> errorList, 
			out IList<string> earlyExpressions,
			bool bJustInOut = false
		)
		{
			List<IAssignmentExpression> res = new List<IAssignmentExpression>();
			earlyExpressions = new List<string>();
			KindOfCall kindOfCall = KindOfCall;
			switch (kindOfCall)
			{
				case KindOfCall.Program:
				case KindOfCall.Instance:
				case KindOfCall.ProgramAction:
				case KindOfCall.InstanceAction:
					for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
					{
						var pin = Inputs[i] as ICFCPin;
						// With bJustInOut, pins that are not InOut are skipped; items that are not
						// pins are kept.
						if (bJustInOut && pin != null && pin.Direction != PinDirection.InOut )
							continue;
						ICFCConnection conn = null;

						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
							APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
						{
							CorruptedDataException exc;
							conn = GetInputConnectionChecked(i, out exc);
							if (exc != null)
							{
								ILanguageModelStatement st = builder.CreateErrorStatement(exc.Reason);
								errorList.Add(st);
							}
						}
						else
						{
							conn = GetInputConnection(i);
						}
						IExpression expr = builder.GetExpressionForItem(conn);
						ProcessValueAccess dummy;

						if (builder is ICFCLanguageModelBuilder7)
						{
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0)
								&& builder is ICFCLanguageModelBuilder3 processBuilder
								&& UseImplicitVariableForProcessValue(pin,out var _))
							{
								expr = processBuilder.CreateVariableExpression(GetImplicitVariable(i, false));
							}
							else
							{
								expr = ((ICFCLanguageModelBuilder7)builder).GetStructureValueInputExpression(pin, expr, out dummy);
							}
						}

						if (expr != null)
						{
							IExpression lhs = null;
							if (builder is ICFCLanguageModelBuilder3 && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 5, 0))
								lhs = ((ICFCLanguageModelBuilder3)builder).CreateVariableExpression(GetInputCFCText(i));
							else
								lhs = builder.CreateVariableExpression(GetInputText(i));

							IExpression rhs = expr;
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0))
							{
								var earlyExContent = ProcessValueService.GetEarlyExpressions(GetInput(i), builder, conn, rhs, lhs);
								if (earlyExContent != null)
								{
									earlyExpressions.AddRange(earlyExContent);
									continue;
								}
								if (GetInput(i).Negated)
									rhs = builder.CreateNegatedExpression(rhs);
							}
							else
							{
								if (GetInput(i).Negated)
									rhs = builder.CreateNegatedExpression(rhs);
							}
							IAssignmentExpression assignExp = builder.CreateAssignmentExpression(lhs, rhs, false);
							res.Add(assignExp);
						}
					}
					break;
				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					if (kindOfCall == KindOfCall.LocalMethod)
					{
						// Only LocalMethod checks the instance here, and a blank instance is
						// allowed.
						string stThis = Instance.Trim();
						if (!string.IsNullOrEmpty(stThis) && stThis.ToUpperInvariant() != "SUPER^" && stThis.ToUpperInvariant() != "THIS^")
						{
							ILanguageModelStatement stat = builder.CreateErrorStatement(Strings.SuperOrThisExpected);
							errorList.Add(stat);
						}
					}
					for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
					{
						var pin = Inputs[i] as ICFCPin;
						if (bJustInOut && pin != null && pin.Direction != PinDirection.InOut)
							continue;

						ICFCConnection conn = null;
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
							APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
						{
							CorruptedDataException exc;
							conn = GetInputConnectionChecked(i, out exc);
							if (exc != null)
							{
								ILanguageModelStatement st = builder.CreateErrorStatement(exc.Reason);
								errorList.Add(st);
							}
						}
						else
						{
							conn = GetInputConnection(i);
						}
						IExpression expr = builder.GetExpressionForItem(conn);
						// With noErrors, a missing input becomes a variable named
						// ExpressionExpectedAtTheOutputOfTheBox, so no error is recorded for it.
						if (noErrors && expr == null)
							expr = builder.CreateVariableExpression("ExpressionExpectedAtTheOutputOfTheBox");
						ProcessValueAccess dummy;

						if (builder is ICFCLanguageModelBuilder7)
						{
							if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0)
								&& builder is ICFCLanguageModelBuilder3 processBuilder
								&& UseImplicitVariableForProcessValue(pin, out var _))
							{
								expr = processBuilder.CreateVariableExpression(GetImplicitVariable(i, false));
							}
							else
							{
								expr = ((ICFCLanguageModelBuilder7)builder).GetStructureValueInputExpression(pin, expr, out dummy);
							}
						}

						if (expr != null)
						{
							IExpression lhs = null;
							if (builder is ICFCLanguageModelBuilder3 && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 5, 0))
								lhs = ((ICFCLanguageModelBuilder3)builder).CreateVariableExpression(GetInputCFCText(i));
							else
								lhs = builder.CreateVariableExpression(GetInputText(i));

							IExpression rhs = expr;
							if (GetInput(i).Negated)
								rhs = builder.CreateNegatedExpression(rhs);
							IAssignmentExpression assignExp = builder.CreateAssignmentExpression(lhs, rhs, false);
							res.Add(assignExp);
						}
						else
						{
							ILanguageModelStatement st = builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheBox, GetInputText(i), Name);
							errorList.Add(st);
						}
					}
					break;
			}
			return res;
		}

		/// <summary>
		/// Positional counterpart used with extensible inputs: returns the connected expressions in
		/// pin order, starting after EN, without pin names. For function kinds, a missing
		/// non-extensible input is an error, while a missing extensible input is simply left out,
		/// which shortens the argument list.
		/// </summary>
		private List<IExpression> GetInputExpressionsExcludingEN(
			ICFCLanguageModelBuilder builder, 
			bool noErrors, 
			LList<ILanguageModelStatement> errorList, 
			bool bContainsExtensibleInputs)
		{
			List<IExpression> res = new List<IExpression>();
			switch (KindOfCall)
			{
				case KindOfCall.Program:
				case KindOfCall.Instance:
				case KindOfCall.ProgramAction:
				case KindOfCall.InstanceAction:
					for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
					{
						ICFCConnection conn = null;
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
							APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
						{
							CorruptedDataException exc;
							conn = GetInputConnectionChecked(i, out exc);
							if (exc != null)
							{
								ILanguageModelStatement st = builder.CreateErrorStatement(exc.Reason);
								errorList.Add(st);
							}
						}
						else
						{
							conn = GetInputConnection(i);
						}
						IExpression expr = builder.GetExpressionForItem(conn);
						if (expr != null)
							res.Add(expr);
					}
					break;
				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					if (KindOfCall == KindOfCall.LocalMethod)
					{
						string stThis = Instance.Trim();
						if (!string.IsNullOrEmpty(stThis) && stThis.ToUpperInvariant() != "SUPER^" && stThis.ToUpperInvariant() != "THIS^")
						{
							ILanguageModelStatement stat = builder.CreateErrorStatement(Strings.SuperOrThisExpected);
							errorList.Add(stat);
						}
					}
					for (int i = EnEno ? 1 : 0; i < Inputs.Count; ++i)
					{
						ICFCConnection conn = null;
						if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 10) ||
							APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 50) && !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0))
						{
							CorruptedDataException exc;
							conn = GetInputConnectionChecked(i, out exc);
							if (exc != null)
							{
								ILanguageModelStatement st = builder.CreateErrorStatement(exc.Reason);
								errorList.Add(st);
							}
						}
						else
						{
							conn = GetInputConnection(i);
						}
						IExpression expr = builder.GetExpressionForItem(conn);
						if (noErrors && expr == null)
							expr = builder.CreateVariableExpression("ExpressionExpectedAtTheOutputOfTheBox");

						// Decides whether a missing connection counts as an error: extensible pins
						// may stay unconnected.
						bool isExtensibleInput = IsExtensibleInput(i);
						if (expr != null)
						{
							res.Add(expr);
						}
						else
						{
							if (!isExtensibleInput)
							{
								ILanguageModelStatement st = builder.CreateErrorStatement(Strings.ExpressionExpectedAtTheInputOfTheBox, GetInputText(i), Name);
								errorList.Add(st);
							}
						}
					}
					break;
			}

			return res;
		}
		
		/// <summary>
		/// Only pins that implement ICFCExtensiblePin and report IsExtensiblePin are extensible.
		/// </summary>
		private bool IsExtensibleInput(int i)
		{
			ICFCExtensiblePin extensible = Inputs[i] as ICFCExtensiblePin;
			if( extensible != null && extensible.IsExtensiblePin )
				return true;
			return false;
		}

		/// <summary>
		/// For function kinds, binds every output except ENO and the result pin as "pinText =&gt;
		/// implicit variable" and passes the pin's negation flag to the builder. Other kinds get an
		/// empty list, because their outputs are read as members after the call.
		/// </summary>
		private List<IOutputAssignmentExpression> GetOutputAssignmentsExcludingENO(ICFCLanguageModelBuilder builder, bool noErrors, LList<ILanguageModelStatement> errorList)
		{
			List<IOutputAssignmentExpression> res = new List<IOutputAssignmentExpression>();
			switch (KindOfCall)
			{
				case KindOfCall.Function:
				case KindOfCall.Method:
				case KindOfCall.LocalMethod:
					/* assignment to the output pin variable (action) or the method result variable (method) */
					int nResultIndex = GetMainOutputIndex();
					for (int i = EnEno ? 1 : 0; i < Outputs.Count; ++i)
					{
						// The result pin is left out here because the call's return value is
						// assigned to it directly.
						if (i != nResultIndex)
						{
							IExpression lhs = null;
							if (builder is ICFCLanguageModelBuilder3 && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 5, 0))
								lhs = ((ICFCLanguageModelBuilder3)builder).CreateVariableExpression(GetOutputCFCText(i));
							else
								lhs = builder.CreateVariableExpression(GetOutputText(i));
							IExpression rhs = GetExpression(builder, i);
							IAssignmentExpression assignExp = builder.CreateAssignmentExpression(lhs, rhs, true);
							IOutputAssignmentExpression extAssignExp = builder.CreateOutputAssignmentExpression(assignExp, GetOutput(i).Negated);
							res.Add(extAssignExp);
						}
					}
					break;
			}
			return res;
		}

		/// <summary>
		/// The result pin is the first output after ENO whose text equals the box name exactly. For
		/// function LIMIT_INT with outputs ENO, LIMIT_INT and err, the result is 1. A return of -1
		/// means there is no result pin.
		/// </summary>
		private int GetMainOutputIndex()
		{
			for (int i = EnEno ? 1 : 0; i < Outputs.Count; ++i)
			{
				if (GetOutputText(i) == Name)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Delivers a pragma ST sub statement to assert that a method or action is defined in the instance/type on that it is called
		/// </summary>
		private string AssertNameInstanceMatch(bool bQualifiedActionName)
		{
			// With a qualified name, the type is the part before the last dot: "Valve.Open" on
			// instance "v1" gives "{assert(hastype(variable:v1, Valve), '...')}". Otherwise the
			// whole name is the type.
			string typeName;
			if (bQualifiedActionName)
			{
				int n = Name.LastIndexOf('.');
				if (n >= 0)
				{
					typeName = Name.Substring(0, n);
				}
				else
				{
					typeName = Name;
				}
			}
			else
			{
				typeName = Name;
			}

			string failureMsg = string.Format(Strings.NotAnInstanceOf, Instance, typeName);
			return string.Format("{{assert(hastype(variable:{0}, {1}), '{2}')}}", Instance, typeName, failureMsg);
		}

		/// <summary>
		/// Creates the pragma ST sub statement to assert that a method or action is defined in the instance/type on that it is called
		/// </summary>
		private ILanguageModelStatement CreateNameInstanceMatchStatement(ILanguageModelBuilder3 builder, bool qualifiedActionName)
		{
			string typeName;
			if (qualifiedActionName)
			{
				int n = Name.LastIndexOf('.');
				if (n >= 0)
				{
					typeName = Name.Substring(0, n);
				}
				else
				{
					typeName = Name;
				}
			}
			else
			{
				typeName = Name;
			}

			string failureMsg = string.Format(Strings.NotAnInstanceOf, Instance, typeName);
			string contents = string.Format("assert(hastype(variable:{0}, {1}), '{2}')", Instance, typeName, failureMsg);
			return builder.CreatePragmaStatement2(CreateExprementPosition(builder), contents);
		}

		/// <summary>
		/// The name is derived by Common from the owner object and the pin's Id, not from its
		/// position. bDecl is true for the form used in VAR declarations and false for references
		/// in code.
		/// </summary>
		private string GetImplicitVariable(int nIndex, bool bDecl)
		{
			ICFCPin output = GetOutput(nIndex);
			Debug.Assert(output != null);
			return Common.GetImplicitVariable(Object.OwnerObject, output.Id, bDecl);
		}

		#region Storage

		/// <summary>
		/// Storage property, deep-duplicated. The setter enforces single ownership: a null list or
		/// one that already has an owner throws, and the old list's Owner is cleared before the new
		/// list is claimed.
		/// </summary>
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
				if (value.Owner != null)
					throw new ArgumentException("The list is already owned by another object.");
				if (_inputs != null)
					_inputs.Owner = null;
				_inputs = value;
				_inputs.Owner = this;
			}
		}

		/// <summary>
		/// Same ownership rules as TheInputs.
		/// </summary>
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
				if (value.Owner != null)
					throw new ArgumentException("The list is already owned by another object.");
				if (_outputs != null)
					_outputs.Owner = null;
				_outputs = value;
				_outputs.Owner = this;
			}
		}

		/// <summary>
		/// Same ownership rules as TheInputs; all index arithmetic on Name, Instance and pin texts
		/// depends on this list's layout.
		/// </summary>
		[DefaultSerialization("Texts")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		ICFCItemList TheTexts
		{
			get
			{
				return _texts;
			}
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

		/// <summary>
		/// Same ownership rules as TheInputs.
		/// </summary>
		[DefaultSerialization("Parameters")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		ICFCItemList TheParameters
		{
			get { return _parameters; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				if (value.Owner != null)
					throw new ArgumentException("The list is already owned by another object.");
				if (_parameters != null)
					_parameters.Owner = null;
				_parameters = value;
				_parameters.Owner = this;
			}
		}

		/// <summary>
		/// Unlike the other storage lists, a null value is ignored and a list that already has an
		/// owner is not rejected, matching the public PreparedParameters setter.
		/// </summary>
		[DefaultSerialization("PreparedParameters")]
		[StorageVersion("3.5.7.0")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageDefaultValue(null)]
		ICFCItemList ThePreparedParameters
		{
			get { return _preparedParameters; }
			set
			{
				if (value == null)
					return;
				if (_preparedParameters != null)
					_preparedParameters.Owner = null;
				_preparedParameters = value;
				_preparedParameters.Owner = this;
			}
		}

		public override object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
		{
			if (stValueName == "KindOfCall")
			{
				if (info.GetTargetVersion(this) < Common.V3_4_1_0)
				{
					if (_kindOfCall == KindOfCall.LocalAction)
						return KindOfCall.Operator;
					if (_kindOfCall == KindOfCall.LocalMethod)
						return KindOfCall.Method;
				}
				return base.GetSerializableValue(stValueName, info, reporter);
			}

			return base.GetSerializableValue(stValueName, info, reporter);
		}

		#endregion

		public override string ParameterInitializationDeclaration
		{
			get
			{
				string stDecl = null;
				if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 7, 0) && UsesParameterInitialization)
				{
					IObject obj = (OwningList.Owner as ICFCImplementationObject).OwnerObject;
					Debug.Assert(obj != null);
					if (Common.AvoidImprovedParameterInitialization(obj))
						return null;
					StringBuilder sb = new StringBuilder();
					sb.Append("VAR\r\n");
					sb.Append("\t{implicit on}\r\n");
					// Declares the variable as "name : returnType := method();", so the
					// initializer runs when the variable is initialized.
					sb.AppendFormat("\t{{attribute 'hide'}} {0} : {1} := {2}();\r\n", string.Format(Common.ST_PARAMETERVARIABLE, obj.MetaObject.Name), Common.ST_PARAMETERMETHODRETURNTYPE, string.Format(Common.ST_PARAMETERMETHODNAME, obj.MetaObject.Name));
					sb.Append("\t{implicit off}\r\n");
					sb.Append("END_VAR");
					stDecl = sb.ToString();
				}

				return stDecl;
			}
		}

		/// <summary>
		/// Builder form of ParameterInitializationDeclaration. A null builder, an older compiler,
		/// no parameter initialization, or an owner that opts out each give null.
		/// </summary>
		public override ISequenceStatement GetStructuredParameterInitializationDeclaration(ICFCLanguageModelBuilder4 builder)
		{
			ISequenceStatement res = null;

			if (builder == null)
				return res;
			if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 7, 0))
				return null;
			if (UsesParameterInitialization)
			{
				IObject obj = (OwningList.Owner as ICFCImplementationObject).OwnerObject;
				Debug.Assert(obj != null);
				if (Common.AvoidImprovedParameterInitialization(obj))
					return null;
				res = builder.CreateSequenceStatement();

				var initStatement = builder.CreateParameterInitializationStatement(
					string.Format(Common.ST_PARAMETERVARIABLE, obj.MetaObject.Name), Common.ST_PARAMETERMETHODRETURNTYPE,
					string.Format(Common.ST_PARAMETERMETHODNAME, obj.MetaObject.Name));
				res.AddStatement(initStatement);

				// When any parameter is RETAIN, a hidden retained flag __initRetains, starting
				// TRUE, is declared as well.
				if (Common.ParamListContainRetains(obj.MetaObject, Parameters))
				{
					string stDecl = "VAR RETAIN\r\n" +
									"                                {attribute 'hide'} \r\n" +
									"                                __initRetains : BOOL := TRUE;\r\n" +
									"                            END_VAR";
					var retainStatement = builder.ParseInterfaceSnippet(stDecl);
					res.AddStatement(retainStatement);
				}
			}

			return res;
		}

		/// <summary>
		/// Null when the box is not inside an implementation object. It is passed to
		/// Common.AvoidImprovedParameterInitialization by the legacy parameter writes.
		/// </summary>
		private IObject OwnerObject
		{
			get
			{
				if (OwningList.Owner is ICFCImplementationObject)
					return (OwningList.Owner as ICFCImplementationObject).OwnerObject;

				return null;
			}
		}

		/// <summary>
		/// Plain accessor without change notification. It is read together with the compiler
		/// version wherever arguments are built.
		/// </summary>
		public override bool ContainsExtensibleInputs
		{
			get { return _bContainsExtensibleInputs; }
			set { _bContainsExtensibleInputs = value; }
		}

		public override bool CanForceValue
		{
			get { return true; }
		}

		/// <summary>
		/// Plain accessor without change notification. Only the 3.5.11.x to 3.5.12.x instance path
		/// reads it.
		/// </summary>
		public override bool Forced
		{
			get { return _bForced; }
			set { _bForced = value; }
		}

		public override bool CanSetFeedbackStart
		{
			get { return true; }
		}

		public override bool IsFeedbackStart
		{
			get { return _bIsFeedbackStart; }
			set { _bIsFeedbackStart = value; }
		}

		/// <summary>
		/// Set only for the duration of one FullStatementsNotImplicit evaluation, and cleared in
		/// its finally block.
		/// </summary>
		private bool _bDuringLazyInference;

		/// <summary>
		/// Maps accepted box names (upper-case words and symbols) to the emitted operator text, an
		/// infix flag, and the minimum and maximum operand counts. Aliases share their output:
		/// "ADD" and "+" both emit "+".
		/// </summary>
		private static readonly LDictionary<string, OperatorInfo> OPERATORS = new LDictionary<string, OperatorInfo>();

		/// <summary>
		/// Filled once here. Afterwards the table is only read, through OperatorInfo.
		/// </summary>
		static CFCBoxElement()
		{
			#region Initialize Operators
			OPERATORS["ADR"] = new OperatorInfo("ADR", false, 1, 1);
			OPERATORS["BITADR"] = new OperatorInfo("BITADR", false, 1, 1);
			OPERATORS["INDEXOF"] = new OperatorInfo("INDEXOF", false, 1, 1);
			OPERATORS["SIZEOF"] = new OperatorInfo("SIZEOF", false, 1, 1);
			OPERATORS["XSIZEOF"] = new OperatorInfo("XSIZEOF", false, 1, 1);
			OPERATORS["INI"] = new OperatorInfo("INI", false, 2, 2);
			OPERATORS["ABS"] = new OperatorInfo("ABS", false, 1, 1);
			OPERATORS["LIMIT"] = new OperatorInfo("LIMIT", false, 3, 3);
			OPERATORS["MIN"] = new OperatorInfo("MIN", false, 2, int.MaxValue);
			OPERATORS["MAX"] = new OperatorInfo("MAX", false, 2, int.MaxValue);
			OPERATORS["TRUNC"] = new OperatorInfo("TRUNC", false, 1, 1);
			OPERATORS["TRUNC_INT"] = new OperatorInfo("TRUNC_INT", false, 1, 1);
			OPERATORS["MUX"] = new OperatorInfo("MUX", false, 3, int.MaxValue);
			OPERATORS["SEL"] = new OperatorInfo("SEL", false, 3, 3);
			OPERATORS["ROL"] = new OperatorInfo("ROL", false, 2, 2);
			OPERATORS["ROR"] = new OperatorInfo("ROR", false, 2, 2);
			OPERATORS["SHL"] = new OperatorInfo("SHL", false, 2, 2);
			OPERATORS["SHR"] = new OperatorInfo("SHR", false, 2, 2);
			OPERATORS["EXP"] = new OperatorInfo("EXP", false, 1, 1);
			OPERATORS["EXPT"] = new OperatorInfo("EXPT", false, 2, 2);
			OPERATORS["SQRT"] = new OperatorInfo("SQRT", false, 1, 1);
			OPERATORS["LN"] = new OperatorInfo("LN", false, 1, 1);
			OPERATORS["LOG"] = new OperatorInfo("LOG", false, 1, 1);
			OPERATORS["SIN"] = new OperatorInfo("SIN", false, 1, 1);
			OPERATORS["COS"] = new OperatorInfo("COS", false, 1, 1);
			OPERATORS["TAN"] = new OperatorInfo("TAN", false, 1, 1);
			OPERATORS["ASIN"] = new OperatorInfo("ASIN", false, 1, 1);
			OPERATORS["ACOS"] = new OperatorInfo("ACOS", false, 1, 1);
			OPERATORS["ATAN"] = new OperatorInfo("ATAN", false, 1, 1);
			// ADD and MUL accept 2 or more operands, while SUB and DIV take exactly 2.
			OPERATORS["ADD"] = new OperatorInfo("+", true, 2, int.MaxValue);
			OPERATORS["+"] = new OperatorInfo("+", true, 2, int.MaxValue);
			OPERATORS["SUB"] = new OperatorInfo("-", true, 2, 2);
			OPERATORS["-"] = new OperatorInfo("-", true, 2, 2);
			OPERATORS["MUL"] = new OperatorInfo("*", true, 2, int.MaxValue);
			OPERATORS["*"] = new OperatorInfo("*", true, 2, int.MaxValue);
			OPERATORS["**"] = new OperatorInfo("**", true, 2, 2);
			OPERATORS["DIV"] = new OperatorInfo("/", true, 2, 2);
			OPERATORS["/"] = new OperatorInfo("/", true, 2, 2);
			OPERATORS["MOD"] = new OperatorInfo("MOD", true, 2, 2);
			OPERATORS["AND"] = new OperatorInfo("AND", true, 2, int.MaxValue);
			// "&" and "|" are accepted as names but emitted as AND and OR. ANDN, ORN and XORN are
			// not infix and are emitted in call syntax, e.g. "ANDN(a, b)".
			OPERATORS["&"] = new OperatorInfo("AND", true, 2, int.MaxValue);
			OPERATORS["ANDN"] = new OperatorInfo("ANDN", false, 2, int.MaxValue);
			OPERATORS["OR"] = new OperatorInfo("OR", true, 2, int.MaxValue);
			OPERATORS["|"] = new OperatorInfo("OR", true, 2, int.MaxValue);
			OPERATORS["ORN"] = new OperatorInfo("ORN", false, 2, int.MaxValue);
			OPERATORS["XOR"] = new OperatorInfo("XOR", true, 2, int.MaxValue);
			OPERATORS["XORN"] = new OperatorInfo("XORN", false, 2, int.MaxValue);
			OPERATORS["NOT"] = new OperatorInfo("NOT", false, 1, 1);
			OPERATORS["EQ"] = new OperatorInfo("=", true, 2, 2);
			OPERATORS["="] = new OperatorInfo("=", true, 2, 2);
			OPERATORS["NE"] = new OperatorInfo("<>", true, 2, 2);
			OPERATORS["<>"] = new OperatorInfo("<>", true, 2, 2);
			OPERATORS["GE"] = new OperatorInfo(">=", true, 2, 2);
			OPERATORS[">="] = new OperatorInfo(">=", true, 2, 2);
			OPERATORS["GT"] = new OperatorInfo(">", true, 2, 2);
			OPERATORS[">"] = new OperatorInfo(">", true, 2, 2);
			OPERATORS["LE"] = new OperatorInfo("<=", true, 2, 2);
			OPERATORS["<="] = new OperatorInfo("<=", true, 2, 2);
			OPERATORS["LT"] = new OperatorInfo("<", true, 2, 2);
			OPERATORS["<"] = new OperatorInfo("<", true, 2, 2);
			// MOVE is infix with exactly one operand, so the infix join writes only that operand:
			// "v := (a); " from 3.5.3.0.
			OPERATORS["MOVE"] = new OperatorInfo(":=", true, 1, 1);
			OPERATORS[":="] = new OperatorInfo(":=", true, 1, 1);
			// TIME and LTIME take no operands and are emitted as "TIME()" or "LTIME()".
			OPERATORS["TIME"] = new OperatorInfo("TIME", false, 0, 0);
			OPERATORS["LTIME"] = new OperatorInfo("LTIME", false, 0, 0);
			OPERATORS["AND_THEN"] = new OperatorInfo("AND_THEN", true, 2, int.MaxValue);
			OPERATORS["OR_ELSE"] = new OperatorInfo("OR_ELSE", true, 2, int.MaxValue);
			// Query operators take exactly two operands and are emitted in call syntax.
			OPERATORS["__QUERYINTERFACE"] = new OperatorInfo("__QUERYINTERFACE", false, 2, 2);
			OPERATORS["__QUERYPOINTER"] = new OperatorInfo("__QUERYPOINTER", false, 2, 2);
			#endregion
		}
	}
}
