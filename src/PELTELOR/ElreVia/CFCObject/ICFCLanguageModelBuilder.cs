using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Builds the language-model nodes of a chart's items. Each statement made takes the position
	/// of the current item.
	/// </summary>
	public interface ICFCLanguageModelBuilder
	{
		/// <summary>
		/// The item whose code is being built.
		/// </summary>
		ICFCItem CurrentItem { get; set; }
		ISequenceStatement ParseInterfaceSnippet(string snippet);
		ISequenceStatement2 ParseSTSnippet(string snippet);
		/// <summary>
		/// The expression of the given output of an item (a connection: of its source).
		/// </summary>
		IExpression GetExpressionForItem(ICFCItem item, int index = 0);
		bool IsExpressionForItemAnImplicitVariable(ICFCItem item, int index);
		IExpression CreateExpression(string text);
		IExpression CreateVariableExpression(string text);
		IExpression CreateCompoAccessExpression(string name, string member);
		IOperatorExpression CreateNegatedExpression(IExpression expression);
		IAssignmentExpression CreateAssignmentExpression(IExpression lhs, IExpression rhs, bool outputAssignment);
		IStatement CreateErrorStatement(string pattern, params object[] args);
		/// <summary>
		/// An assignment lhs := rhs, or S=, R=, REF= after setResetRef; noBp: no breakpoint position.
		/// </summary>
		IStatement CreateAssignmentStatement(IExpression lhs, IExpression rhs, SetResetRef setResetRef = SetResetRef.None, bool noBp = false);
		IJumpStatement CreateJumpStatement(string label);
		ILabelStatement CreateLabelStatement(string label);
		IReturnStatement CreateReturnStatement();
		IIfStatement CreateIfStatement(IExpression condition, IStatement thenBlock);
		IVariableDeclarationListStatement CreateImplicitVariableDeclarations(IEnumerable<string> variableNames, string type, string action);
		ISequenceStatement CreateSequenceStatement();
		IStatement CreateCallStatement(IExpression target, bool negate, string callee, List<IAssignmentExpression> inputAssignments, List<IOutputAssignmentExpression> outputAssignments);
		IStatement CreateTypeAssertionStatement(string instance, string name, bool qualifiedActionName);
		IStatement CreateNotIsEnumTypeAssertionStatement(string name, string error);
		IOutputAssignmentExpression CreateOutputAssignmentExpression(IAssignmentExpression assignmentExpression, bool negate);
		bool IsValidTypeSpecification(string name);
	}

	public interface ICFCLanguageModelBuilder2 : ICFCLanguageModelBuilder
	{
		IStatement CreateWarningStatement(string pattern, params object[] args);
	}

	public interface ICFCLanguageModelBuilder3 : ICFCLanguageModelBuilder2
	{
		IExpression CreateVariableExpression(ICFCText name);
	}

	public interface ICFCLanguageModelBuilder4 : ICFCLanguageModelBuilder3
	{
		IStatement CreateParameterInitializationStatement(string stVariable, string stVariableType, string stMethod);
	}

	public interface ICFCLanguageModelBuilder5 : ICFCLanguageModelBuilder4
	{
		IVariableDeclarationListStatement CreateImplicitVariableDeclarations(IDictionary<long, string> variableNames, string type, string action);
		IStatement CreateNonFormalCallStatement(IExpression target, bool negate, string callee, IList<IExpression> inputarguments, IList<IOutputAssignmentExpression> outputAssignments);
	}

	public interface ICFCLanguageModelBuilder6 : ICFCLanguageModelBuilder5
	{
		IStatement CreateCallStatement(IExpression target, bool negate, string callee, List<IAssignmentExpression> inputAssignments, List<IOutputAssignmentExpression> outputAssignments, bool bPrefix, List<IAssignmentExpression> inoutAssignments = null);
	}

	public interface ICFCLanguageModelBuilder7 : ICFCLanguageModelBuilder6
	{
		/// <summary>
		/// The input expression with the pin's defined input value applied, and the pin's access.
		/// </summary>
		IExpression GetStructureValueInputExpression(ICFCPin inputPin, IExpression inputExpression, out ProcessValueAccess access);
	}
}
