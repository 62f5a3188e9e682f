// Stand-in for the host IDE's input assistant (PELTELOR.ElreVia.InputAssistant): the categories and items of
// the completion list and "F2" dialog, which ask an editor's items (the clients) for the categories that help to
// fill them. The plug-in uses the host's categories and implements its own. Here: those interfaces, the category
// flags, and the seven host categories as plain data: the name and flags each starts with, and the settings the
// plug-in makes. They list no items.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.InputAssistant
{
	[Flags]
	public enum CategoryFlags
	{
		None = 0,
		DoesNotAppear = 1,
		SkipIfOnlyOneCandidate = 2
	}

	public interface IInputAssistantItem
	{
		string Name { get; }
	}

	public interface IInputAssistantItem2 : IInputAssistantItem
	{
	}

	/// <summary>An item of an editor that the input assistant asks for the categories that help to fill it.</summary>
	public interface IInputAssistantClient
	{
		IInputAssistantCategory[] InputAssistantCategories { get; }
	}

	public interface IInputAssistantCategory
	{
		string Name { get; set; }
	}

	public interface IInputAssistantCategory2 : IInputAssistantCategory
	{
		void SetFlag(CategoryFlags flag, bool bValue);
	}

	public interface IStructuredTypesInputAssistantCategory : IInputAssistantCategory
	{
		Operator[] POUTypes { set; }
	}

	public interface IPOUsInputAssistantCategory : IInputAssistantCategory
	{
	}

	public interface IVariablesInputAssistantCategory : IInputAssistantCategory
	{
	}

	public interface IInstanceCallsInputAssistantCategory : IInputAssistantCategory
	{
		/// <summary>Decides whether a sub signature (signSub) of a signature is offered.</summary>
		Func<IPreCompileContext, ISignature, ISignature, bool> CallbackSubSignature { set; }
	}

	public interface IFBDImplementationKeywordsInputAssistantCategory : IInputAssistantCategory
	{
	}

	public interface IConversionOperatorsInputAssistantCategory : IInputAssistantCategory
	{
	}

	public interface ILabelsInputAssistantCategory : IInputAssistantCategory
	{
	}

	/// <summary>
	/// Common part of the host's categories: name and flags. Each starts with the host's name for it; instance
	/// calls start hidden (DoesNotAppear) and structured types skipped when there is only one candidate, two
	/// flags that the plug-in clears where it offers these categories.
	/// </summary>
	public abstract class InputAssistantCategory : IInputAssistantCategory2
	{
		protected InputAssistantCategory(string stName, CategoryFlags flags = CategoryFlags.None)
		{
			this.Name = stName;
			this.Flags = flags;
		}

		public string Name { get; set; }

		public CategoryFlags Flags { get; private set; }

		public void SetFlag(CategoryFlags flag, bool bValue)
		{
			Flags = bValue ? Flags | flag : Flags & ~flag;
		}
	}

	public class StructuredTypesInputAssistantCategory : InputAssistantCategory, IStructuredTypesInputAssistantCategory
	{
		public StructuredTypesInputAssistantCategory() : base("Structured types", CategoryFlags.SkipIfOnlyOneCandidate) { }

		public Operator[] POUTypes { get; set; }
	}

	public class POUsInputAssistantCategory : InputAssistantCategory, IPOUsInputAssistantCategory
	{
		public POUsInputAssistantCategory() : base("POUs") { }
	}

	public class VariablesInputAssistantCategory : InputAssistantCategory, IVariablesInputAssistantCategory
	{
		public VariablesInputAssistantCategory() : base("Variables") { }
	}

	public class InstanceCallsInputAssistantCategory : InputAssistantCategory, IInstanceCallsInputAssistantCategory
	{
		public InstanceCallsInputAssistantCategory() : base("Instance calls", CategoryFlags.DoesNotAppear) { }

		public Func<IPreCompileContext, ISignature, ISignature, bool> CallbackSubSignature { get; set; }
	}

	public class FBDImplementationKeywordsInputAssistantCategory : InputAssistantCategory, IFBDImplementationKeywordsInputAssistantCategory
	{
		public FBDImplementationKeywordsInputAssistantCategory() : base("Keywords") { }
	}

	public class ConversionOperatorsInputAssistantCategory : InputAssistantCategory, IConversionOperatorsInputAssistantCategory
	{
		public ConversionOperatorsInputAssistantCategory() : base("Conversion operators") { }
	}

	public class LabelsInputAssistantCategory : InputAssistantCategory, ILabelsInputAssistantCategory
	{
		public LabelsInputAssistantCategory() : base("Labels") { }
	}
}
