// Stand-in for the host IDE's language model (PELTELOR.ElreVia.Core.LanguageModel): the statement and
// expression tree the compiler consumes, the builder that makes it, the ST scanner and parser, signatures,
// variables, types and the pre-compile context. Here: the interfaces with the members the plug-in uses, the
// enums with the values it uses, the event args, the static helpers and the language-model manager
// (events and request log; building, parsing and lookups come with later issues).
using System;
using System.Collections.Generic;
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
		Operator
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

	/// <summary>A source position holds the element id in its low 48 bits and the offset inside the element's text in its high 16 bits.</summary>
	public static class PositionHelper
	{
		public static void SplitPosition(long lPosition, out long nId, out short nOffset)
		{
			nId = lPosition & 0xFFFFFFFFFFFFL;
			nOffset = (short)(lPosition >> 48);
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
		short PositionOffset { get; }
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

	public interface ILanguageModelProvider
	{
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

	/// <summary>The language-model manager: raises BeforeCompile and logs the language models put to it.</summary>
	public class LanguageModelManager : ILanguageModelManager17
	{
		public event EventHandler<CompileEventArgs> BeforeCompile;

		/// <summary>The providers handed to PutLanguageModel, in order.</summary>
		public List<ILanguageModelProvider> PutLanguageModels { get; } = new List<ILanguageModelProvider>();

		/// <summary>Host call: a compile of the application starts.</summary>
		public void RaiseBeforeCompile(Guid applicationGuid)
		{
			BeforeCompile?.Invoke(this, new CompileEventArgs(applicationGuid));
		}

		public void PutLanguageModel(ILanguageModelProvider provider, bool b)
		{
			PutLanguageModels.Add(provider);
		}

		public ILanguageModelBuilder CreateLanguageModelBuilder() => throw new NotImplementedException();

		public IScanner CreateScanner(string stText, bool b1, bool b2, bool b3, bool b4) => throw new NotImplementedException();

		public object CreateParser(IScanner scanner) => throw new NotImplementedException();

		public IPreCompileContext GetPrecompileContext(Guid applicationGuid) => throw new NotImplementedException();

		public ISignature[] FindSignaturesByName(int nProjectHandle, Guid objectGuid, string stName) => throw new NotImplementedException();

		public IExpression FindExpressionAtSourcePosition(ISourcePosition pos, WhatToFind what, out IPreCompileContext context) => throw new NotImplementedException();
	}
}
