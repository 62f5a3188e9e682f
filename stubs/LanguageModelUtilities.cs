// Stand-in for the host IDE's language-model utilities (PELTELOR.ElreVia.LanguageModelUtilities): the
// cross-reference service (source positions, access infos, cross-reference nodes), the extension point for
// additional cross references that the plug-in implements, and the pre-compile utilities. Here: the
// interfaces and enums the plug-in uses and shells of the two services; their real work comes with later issues.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
	public enum AccessFlag
	{
		Declaration,
		Read,
		Write,
		Input,
		Invokation
	}

	[Flags]
	public enum CrossReferenceMatchType
	{
		Exact = 1,
		ExactTextMatch = 2
	}

	[Flags]
	public enum CrossRefOccurence
	{
		Implementation = 1
	}

	[Flags]
	public enum CrossRefSearchType
	{
		Implementation = 1,
		Localization = 2
	}

	public interface ISourcePosition
	{
		Guid ObjectGuid { get; }
	}

	public interface IAccessInfo2
	{
		AccessFlag Access { get; }
		ISourcePosition Position { get; }
	}

	public interface ICrossReferenceNode
	{
		IMetaObject MetaObject { get; }
		IAccessInfo2 AccessInfo { get; }
		CrossReferenceMatchType MatchType { get; }
		long Position { get; }
		short PositionOffset { get; }
		int Length { get; }
	}

	public interface ICrossReferenceNode2 : ICrossReferenceNode
	{
		bool Shadowed { get; }
		string ShadowedOldText { get; }
		string ShadowedNewText { get; }
	}

	/// <summary>Implemented by the plug-in: cross references the host's own search does not see.</summary>
	public interface IAdditionalCrossReferenceProvider
	{
		IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(string stName, Guid guidObject, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication);
		IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(Regex regex, Guid guidObject, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication);
	}

	public interface ICrossReferenceService2
	{
		ISourcePosition CreateSourcePosition(int nProjectHandle, Guid objectGuid, long lPosition, object o, short sLength);
		IAccessInfo2 CreateAccessInfo(ISourcePosition pos, AccessFlag access, Guid applicationGuid, Guid objectGuid);
		ICrossReferenceNode CreateNode(string stText, IAccessInfo2 accessInfo, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType);
		ICrossReferenceNode CreateNode(string stText, IAccessInfo2 accessInfo, IVariable variable, ISignature signature, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType);
	}

	public interface IPreCompileUtilities7
	{
		bool ExpressionHasSideEffects(IExpression expr, ISignature4 signature, IPreCompileContext9 context);
	}

	public interface ILanguageModelUtilities
	{
		/// <summary>The pre-compile utilities; the plug-in casts them to IPreCompileUtilities7.</summary>
		object PreCompileUtils { get; }
	}

	/// <summary>The cross-reference service (shell for now).</summary>
	public class CrossReferenceService : ICrossReferenceService2
	{
		public ISourcePosition CreateSourcePosition(int nProjectHandle, Guid objectGuid, long lPosition, object o, short sLength) => throw new NotImplementedException();

		public IAccessInfo2 CreateAccessInfo(ISourcePosition pos, AccessFlag access, Guid applicationGuid, Guid objectGuid) => throw new NotImplementedException();

		public ICrossReferenceNode CreateNode(string stText, IAccessInfo2 accessInfo, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType) => throw new NotImplementedException();

		public ICrossReferenceNode CreateNode(string stText, IAccessInfo2 accessInfo, IVariable variable, ISignature signature, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType) => throw new NotImplementedException();
	}

	/// <summary>The language-model utilities; they are their own pre-compile utilities.</summary>
	public class LanguageModelUtilityService : ILanguageModelUtilities, IPreCompileUtilities7
	{
		public object PreCompileUtils => this;

		public bool ExpressionHasSideEffects(IExpression expr, ISignature4 signature, IPreCompileContext9 context) => throw new NotImplementedException();
	}
}
