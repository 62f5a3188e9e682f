using System;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CFCObject
{
	#region Items

	/// <summary>
	/// An item of a chart: element, pin, text, connection, page or parameter.
	/// </summary>
	public interface ICFCItem : ICloneable
	{
		/// <summary>
		/// The id, unique in the implementation object; below 0 while none is assigned.
		/// </summary>
		long Id { get; set; }
		/// <summary>
		/// The list that holds the item, or null.
		/// </summary>
		ICFCItemList OwningList { get; set; }
		Rectangle Bounds { get; set; }
		event CFCItemChangedEventHandler ItemChanged;
		void Accept(ICFCItemVisitor visitor);
		/// <summary>
		/// The ST expression of the output with the given index.
		/// </summary>
		string GetExpression(int nIndex);
		string Declarations { get; }
		string Statements { get; }
	}

	public interface ICFCItem2 : ICFCItem
	{
		string PragmaStatements { get; }
	}

	public interface ICFCItem4 : ICFCItem
	{
		/// <summary>
		/// Whether the item takes part in the execution order.
		/// </summary>
		bool HasExecutionOrder { get; }
	}

	public interface ICFCItem5 : ICFCItem
	{
		string FullStatementsNotImplicit { get; }
	}

	public interface ICFCItem6
	{
		string ParameterInitializationDeclaration { get; }
	}

	/// <summary>
	/// Flags a compare sets on items; not persisted and not cloned.
	/// </summary>
	public interface ICFCModification
	{
		bool Accepted { get; set; }
		bool Added { get; set; }
		bool Changed { get; set; }
		bool Deleted { get; set; }
		bool DeletedAfter { get; set; }
		bool DeletedBefore { get; set; }
		/// <summary>
		/// True if any flag is set.
		/// </summary>
		bool IsModified { get; }
	}

	/// <summary>
	/// An item that builds its code as language-model nodes.
	/// </summary>
	public interface ICanProvideStructuredLanguageModel
	{
		IStatement GetDeclarations(ICFCLanguageModelBuilder builder);
		IStatement GetStatements(ICFCLanguageModelBuilder builder);
		IStatement GetPragmaStatements(ICFCLanguageModelBuilder builder);
		IExpression GetExpression(ICFCLanguageModelBuilder builder, int index);
		bool IsExpressionAnImplicitVariable(ICFCLanguageModelBuilder builder, int index);
	}

	public interface ICanProvideStructuredLanguageModel2 : ICanProvideStructuredLanguageModel
	{
		ISequenceStatement GetStructuredParameterInitializationDeclaration(ICFCLanguageModelBuilder4 builder);
	}

	#endregion

	#region Elements

	/// <summary>
	/// An element of a chart (box, input, output, mark, ...) with its pins, texts and parameters.
	/// </summary>
	public interface ICFCElement : ICFCItem
	{
		int MinInputPinCount { get; }
		int MaxInputPinCount { get; }
		int MinOutputPinCount { get; }
		int MaxOutputPinCount { get; }
		bool HasEnEno { get; }
		bool EnEno { get; set; }
		KindOfCall KindOfCall { get; set; }
		ICFCItemList Inputs { get; }
		ICFCItemList Outputs { get; }
		/// <summary>
		/// One text per input, then one per output, then the element's own texts.
		/// </summary>
		ICFCItemList Texts { get; }
		/// <summary>
		/// The parameters of a box, or null.
		/// </summary>
		ICFCItemList Parameters { get; }
		ICFCItemList Items { get; }
	}

	public interface ICFCElement2 : ICFCElement
	{
		ICFCPage OwningPage { get; set; }
		/// <summary>
		/// The id of the owning page, -1 if none.
		/// </summary>
		long OwningPageId { get; }
		PageArea PageArea { get; set; }
	}

	public interface ICFCElement4 : ICFCElement
	{
		/// <summary>
		/// Parameter values set online and not yet written back, or null.
		/// </summary>
		ICFCItemList PreparedParameters { get; set; }
		bool UsesParameterInitialization { get; }
	}

	public interface ICFCElement7 : ICFCElement
	{
		bool IsFeedbackStart { get; set; }
	}

	#endregion

	#region Pins, texts, connections, pages, parameters

	public interface ICFCPin : ICFCItem
	{
		PinDirection Direction { get; }
		bool Negated { get; set; }
		bool HasSetReset { get; }
		SetReset SetReset { get; set; }
	}

	public interface ICFCPin2 : ICFCPin
	{
		SetResetRef SetResetRef { get; set; }
	}

	/// <summary>
	/// An input pin that reads a member (the defined input value) of a structured value.
	/// </summary>
	public interface ICFCDefinedInputValuePin : ICFCPin
	{
		bool HasDefinedInputValue { get; }
		string DefinedInputValue { get; set; }
		ProcessValueAccess Access { get; set; }
	}

	public interface ICFCExtensiblePin : ICFCPin
	{
		bool IsExtensiblePin { get; set; }
	}

	public interface ICFCText : ICFCItem
	{
		string Text { get; set; }
		bool Modifiable { get; set; }
	}

	public interface ICFCConnection : ICFCItem
	{
		ICFCPin SourcePin { get; set; }
		ICFCPin DestinationPin { get; set; }
		long SourcePinId { get; }
		long DestinationPinId { get; }
	}

	public interface ICFCPage : ICFCItem
	{
		ICFCText Name { get; set; }
		ICFCText Description { get; set; }
		int MarginWidth { get; set; }
	}

	public interface ICFCParameter : ICFCItem
	{
		string Identifier { get; set; }
		string Value { get; set; }
		string InitialValue { get; set; }
		IType Type { get; set; }
	}

	public interface ICFCParameter2 : ICFCParameter
	{
		string Category { get; set; }
		string Description { get; set; }
		string Min { get; set; }
		string Max { get; set; }
		string Unit { get; set; }
		ParameterOrigin Origin { get; set; }
	}

	public interface ICFCParameter3 : ICFCParameter2
	{
	}

	public interface ICFCParameterWithRetain
	{
		bool IsRetainVariable { get; set; }
	}

	#endregion

	#region Item list and visitors

	/// <summary>
	/// A list of items with an owner (element, page or implementation object); the list sets the
	/// items' OwningList.
	/// </summary>
	public interface ICFCItemList : IEnumerable, ICloneable
	{
		int Count { get; }
		ICFCItem this[int nIndex] { get; set; }
		object Owner { get; set; }
		void Add(ICFCItem item);
		void Insert(int nIndex, ICFCItem item);
		void RemoveAt(int nIndex);
		void Remove(ICFCItem item);
		/// <summary>
		/// Removes the item with the given id.
		/// </summary>
		void Remove(long nId);
		int IndexOf(ICFCItem item);
		/// <summary>
		/// The index of the item with the given id, or -1.
		/// </summary>
		int IndexOf(long nId);
		void Clear();
		event CFCItemEventHandler ItemAdded;
		event CFCItemEventHandler ItemRemoved;
	}

	public interface ICFCItemVisitor
	{
		void Visit(ICFCImplementationObject impl);
		void Visit(ICFCElement item);
		void Visit(ICFCText item);
		void Visit(ICFCPin item);
		void Visit(ICFCConnection item);
		void Visit(ICFCParameter item);
	}

	public interface ICFCItemVisitor2 : ICFCItemVisitor
	{
		void Visit(ICFCPage item);
	}

	#endregion
}
