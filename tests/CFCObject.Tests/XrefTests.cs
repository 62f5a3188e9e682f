/*
 * Checks the extra cross references a chart reports to the IDE's search: names that exist only as
 * open pin texts or parameters on a box. The tests import a chart with an XTON box after the XTON
 * signature is registered, then search by name through CFCRefactoringSupport, keeping only the
 * nodes in the test's own POU. Each node's position packs an item id and an offset, and the id is
 * compared with the text or parameter it should point at.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J12: the chart reports the names only it knows to the IDE's cross-reference search.</summary>
	public class XrefTests
	{
		/// <summary>A box XTON t1 with the input XIN connected, XPT open, the outputs XQ connected and XET open, and the parameter XPRE.</summary>
		static readonly string[] s_chart = { Chart.In(1, "go", 1, 2), Chart.Con(2, 1), Chart.Parameter(Chart.Block(3, "XTON", "functionblock", 1, "t1", new[] { ("XIN", 2), ("XPT", 0) }, "XQ", "XET"), "XPRE", "5"),
			Chart.Con(4, 3, "XQ"), Chart.Out(5, "done", 9, 2, 2, 4) };

		/// <summary>
		/// Lazy registers the signature once, on first use, and every test shares that instance, so
		/// the check against node.Signature can use Assert.Same.
		/// </summary>
		static readonly Lazy<Signature> s_xton = new Lazy<Signature>(() =>
		{
			Signature signature = new Signature("XTON", "FUNCTION_BLOCK", new Variable("XIN", null, VarFlag.Input), new Variable("XPT", null, VarFlag.Input),
				new Variable("XPRE", null, VarFlag.Input), new Variable("XQ", null, VarFlag.Output), new Variable("XET", null, VarFlag.Output));
			Host.LanguageModelManager.RegisterSignature(signature);
			return signature;
		});

		static ICFCImplementationObject Import(out MetaObject pou)
		{
			// Forces the registration before the import so the chart's box resolves to the XTON
			// signature.
			_ = s_xton.Value;
			return Chart.Import("Xref", out pou, s_chart);
		}

		/// <summary>The nodes in this POU, as the IDE's search for the name in the project gets them.</summary>
		static CrossReferenceNode[] Search(MetaObject pou, string stName, CrossRefSearchType searchType = CrossRefSearchType.Implementation, CrossRefOccurence occurence = CrossRefOccurence.Implementation, CrossReferenceMatchType matchType = CrossReferenceMatchType.Exact)
		{
			// Each test imports another POU into the same application, so the results are filtered
			// to this POU's object guid.
			return new CFCRefactoringSupport().GetAdditionalCrossReferences(stName, Guid.Empty, searchType, occurence, matchType, Example.Program.Application.ObjectGuid)
				.Cast<CrossReferenceNode>().Where(n => n.AccessInfo.Position.ObjectGuid == pou.ObjectGuid).ToArray();
		}

		static long Id(ICrossReferenceNode node)
		{
			// The position holds the item id and an offset within it; only the id is used here.
			PositionHelper.SplitPosition(node.Position, out long nId, out short nOffset);
			return nId;
		}

		[Fact]
		public void OpenInputsAndParametersAreWritesOpenOutputsReadsAndConnectedPinsNothing()
		{
			ICFCElement box = Import(out MetaObject pou).Items.OfType<CFCBoxElement>().Single();
			// Searching "xpt" in lower case still finds the XPT text, and the node's length is 3,
			// the length of the name.
			CrossReferenceNode node = Assert.Single(Search(pou, "xpt"));
			// Texts[1] is XPT, after XIN, among the box's texts.
			Assert.Equal((AccessFlag.Write, box.Texts[1].Id, 3), (node.AccessInfo.Access, Id(node), node.Length));
			Assert.Same(s_xton.Value, node.Signature);
			Assert.Equal("XPT", node.Variable.OrgName);
			node = Assert.Single(Search(pou, "XET"));
			Assert.Equal((AccessFlag.Read, box.Texts[3].Id), (node.AccessInfo.Access, Id(node)));
			node = Assert.Single(Search(pou, "XPRE"));
			Assert.Equal((AccessFlag.Write, box.Parameters[0].Id), (node.AccessInfo.Access, Id(node)));
			// XIN and XQ have connections, so the chart reports nothing for them.
			Assert.Empty(Search(pou, "XIN"));
			Assert.Empty(Search(pou, "XQ"));
		}

		[Fact]
		public void NothingUnlessTheSearchIsForImplementationOccurrencesWithAnExactMatch()
		{
			Import(out MetaObject pou);
			// Occurrence 0 gives nothing, and so do the text match type and the Localization
			// search type.
			Assert.Empty(Search(pou, "XPT", occurence: 0));
			Assert.Empty(Search(pou, "XPT", matchType: CrossReferenceMatchType.ExactTextMatch));
			Assert.Empty(Search(pou, "XPT", searchType: CrossRefSearchType.Localization));
		}

		[Fact]
		public void AComposerTypeIsAnInvocationInTheChartsObject()
		{
			ICFCImplementationObject impl = Import(out MetaObject pou);
			// The composer is added in memory only, without saving or reimporting.
			CFCComposerElement composer = new CFCComposerElement();
			impl.Items.Add(composer);
			((ICFCText)composer.Texts[0]).Text = "XPOINT";
			// For the composer type the Localization search finds the name, the same search type
			// that gave nothing for the pin XPT.
			CrossReferenceNode node = Assert.Single(Search(pou, "XPOINT", CrossRefSearchType.Localization));
			Assert.Equal((AccessFlag.Invokation, composer.Id), (node.AccessInfo.Access, Id(node)));
		}
	}
}
