using System;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// The implementation of a chart: the top-level item list of a POU, action, method or transition.
	/// </summary>
	public interface ICFCImplementationObject : IImplementationObject, ICloneable
	{
		/// <summary>
		/// The top-level items: elements, connections and pages.
		/// </summary>
		ICFCItemList Items { get; }
		/// <summary>
		/// Finds an item of the whole tree (pins, texts and parameters too) by its id, or null.
		/// </summary>
		ICFCItem Find(long nId);
		/// <summary>
		/// The execution order of the element, counted from 0, or a value below 0 if it has none.
		/// </summary>
		int GetExecutionOrder(ICFCItem item);
		void Accept(ICFCItemVisitor visitor);
	}

	/// <summary>
	/// The free-form chart with its canvas.
	/// </summary>
	public interface ICFCImplementationObject2 : ICFCImplementationObject
	{
	}

	/// <summary>
	/// An implementation whose top-level items include pages.
	/// </summary>
	public interface ICFCSupportsPages
	{
	}

	/// <summary>
	/// An implementation that can give a copy of itself ordered by data flow.
	/// </summary>
	public interface ICFCOrderedImplementationObject : ICFCImplementationObject
	{
		/// <summary>
		/// The copy ordered by the last OrderByDataFlow, or null.
		/// </summary>
		ICFCImplementationObject OrderedImplementationObject { get; }
		void OrderByDataFlow();
	}

	/// <summary>
	/// An implementation that keeps the routes of its connections.
	/// </summary>
	public interface ICFCRoutingImplementationObject : ICFCImplementationObject
	{
		ICFCConnectionPathTable RoutingPaths { get; }
	}
}
