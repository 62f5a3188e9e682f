// Stand-in for the host IDE's language model (PELTELOR.ElreVia.Core.LanguageModel): the statement and
// expression tree the compiler consumes, the builder that makes it, the ST scanner and parser, signatures,
// variables, types and the pre-compile context. Here the builder makes nodes that print as ST text
// (ToString); the host's compiler is not rebuilt, so the Parse... methods keep the given text in a node
// (a leading position pragma "{p n}" gives the node its position) and the scanner splits ST into words,
// literals and operators only. Signatures and pre-compile contexts hold what the host registered (nothing by
// default). The manager also raises BeforeCompile, logs the language models put to it, and
// finds the expression at a source position in the language model of the object there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	public enum Operator
	{
		Unknown,
		Function,
		FunctionBlock,
		UNot,
		Assignment,
		OutputAssignment,
		AssignmentSet,
		AssignmentReset,
		AssignmentRef
	}

	/// <summary>Expression operator names; the same values as <see cref="Operator"/>.</summary>
	public static class ExpressionOperator
	{
		public const Operator Not = Operator.UNot;
	}

	public enum TokenType
	{
		EndOfStream,
		Identifier,
		Operator,
		Literal
	}

	public enum TypeClass
	{
		Bool,
		Userdef
	}

	[Flags]
	public enum VarFlag
	{
		Input = 1,
		Output = 2,
		Inout = 4,
		VarTemp = 8,
		Retain = 16
	}

	public enum WhatToFind
	{
		Expression
	}

	public static class LanguageModelIdentifiers
	{
		public const string OPTYPE_PROGRAM = "PROGRAM";
		public const string OPTYPE_METHOD = "METHOD";
	}

	/// <summary>
	/// A source position is the element id plus the offset inside the element's text shifted to the
	/// high 16 bits, so a plain id, also a negative (temporary) one, is the position of its offset 0.
	/// </summary>
	public static class PositionHelper
	{
		public static long CombinePosition(long nId, short nOffset)
		{
			return nId + ((long)nOffset << 48);
		}

		public static void SplitPosition(long lPosition, out long nId, out short nOffset)
		{
			nId = (lPosition << 16) >> 16;
			nOffset = (short)((lPosition - nId) >> 48);
		}
	}

	public class CompileEventArgs : EventArgs
	{
		public CompileEventArgs(Guid applicationGuid)
		{
			ApplicationGuid = applicationGuid;
		}

		public Guid ApplicationGuid { get; }
	}

	public class CompilerVersionChangedEventArgs : EventArgs
	{
		public CompilerVersionChangedEventArgs(Version newCompilerVersion)
		{
			NewCompilerVersion = newCompilerVersion;
		}

		public Version NewCompilerVersion { get; }
	}

	public interface ICompilerVersionManager6
	{
		bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nBuild, int nRevision);
		event EventHandler<CompilerVersionChangedEventArgs> CompilerVersionChanged;
	}

	public interface IExprementPosition
	{
		long Position { get; }
	}

	/// <summary>Common base of expressions and statements; ToString() gives the ST text.</summary>
	public interface IExprement
	{
	}

	public interface IExpression : IExprement
	{
		IExprementPosition Position { get; }
	}

	public interface IAssignmentExpression : IExpression
	{
		IExpression LValue { get; }
		IExpression RValue { get; }
	}

	public interface IOperatorExpression : IExpression
	{
		Operator Code { get; }
		IExpression[] Operands { get; }
	}

	public interface IVariableExpression2 : IExpression
	{
	}

	public interface IOutputAssignmentExpression
	{
		IAssignmentExpression AssignmentExpression { get; }
		bool Negate { get; }
	}

	public interface IStatement : IExprement
	{
	}

	public interface ISequenceStatement : IStatement
	{
		void AddStatement(IStatement statement);
	}

	public interface ISequenceStatement2 : ISequenceStatement
	{
	}

	public interface IIfStatement : IStatement
	{
	}

	public interface IJumpStatement : IStatement
	{
	}

	public interface ILabelStatement : IStatement
	{
	}

	public interface IReturnStatement : IStatement
	{
	}

	public interface IVariableDeclarationListStatement : IStatement
	{
	}

	public interface ICompiledType
	{
	}

	public interface IType
	{
		TypeClass Class { get; }
	}

	public interface IVariable
	{
		string OrgName { get; }
		IType Type { get; }
		bool HasAttribute(string stAttribute);
		bool HasFlag(VarFlag flag);
	}

	public interface ISignature
	{
		string OrgName { get; }
		string POUType { get; }
		IVariable[] All { get; }
		IVariable[] AllInputs { get; }
	}

	public interface ISignature4 : ISignature
	{
	}

	public interface IIdentifierInfo
	{
		ISignature Signature { get; }
		IType Type { get; }
		IVariable Variable { get; }
	}

	public interface IPreCompileContext
	{
		IIdentifierInfo[] GetIdentifierInfo(Guid objectGuid, string stIdentifier);
		ISignature GetSignature(Guid objectGuid);
	}

	public interface IPreCompileContext9 : IPreCompileContext
	{
	}

	public interface IToken
	{
		TokenType Type { get; }
	}

	public interface IScanner
	{
		TokenType GetNext(out IToken token);
		Operator GetOperator(IToken token);
		int Match(TokenType type, bool bConsume, out IToken token);
	}

	public interface IParser2
	{
		IExpression ParseExpression();
	}

	/// <summary>An object with a language model of its own, such as a POU; the compiler asks it for it.</summary>
	public interface ILanguageModelProvider
	{
		/// <summary>The object's declarations and statements, made with the compiler's builder.</summary>
		void GetLanguageModel(ILanguageModelBuilder builder, out ISequenceStatement declarations, out ISequenceStatement statements);
	}

	/// <summary>
	/// An embedded object, such as a POU's implementation, that adds its part to its owner's language
	/// model and names the places of compiler messages in it.
	/// </summary>
	public interface ILanguageModelContributor
	{
		/// <summary>Adds the object's declarations and statements, made with the builder, to the two sequences.</summary>
		void ContributeToLanguageModel(ILanguageModelBuilder builder, ISequenceStatement declarations, ISequenceStatement statements);

		/// <summary>The text that names the place of a compiler message at the position.</summary>
		string GetPositionText(long position);
	}

	public interface ILanguageModelBuilder
	{
	}

	public interface ILanguageModelBuilder3 : ILanguageModelBuilder
	{
		IStatement CreatePragmaStatement2(IExprementPosition pos, string stContent);
	}

	public interface ILanguageModelBuilder5 : ILanguageModelBuilder3
	{
		IExprementPosition CreateExprementPosition(long lPosition);
		IExpression ParseExpression(string stExpression, bool bPositions);
		IExpression ParseExpression(object context, string stExpression, bool b1, bool b2, out string stOut);
		IExpression ParseInitialisation(string stInit);
		ICompiledType ParseType(string stType, bool b);
		ISequenceStatement ParseInterfaceSnippet(string stSnippet, bool b);
		ISequenceStatement2 ParseSTSnippet(string stSnippet, bool b);
		IVariableExpression2 CreateVariableExpression(IExprementPosition pos, string stName);
		IExpression CreateCompoAccessExpression(IExprementPosition pos, IExpression left, IVariableExpression2 member);
		IExpression CreateVariableReference(IExprementPosition pos, IExpression expr);
		IExpression CreateHasTypeExpression(IExprementPosition pos, IExpression reference, ICompiledType type);
		IExpression CreateIsEnumTypeExpression(IExprementPosition pos, ICompiledType type);
		IOperatorExpression CreateOperatorExpression(IExprementPosition pos, Operator op, IExpression operand);
		IExpression CreatePragmaOperatorExpression(IExprementPosition pos, Operator op, IExpression operand, object extra);
		IAssignmentExpression CreateAssignmentExpression(IExprementPosition pos, IExpression lhs, IExpression rhs, Operator op);
		IExpression CreateCallExpression(IExprementPosition pos, IExpression callee, object o1, object o2, IList<IAssignmentExpression> inputs, IList<IAssignmentExpression> outputs);
		IExpression CreateNonFormalCallExpression(IExprementPosition pos, IExpression callee, object o1, object o2, IList<IExpression> inputs, IList<IAssignmentExpression> outputs);
		IStatement CreateAssignmentStatement(IExprementPosition pos, IExpression lhs, IExpression rhs);
		IStatement CreateExpressionStatement(IExpression expr);
		IStatement CreateEmptyStatement(IExprementPosition pos);
		IStatement CreatePragmaAssertion(IExprementPosition pos, IExpression condition, string stMessage);
		ISequenceStatement CreateSequenceStatement(IExprementPosition pos);
		IIfStatement CreateIfStatement(IExprementPosition pos, IExpression condition, IStatement thenStatement);
		IJumpStatement CreateJumpStatement(IExprementPosition pos, object o, string stLabel);
		ILabelStatement CreateLabelStatement(IExprementPosition pos, string stLabel);
		IReturnStatement CreateReturnStatement(IExprementPosition pos, object o);
		IStatement CreateVariableDeclarationStatement(IExprementPosition pos, string stName, ICompiledType type, IExpression init, object o);
		IVariableDeclarationListStatement CreateVariableDeclarationListStatement(IExprementPosition pos, VarFlag flags, ISequenceStatement decls);
	}

	public interface ILanguageModelManager16
	{
		ILanguageModelBuilder CreateLanguageModelBuilder();
	}

	public interface ILanguageModelManager17 : ILanguageModelManager16
	{
		event EventHandler<CompileEventArgs> BeforeCompile;
		IScanner CreateScanner(string stText, bool b1, bool b2, bool b3, bool b4);
		object CreateParser(IScanner scanner);
		IPreCompileContext GetPrecompileContext(Guid applicationGuid);
		ISignature[] FindSignaturesByName(int nProjectHandle, Guid objectGuid, string stName);
		IExpression FindExpressionAtSourcePosition(ISourcePosition pos, WhatToFind what, out IPreCompileContext context);
		void PutLanguageModel(ILanguageModelProvider provider, bool b);
	}

	/// <summary>
	/// The language-model manager: makes builders, scanners and parsers, finds the signatures and
	/// pre-compile contexts the host registered, raises BeforeCompile and logs the language models
	/// put to it.
	/// </summary>
	public class LanguageModelManager : ILanguageModelManager17
	{
		readonly List<ISignature> _signatures = new List<ISignature>();

		readonly Dictionary<Guid, PreCompileContext> _contexts = new Dictionary<Guid, PreCompileContext>();

		public event EventHandler<CompileEventArgs> BeforeCompile;

		/// <summary>The providers handed to PutLanguageModel, in order.</summary>
		public List<ILanguageModelProvider> PutLanguageModels { get; } = new List<ILanguageModelProvider>();

		/// <summary>Host call: a compile of the application starts.</summary>
		public void RaiseBeforeCompile(Guid applicationGuid)
		{
			BeforeCompile?.Invoke(this, new CompileEventArgs(applicationGuid));
		}

		/// <summary>Host call: a signature (of a POU or a data type) that FindSignaturesByName finds by its name.</summary>
		public void RegisterSignature(ISignature signature)
		{
			_signatures.Add(signature);
		}

		/// <summary>Host call: the application's pre-compile context, made on first use; until then there is none.</summary>
		public PreCompileContext GetOrAddPrecompileContext(Guid applicationGuid)
		{
			if (!_contexts.TryGetValue(applicationGuid, out PreCompileContext context))
				_contexts[applicationGuid] = context = new PreCompileContext();
			return context;
		}

		public void PutLanguageModel(ILanguageModelProvider provider, bool b)
		{
			PutLanguageModels.Add(provider);
		}

		public ILanguageModelBuilder CreateLanguageModelBuilder() => new LanguageModelBuilder();

		public IScanner CreateScanner(string stText, bool b1, bool b2, bool b3, bool b4) => new Scanner(stText);

		public object CreateParser(IScanner scanner) => new Parser((Scanner)scanner);

		public IPreCompileContext GetPrecompileContext(Guid applicationGuid) => _contexts.TryGetValue(applicationGuid, out PreCompileContext context) ? context : null;

		/// <summary>The registered signatures with the name, in any case.</summary>
		public ISignature[] FindSignaturesByName(int nProjectHandle, Guid objectGuid, string stName)
		{
			return _signatures.Where(s => string.Equals(s.OrgName, stName, StringComparison.OrdinalIgnoreCase)).ToArray();
		}

		/// <summary>
		/// Compiles the object at the position and gives the outermost expression at its item, with the
		/// pre-compile context of the object's application (made now if there was none).
		/// </summary>
		public IExpression FindExpressionAtSourcePosition(ISourcePosition pos, WhatToFind what, out IPreCompileContext context)
		{
			SourcePosition place = (SourcePosition)pos;
			IMetaObjectStub mos = Host.ObjectManager.GetMetaObjectStub(place.ProjectHandle, place.ObjectGuid);
			while (mos != null && !typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				mos = Host.ObjectManager.GetMetaObjectStub(place.ProjectHandle, mos.ParentObjectGuid);
			context = mos == null ? null : GetOrAddPrecompileContext(mos.ObjectGuid);
			if (!(Host.ObjectManager.GetObjectToRead(place.ProjectHandle, place.ObjectGuid)?.Object is ILanguageModelProvider provider))
				return null;
			provider.GetLanguageModel(CreateLanguageModelBuilder(), out ISequenceStatement declarations, out ISequenceStatement statements);
			PositionHelper.SplitPosition(place.Position, out long nId, out short nOffset);
			return ((Exprement)statements).FindExpression(nId);
		}
	}

	/// <summary>What the compiler knows of an application before compiling it: identifiers in objects, signatures of objects.</summary>
	public class PreCompileContext : IPreCompileContext9
	{
		readonly Dictionary<(Guid, string), IIdentifierInfo[]> _identifiers = new Dictionary<(Guid, string), IIdentifierInfo[]>();

		readonly Dictionary<Guid, ISignature> _signatures = new Dictionary<Guid, ISignature>();

		/// <summary>Host call: what the identifier (e.g. "t1" or "t1.IN") means in the object.</summary>
		public void RegisterIdentifier(Guid objectGuid, string stIdentifier, params IIdentifierInfo[] infos)
		{
			_identifiers[(objectGuid, stIdentifier.ToUpperInvariant())] = infos;
		}

		/// <summary>Host call: the signature of the object.</summary>
		public void RegisterSignature(Guid objectGuid, ISignature signature)
		{
			_signatures[objectGuid] = signature;
		}

		public IIdentifierInfo[] GetIdentifierInfo(Guid objectGuid, string stIdentifier)
		{
			return _identifiers.TryGetValue((objectGuid, stIdentifier.ToUpperInvariant()), out IIdentifierInfo[] infos) ? infos : Array.Empty<IIdentifierInfo>();
		}

		public ISignature GetSignature(Guid objectGuid) => _signatures.TryGetValue(objectGuid, out ISignature signature) ? signature : null;
	}

	/// <summary>A type by its name, which ToString gives; also a parsed type.</summary>
	public class HostType : IType, ICompiledType
	{
		public HostType(string stName, TypeClass typeClass)
		{
			this.Name = stName;
			this.Class = typeClass;
		}

		public string Name { get; }

		public TypeClass Class { get; }

		public override string ToString() => this.Name;
	}

	/// <summary>A declared variable: name, type, flags and attributes.</summary>
	public class Variable : IVariable
	{
		readonly string[] _attributes;

		public Variable(string stName, IType type, VarFlag flags, params string[] attributes)
		{
			this.OrgName = stName;
			this.Type = type;
			this.Flags = flags;
			_attributes = attributes;
		}

		public string OrgName { get; }

		public IType Type { get; }

		public VarFlag Flags { get; }

		public bool HasAttribute(string stAttribute) => _attributes.Contains(stAttribute, StringComparer.OrdinalIgnoreCase);

		/// <summary>Whether the variable has one of the flags (Input | Inout: an input or an in-out).</summary>
		public bool HasFlag(VarFlag flag) => (this.Flags & flag) != 0;
	}

	/// <summary>The signature of a POU or a data type: its kind (e.g. "FUNCTION_BLOCK") and its variables.</summary>
	public class Signature : ISignature4
	{
		public Signature(string stName, string stPOUType, params IVariable[] variables)
		{
			this.OrgName = stName;
			this.POUType = stPOUType;
			this.All = variables;
		}

		public string OrgName { get; }

		public string POUType { get; }

		public IVariable[] All { get; }

		public IVariable[] AllInputs => this.All.Where(v => v.HasFlag(VarFlag.Input)).ToArray();
	}

	/// <summary>What an identifier means: the variable and the signature it is declared in.</summary>
	public class IdentifierInfo : IIdentifierInfo
	{
		public IdentifierInfo(ISignature signature, IVariable variable)
		{
			this.Signature = signature;
			this.Variable = variable;
		}

		public ISignature Signature { get; }

		public IVariable Variable { get; }

		public IType Type => this.Variable.Type;
	}

	/// <summary>A word, literal or operator of ST text.</summary>
	public class Token : IToken
	{
		public Token(TokenType type, string stText)
		{
			this.Type = type;
			this.Text = stText;
		}

		public TokenType Type { get; }

		public string Text { get; }
	}

	/// <summary>
	/// Splits ST text into words, literals and operators, skipping white space, comments and pragmas.
	/// FUNCTION, which opens a function, and the word operators are operator tokens.
	/// </summary>
	public class Scanner : IScanner
	{
		static readonly Regex s_token = new Regex(@"\G(?:\s+|\(\*.*?\*\)|//[^\n]*|\{[^}]*\})*(?:(?<l>(?:[^\W\d]\w*#)?(?:\d[\w.]*|'(?:\$.|[^'])*'|""(?:\$.|[^""])*""))|(?<w>[^\W\d]\w*)|(?<o>:=|=>|<=|>=|<>|\*\*|[^\s\w]))?", RegexOptions.Singleline);

		static readonly Dictionary<string, Operator> s_keywords = new Dictionary<string, Operator>(StringComparer.OrdinalIgnoreCase)
		{
			{ "FUNCTION", Operator.Function }, { "AND", Operator.Unknown }, { "OR", Operator.Unknown }, { "XOR", Operator.Unknown }, { "NOT", Operator.UNot }, { "MOD", Operator.Unknown }
		};

		readonly string _stText;

		int _nPos;

		public Scanner(string stText)
		{
			_stText = stText ?? string.Empty;
		}

		/// <summary>The text not yet read.</summary>
		public string Rest => _stText.Substring(_nPos);

		public TokenType GetNext(out IToken token)
		{
			token = this.Read(out _nPos);
			return token.Type;
		}

		/// <summary>The length of the next token if it has the type (then taken if bConsume), else 0.</summary>
		public int Match(TokenType type, bool bConsume, out IToken token)
		{
			Token next = this.Read(out int nEnd);
			token = next.Type == type ? next : null;
			if (token == null)
				return 0;
			if (bConsume)
				_nPos = nEnd;
			return next.Text.Length;
		}

		/// <summary>The operator of an operator token; Unknown for those the language model has no name for.</summary>
		public Operator GetOperator(IToken token)
		{
			return s_keywords.TryGetValue(((Token)token).Text, out Operator op) ? op : Operator.Unknown;
		}

		Token Read(out int nEnd)
		{
			Match m = s_token.Match(_stText, _nPos);
			nEnd = m.Index + m.Length;
			if (m.Groups["l"].Success)
				return new Token(TokenType.Literal, m.Groups["l"].Value);
			if (m.Groups["w"].Success)
				return new Token(s_keywords.ContainsKey(m.Groups["w"].Value) ? TokenType.Operator : TokenType.Identifier, m.Groups["w"].Value);
			return m.Groups["o"].Success ? new Token(TokenType.Operator, m.Groups["o"].Value) : new Token(TokenType.EndOfStream, string.Empty);
		}
	}

	/// <summary>Reads the rest of the scanner's text as one expression, kept as text; null if there is none.</summary>
	public class Parser : IParser2
	{
		readonly Scanner _scanner;

		public Parser(Scanner scanner)
		{
			_scanner = scanner;
		}

		public IExpression ParseExpression() => LanguageModelBuilder.ParseText(_scanner.Rest);
	}

	/// <summary>The position of a node: an element id and an offset in its text (see PositionHelper).</summary>
	public class ExprementPosition : IExprementPosition
	{
		public ExprementPosition(long lPosition)
		{
			this.Position = lPosition;
		}

		public long Position { get; }
	}

	/// <summary>A node of the language model: a format and its parts, which ToString writes as ST text.</summary>
	public abstract class Exprement : IExprement
	{
		readonly string _stFormat;

		readonly object[] _parts;

		protected Exprement(IExprementPosition position, string stFormat, params object[] parts)
		{
			this.Position = position;
			_stFormat = stFormat;
			_parts = parts;
		}

		public IExprementPosition Position { get; }

		/// <summary>A list among the parts is written with commas between its entries.</summary>
		public override string ToString()
		{
			return string.Format(_stFormat, _parts.Select(p => p is IEnumerable list && !(p is string) ? string.Join(", ", list.Cast<object>()) : p).ToArray());
		}

		/// <summary>The outermost expression at the item of the position: this node or one in its parts or statements.</summary>
		internal IExpression FindExpression(long nId)
		{
			PositionHelper.SplitPosition(this.Position?.Position ?? 0, out long nOwnId, out short nOffset);
			if (this is IExpression expression && this.Position != null && nOwnId == nId)
				return expression;
			IEnumerable<object> parts = this is SequenceStatement sequence ? sequence.Statements : _parts.SelectMany(p => p is IEnumerable list && !(p is string) ? list.Cast<object>() : new[] { p });
			return parts.OfType<Exprement>().Select(p => p.FindExpression(nId)).FirstOrDefault(e => e != null);
		}
	}

	public class Expression : Exprement, IVariableExpression2
	{
		public Expression(IExprementPosition position, string stFormat, params object[] parts) : base(position, stFormat, parts) { }
	}

	public class OperatorExpression : Expression, IOperatorExpression
	{
		/// <summary>stFormat takes the operator's name ({0}) and the operand ({1}).</summary>
		public OperatorExpression(IExprementPosition position, Operator code, string stFormat, IExpression operand)
			: base(position, stFormat, code == Operator.UNot ? "NOT" : code.ToString().ToUpperInvariant(), operand)
		{
			this.Code = code;
			this.Operands = new[] { operand };
		}

		public Operator Code { get; }

		public IExpression[] Operands { get; }
	}

	public class AssignmentExpression : Expression, IAssignmentExpression
	{
		public AssignmentExpression(IExprementPosition position, IExpression lhs, IExpression rhs, Operator op)
			: base(position, "{0} {1} {2}", lhs, op == Operator.OutputAssignment ? "=>" : op == Operator.AssignmentSet ? "S=" : op == Operator.AssignmentReset ? "R=" : op == Operator.AssignmentRef ? "REF=" : ":=", rhs)
		{
			this.LValue = lhs;
			this.RValue = rhs;
		}

		public IExpression LValue { get; }

		public IExpression RValue { get; }
	}

	public class Statement : Exprement, IStatement
	{
		public Statement(IExprementPosition position, string stFormat, params object[] parts) : base(position, stFormat, parts) { }
	}

	/// <summary>Statements one after the other, separated by a blank.</summary>
	public class SequenceStatement : Statement, ISequenceStatement2
	{
		public SequenceStatement(IExprementPosition position) : base(position, string.Empty) { }

		public List<IStatement> Statements { get; } = new List<IStatement>();

		public void AddStatement(IStatement statement)
		{
			this.Statements.Add(statement);
		}

		public override string ToString() => string.Join(" ", this.Statements);
	}

	public class IfStatement : Statement, IIfStatement
	{
		public IfStatement(IExprementPosition position, string stFormat, params object[] parts) : base(position, stFormat, parts) { }
	}

	public class JumpStatement : Statement, IJumpStatement
	{
		public JumpStatement(IExprementPosition position, string stFormat, params object[] parts) : base(position, stFormat, parts) { }
	}

	public class LabelStatement : Statement, ILabelStatement
	{
		public LabelStatement(IExprementPosition position, string stFormat, params object[] parts) : base(position, stFormat, parts) { }
	}

	public class ReturnStatement : Statement, IReturnStatement
	{
		public ReturnStatement(IExprementPosition position, string stFormat, params object[] parts) : base(position, stFormat, parts) { }
	}

	public class VariableDeclarationListStatement : Statement, IVariableDeclarationListStatement
	{
		public VariableDeclarationListStatement(IExprementPosition position, string stFormat, params object[] parts) : base(position, stFormat, parts) { }
	}

	/// <summary>
	/// Makes the nodes of the language model. The parse methods keep the text: a leading position
	/// pragma "{p n}" gives the node its position (an expression drops the pragma, as the compiler
	/// reads it; a snippet keeps its whole text); a type name must be a (dotted) identifier.
	/// </summary>
	public class LanguageModelBuilder : ILanguageModelBuilder5
	{
		static readonly Regex s_positionPragma = new Regex(@"^\s*\{p\s+(-?\d+)\s*\}");

		static readonly Regex s_typeName = new Regex(@"^\s*[^\W\d]\w*(\s*\.\s*[^\W\d]\w*)*\s*$");

		internal static Expression ParseText(string stText)
		{
			if (string.IsNullOrWhiteSpace(stText))
				return null;
			Match m = s_positionPragma.Match(stText);
			return new Expression(new ExprementPosition(m.Success ? long.Parse(m.Groups[1].Value) : -1), "{0}", stText.Substring(m.Length));
		}

		static SequenceStatement ParseSnippet(string stText)
		{
			Match m = s_positionPragma.Match(stText ?? string.Empty);
			SequenceStatement sequence = new SequenceStatement(m.Success ? new ExprementPosition(long.Parse(m.Groups[1].Value)) : null);
			if (!string.IsNullOrWhiteSpace(stText))
				sequence.AddStatement(new Statement(sequence.Position, "{0}", stText));
			return sequence;
		}

		public IExprementPosition CreateExprementPosition(long lPosition) => new ExprementPosition(lPosition);

		public IExpression ParseExpression(string stExpression, bool bPositions) => ParseText(stExpression);

		public IExpression ParseExpression(object context, string stExpression, bool b1, bool b2, out string stOut)
		{
			stOut = null;
			return ParseText(stExpression);
		}

		public IExpression ParseInitialisation(string stInit) => ParseText(stInit);

		public ICompiledType ParseType(string stType, bool b) => stType != null && s_typeName.IsMatch(stType) ? new HostType(stType.Trim(), TypeClass.Userdef) : null;

		public ISequenceStatement ParseInterfaceSnippet(string stSnippet, bool b) => ParseSnippet(stSnippet);

		public ISequenceStatement2 ParseSTSnippet(string stSnippet, bool b) => ParseSnippet(stSnippet);

		public IVariableExpression2 CreateVariableExpression(IExprementPosition pos, string stName) => new Expression(pos, "{0}", stName);

		public IExpression CreateCompoAccessExpression(IExprementPosition pos, IExpression left, IVariableExpression2 member) => new Expression(pos, "{0}.{1}", left, member);

		public IExpression CreateVariableReference(IExprementPosition pos, IExpression expr) => new Expression(pos, "variable:{0}", expr);

		public IExpression CreateHasTypeExpression(IExprementPosition pos, IExpression reference, ICompiledType type) => new Expression(pos, "hastype({0}, {1})", reference, type);

		public IExpression CreateIsEnumTypeExpression(IExprementPosition pos, ICompiledType type) => new Expression(pos, "isenumtype({0})", type);

		public IOperatorExpression CreateOperatorExpression(IExprementPosition pos, Operator op, IExpression operand) => new OperatorExpression(pos, op, "{0}({1})", operand);

		public IExpression CreatePragmaOperatorExpression(IExprementPosition pos, Operator op, IExpression operand, object extra) => new OperatorExpression(pos, op, "{0} {1}", operand);

		public IAssignmentExpression CreateAssignmentExpression(IExprementPosition pos, IExpression lhs, IExpression rhs, Operator op) => new AssignmentExpression(pos, lhs, rhs, op);

		public IExpression CreateCallExpression(IExprementPosition pos, IExpression callee, object o1, object o2, IList<IAssignmentExpression> inputs, IList<IAssignmentExpression> outputs)
		{
			return new Expression(pos, "{0}({1})", callee, inputs.Concat(outputs).ToList());
		}

		public IExpression CreateNonFormalCallExpression(IExprementPosition pos, IExpression callee, object o1, object o2, IList<IExpression> inputs, IList<IAssignmentExpression> outputs)
		{
			return new Expression(pos, "{0}({1})", callee, inputs.Concat(outputs).ToList());
		}

		public IStatement CreateAssignmentStatement(IExprementPosition pos, IExpression lhs, IExpression rhs) => new Statement(pos, "{0} := {1};", lhs, rhs);

		public IStatement CreateExpressionStatement(IExpression expr) => new Statement(expr.Position, "{0};", expr);

		public IStatement CreateEmptyStatement(IExprementPosition pos) => new Statement(pos, ";");

		public IStatement CreatePragmaAssertion(IExprementPosition pos, IExpression condition, string stMessage) => new Statement(pos, "{{assert({0}, '{1}')}}", condition, stMessage.Replace("'", "$'"));

		public IStatement CreatePragmaStatement2(IExprementPosition pos, string stContent) => new Statement(pos, "{{{0}}}", stContent);

		public ISequenceStatement CreateSequenceStatement(IExprementPosition pos) => new SequenceStatement(pos);

		public IIfStatement CreateIfStatement(IExprementPosition pos, IExpression condition, IStatement thenStatement) => new IfStatement(pos, "IF {0} THEN {1} END_IF", condition, thenStatement);

		public IJumpStatement CreateJumpStatement(IExprementPosition pos, object o, string stLabel) => new JumpStatement(pos, "JMP {0};", stLabel);

		public ILabelStatement CreateLabelStatement(IExprementPosition pos, string stLabel) => new LabelStatement(pos, "{0}:", stLabel);

		public IReturnStatement CreateReturnStatement(IExprementPosition pos, object o) => new ReturnStatement(pos, "RETURN;");

		public IStatement CreateVariableDeclarationStatement(IExprementPosition pos, string stName, ICompiledType type, IExpression init, object o)
		{
			return new Statement(pos, init == null ? "{0}: {1};" : "{0}: {1} := {2};", stName, type, init);
		}

		public IVariableDeclarationListStatement CreateVariableDeclarationListStatement(IExprementPosition pos, VarFlag flags, ISequenceStatement decls)
		{
			string stKeyword = (flags & VarFlag.VarTemp) != 0 ? "VAR_TEMP" : (flags & VarFlag.Input) != 0 ? "VAR_INPUT" : (flags & VarFlag.Output) != 0 ? "VAR_OUTPUT" : (flags & VarFlag.Inout) != 0 ? "VAR_IN_OUT" : "VAR";
			return new VariableDeclarationListStatement(pos, "{0}{1} {2} END_VAR", stKeyword, (flags & VarFlag.Retain) != 0 ? " RETAIN" : string.Empty, decls);
		}
	}
}
