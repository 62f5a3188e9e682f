// Stand-in for the host IDE's refactoring (PELTELOR.ElreVia.Refactoring): the refactoring service with its
// commit event, and the operations and cross-reference collections it hands to the plug-in (rename, remove,
// reorder variables). Here: those interfaces, the event args, and the service raising the event on the host's call.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.Refactoring
{
	/// <summary>The cross references of one item; the indexer gives the refactoring operation for a node.</summary>
	public interface ICrossRefCollection : IEnumerable<ICrossReferenceNode>
	{
		int Count { get; }
		object this[ICrossReferenceNode node] { get; }
	}

	public interface IRefactoringRenameOperation
	{
		string OldName { get; }
		string NewName { get; }
		ISignature Signature { get; }
	}

	public interface IRefactoringRenameVariableOperation : IRefactoringRenameOperation
	{
	}

	public interface IRefactoringRenameSignatureOperation : IRefactoringRenameOperation
	{
	}

	public interface IRefactoringRemoveVariableOperation
	{
		string Name { get; }
	}

	public interface IRefactoringReorderVariablesOperation
	{
		IEnumerable<IVariable> NewOrder { get; }
	}

	public class RefactoringCommittedEventArgs : EventArgs
	{
		public RefactoringCommittedEventArgs(IEnumerable<ICrossReferenceNode> crossReferences)
		{
			CrossReferences = crossReferences;
		}

		public IEnumerable<ICrossReferenceNode> CrossReferences { get; }
	}

	public interface IRefactoringService
	{
		event EventHandler<RefactoringCommittedEventArgs> RefactoringCommitted;
	}

	/// <summary>The refactoring service: raises RefactoringCommitted when the host commits a refactoring.</summary>
	public class RefactoringService : IRefactoringService
	{
		public event EventHandler<RefactoringCommittedEventArgs> RefactoringCommitted;

		/// <summary>Host call: a refactoring touching these cross references is committed.</summary>
		public void Commit(IEnumerable<ICrossReferenceNode> crossReferences)
		{
			RefactoringCommitted?.Invoke(this, new RefactoringCommittedEventArgs(crossReferences));
		}
	}
}
