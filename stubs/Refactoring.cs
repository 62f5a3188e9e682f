// Stand-in for the host IDE's refactoring (PELTELOR.ElreVia.Refactoring): the refactoring service with its
// commit event, and the operations and cross-reference collections it hands to the plug-in (rename, add, remove,
// reorder variables). Here: the operations as data, the collections, and the service, which hands an operation
// with the cross references of an object's items to the object's embedded objects, stores the object and raises
// the commit event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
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

	/// <summary>A variable added to a signature: its calls get a pin for it at Index among the inputs or outputs.</summary>
	public interface IRefactoringAddVariableOperation
	{
		IVariable Variable { get; }
		int Index { get; }
	}

	public interface IRefactoringReorderVariablesOperation
	{
		IEnumerable<IVariable> NewOrder { get; }
	}

	/// <summary>Implemented by an embedded object that changes its own texts in a refactoring: it gets the
	/// operation and the cross references of its items by item id, and tells whether it changed.</summary>
	public interface IRefactorableObject
	{
		bool Refactor(object operation, IDictionary<long, ICrossRefCollection> crossReferences);
	}

	public class RenameOperation : IRefactoringRenameOperation
	{
		public RenameOperation(string stOldName, string stNewName, ISignature signature)
		{
			OldName = stOldName;
			NewName = stNewName;
			Signature = signature;
		}

		public string OldName { get; }
		public string NewName { get; }
		public ISignature Signature { get; }
	}

	public class RenameVariableOperation : RenameOperation, IRefactoringRenameVariableOperation
	{
		public RenameVariableOperation(string stOldName, string stNewName, ISignature signature = null)
			: base(stOldName, stNewName, signature)
		{
		}
	}

	public class RenameSignatureOperation : RenameOperation, IRefactoringRenameSignatureOperation
	{
		public RenameSignatureOperation(string stOldName, string stNewName, ISignature signature = null)
			: base(stOldName, stNewName, signature)
		{
		}
	}

	public class AddVariableOperation : IRefactoringAddVariableOperation
	{
		public AddVariableOperation(IVariable variable, int nIndex)
		{
			Variable = variable;
			Index = nIndex;
		}

		public IVariable Variable { get; }
		public int Index { get; }
	}

	public class RemoveVariableOperation : IRefactoringRemoveVariableOperation
	{
		public RemoveVariableOperation(string stName)
		{
			Name = stName;
		}

		public string Name { get; }
	}

	public class ReorderVariablesOperation : IRefactoringReorderVariablesOperation
	{
		public ReorderVariablesOperation(IEnumerable<IVariable> newOrder)
		{
			NewOrder = newOrder.ToList();
		}

		public IEnumerable<IVariable> NewOrder { get; }
	}

	/// <summary>The cross references of one item, each with its operation.</summary>
	public class CrossRefCollection : ICrossRefCollection
	{
		readonly Dictionary<ICrossReferenceNode, object> _operations = new Dictionary<ICrossReferenceNode, object>();
		readonly List<ICrossReferenceNode> _nodes = new List<ICrossReferenceNode>();

		public void Add(ICrossReferenceNode node, object operation)
		{
			_nodes.Add(node);
			_operations[node] = operation;
		}

		public int Count => _nodes.Count;

		public object this[ICrossReferenceNode node] => _operations.TryGetValue(node, out object operation) ? operation : null;

		public IEnumerator<ICrossReferenceNode> GetEnumerator() => _nodes.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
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

	/// <summary>The refactoring service: hands operations to objects and raises RefactoringCommitted.</summary>
	public class RefactoringService : IRefactoringService
	{
		public event EventHandler<RefactoringCommittedEventArgs> RefactoringCommitted;

		/// <summary>
		/// Host call: applies the operation to the object that holds the cross references. They are
		/// grouped by the item id of their position; each embedded object that refactors itself gets
		/// them on a copy of the object, which is stored and committed when one changed.
		/// </summary>
		public bool Refactor(int nProjectHandle, Guid objectGuid, object operation, IList<ICrossReferenceNode> crossReferences)
		{
			Dictionary<long, ICrossRefCollection> dict = new Dictionary<long, ICrossRefCollection>();
			foreach (ICrossReferenceNode node in crossReferences)
			{
				PositionHelper.SplitPosition(node.Position, out long nId, out short nOffset);
				if (!dict.TryGetValue(nId, out ICrossRefCollection collection))
					dict.Add(nId, collection = new CrossRefCollection());
				((CrossRefCollection)collection).Add(node, operation);
			}
			IMetaObject mo = Host.ObjectManager.GetObjectToModify(nProjectHandle, objectGuid);
			bool bChanged = false;
			foreach (IRefactorableObject target in mo.Object.EmbeddedObjects.OfType<IRefactorableObject>())
				bChanged |= target.Refactor(operation, dict);
			Host.ObjectManager.SetObject(mo, bChanged);
			if (bChanged)
				Commit(crossReferences);
			return bChanged;
		}

		/// <summary>Host call: a refactoring touching these cross references is committed.</summary>
		public void Commit(IEnumerable<ICrossReferenceNode> crossReferences)
		{
			RefactoringCommitted?.Invoke(this, new RefactoringCommittedEventArgs(crossReferences));
		}
	}
}
