// Stand-in for the host IDE's language-model utilities (PELTELOR.ElreVia.LanguageModelUtilities): the
// cross-reference service (source positions, access infos, cross-reference nodes), the extension point for
// additional cross references that the plug-in implements, and the pre-compile utilities. Here: the
// interfaces and enums the plug-in uses; the service makes source positions, access infos and nodes as plain
// data, and the utilities judge whether an expression of the language model has side effects.
using System;
using System.Linq;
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

	/// <summary>A place in an object: the position names an item id and an offset in its text (see PositionHelper).</summary>
	public class SourcePosition : ISourcePosition
	{
		public SourcePosition(int nProjectHandle, Guid objectGuid, long lPosition, short sLength)
		{
			ProjectHandle = nProjectHandle;
			ObjectGuid = objectGuid;
			Position = lPosition;
			Length = sLength;
		}

		public int ProjectHandle { get; }
		public Guid ObjectGuid { get; }
		public long Position { get; }
		public short Length { get; }
	}

	public class AccessInfo : IAccessInfo2
	{
		public AccessInfo(ISourcePosition position, AccessFlag access)
		{
			Position = position;
			Access = access;
		}

		public ISourcePosition Position { get; }
		public AccessFlag Access { get; }
	}

	/// <summary>A found reference: its text, access and place; variable and signature where known.</summary>
	public class CrossReferenceNode : ICrossReferenceNode2
	{
		public CrossReferenceNode(string stText, IAccessInfo2 accessInfo, IVariable variable, ISignature signature, CrossReferenceMatchType matchType)
		{
			Text = stText;
			AccessInfo = accessInfo;
			Variable = variable;
			Signature = signature;
			MatchType = matchType;
		}

		public string Text { get; }
		public IAccessInfo2 AccessInfo { get; }
		public IVariable Variable { get; }
		public ISignature Signature { get; }
		public CrossReferenceMatchType MatchType { get; }
		public bool Shadowed { get; }
		public string ShadowedOldText { get; }
		public string ShadowedNewText { get; }

		SourcePosition Place => (SourcePosition)AccessInfo.Position;

		public IMetaObject MetaObject => Core.Host.ObjectManager.GetObjectToRead(Place.ProjectHandle, Place.ObjectGuid);

		public long Position => Place.Position;

		public short PositionOffset
		{
			get
			{
				PositionHelper.SplitPosition(Place.Position, out long nId, out short nOffset);
				return nOffset;
			}
		}

		public int Length => Place.Length;
	}

	/// <summary>The cross-reference service: its factories make the data objects above.</summary>
	public class CrossReferenceService : ICrossReferenceService2
	{
		public ISourcePosition CreateSourcePosition(int nProjectHandle, Guid objectGuid, long lPosition, object o, short sLength) => new SourcePosition(nProjectHandle, objectGuid, lPosition, sLength);

		public IAccessInfo2 CreateAccessInfo(ISourcePosition pos, AccessFlag access, Guid applicationGuid, Guid objectGuid) => new AccessInfo(pos, access);

		public ICrossReferenceNode CreateNode(string stText, IAccessInfo2 accessInfo, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType) => new CrossReferenceNode(stText, accessInfo, null, null, matchType);

		public ICrossReferenceNode CreateNode(string stText, IAccessInfo2 accessInfo, IVariable variable, ISignature signature, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType) => new CrossReferenceNode(stText, accessInfo, variable, signature, matchType);
	}

	/// <summary>The language-model utilities; they are their own pre-compile utilities.</summary>
	public class LanguageModelUtilityService : ILanguageModelUtilities, IPreCompileUtilities7
	{
		public object PreCompileUtils => this;

		/// <summary>
		/// A unary operator has the side effects of its operand; any other expression has them when its
		/// ST text calls something (a name followed by "(") or assigns.
		/// </summary>
		public bool ExpressionHasSideEffects(IExpression expr, ISignature4 signature, IPreCompileContext9 context)
		{
			if (expr is IOperatorExpression operation)
				return operation.Operands.Any(o => ExpressionHasSideEffects(o, signature, context));
			return expr != null && Regex.IsMatch(expr.ToString(), @"[A-Za-z_]\w*\s*\(|:=|=>");
		}
	}
}
