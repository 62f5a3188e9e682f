/*
 * Tests the PLCopen XML body importer and the chart exporter. The first test imports one chart
 * with inputs, outputs, an operator box, a function block box, a jump, a return, a label, a
 * comment, a selector, a composer and a pair of connection marks. It then checks which elements
 * got an execution order, the call kinds, which texts are modifiable, and every connection as
 * "source > destination:input index". The second test exports a page-oriented chart, imports the
 * export and exports again, and checks pages and page areas. The third test feeds unsupported
 * elements and a repeated localId and reads what the reporter collected.
 */
using System;
using System.Linq;
using System.Xml;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.CFCObject.PLCopenXML;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.POUObject;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J10 PLCopen XML import and J9 export, with the paths the import reports or refuses.</summary>
	public class PLCopenXMLTests
	{
		[Fact]
		public void ImportBuildsTheChartInExecutionOrderWithConnectedPins()
		{
			// Connectors lie between the elements, and a connector with a pin name picks that
			// output of a multi-output source (Q of the TON, X or Y of the selector). The orders
			// given are ADD 1, c 2, TON 3, jump 4, return 5, label 6, composer 7, p 8 and d 9. The
			// inputs, the comment, the selector and both marks have none.
			string xml = "<CFC>" + In(1, "a") + In(2, "b") + Chart.Con(3, 1) + Chart.Con(4, 2)
				+ "<block localId='5' typeName='ADD' executionOrderId='1'>" + Chart.Inputs(("", 3), ("", 4)) + Chart.Outputs("") + Chart.AddData(Chart.CallType("operator")) + "</block>"
				+ Chart.Con(6, 5) + Out(7, 2, 6, "c") + In(8, "T#1s") + Chart.Con(9, 1) + Chart.Con(10, 8)
				+ "<block localId='11' typeName='TON' instanceName='t1' executionOrderId='3'>" + Chart.Inputs(("IN", 9), ("PT", 10)) + Chart.Outputs("Q", "ET")
				+ Chart.AddData(Chart.CallType("functionblock")) + "</block>"
				+ Chart.Con(12, 11, "Q") + "<jump localId='13' label='L1' executionOrderId='4'>" + Chart.Point(12) + "</jump>"
				+ Chart.Con(14, 2) + "<return localId='15' executionOrderId='5'>" + Chart.Point(14) + "</return>"
				+ "<label localId='16' label='L1' executionOrderId='6'/><comment localId='17'><content>note</content></comment>"
				+ Chart.Con(18, 1) + Chart.Vendor(19, "selector", Chart.Inputs(("POINT", 18)) + Chart.Outputs("X", "Y"))
				+ Chart.Con(20, 19, "Y") + Chart.Con(21, 19, "X") + Chart.Vendor(22, "composer", Chart.Inputs(("X", 21), ("Y", 20)) + Chart.Outputs("POINT"), " executionOrderId='7'")
				+ Chart.Con(23, 22, "POINT") + Out(24, 8, 23, "p") + Chart.Con(25, 2) + Chart.Vendor(26, "sourceConnectionMark", Chart.Inputs(("M", 25)))
				+ Chart.Vendor(27, "sinkConnectionMark", Chart.Outputs("M")) + Chart.Con(28, 27, "M") + Out(29, 9, 28, "d") + "</CFC>";
			ICFCImplementationObject impl = TestHost.Import(xml, out _, "J10");

			Assert.IsType<CFCImplementationObject>(impl);
			// Ordered elements come out in Items in the order 1 to 9. A box's name joins its pin,
			// type and instance texts, so the TON reads "IN PT Q ET TON t1". The jump and the
			// label both read "L1".
			Assert.Equal(new[] { "ADD", "c", "IN PT Q ET TON t1", "L1", "RETURN", "L1", "X Y POINT", "p", "d" },
				impl.Items.OfType<ICFCElement>().Where(e => impl.GetExecutionOrder(e) >= 0).Select(Name));
			// Ordinal sorting puts upper case before lower case. The two marks both read "M", and
			// the selector reads its input before its outputs ("POINT X Y").
			Assert.Equal(new[] { "M", "M", "POINT X Y", "T#1s", "a", "b", "note" },
				impl.Items.OfType<ICFCElement>().Where(e => impl.GetExecutionOrder(e) < 0).Select(Name).OrderBy(s => s, StringComparer.Ordinal));
			// ADD has order 1 and TON has order 3, so they are the first and last boxes in Items.
			ICFCElement add = impl.Items.OfType<CFCBoxElement>().First();
			ICFCElement ton = impl.Items.OfType<CFCBoxElement>().Last();
			Assert.Equal(KindOfCall.Operator, add.KindOfCall);
			Assert.All(add.Texts.Cast<ICFCText>().Take(3), t => Assert.False(t.Modifiable));
			Assert.Equal(KindOfCall.FunctionBlock, ton.KindOfCall);
			Assert.True(((ICFCText)ton.Texts[5]).Modifiable);
			// The connectors are resolved, so each string pairs two elements directly. For
			// example, "b > M:0" is b feeding the source mark, and "M > d:0" is the sink mark
			// feeding d. "POINT X Y > X Y POINT:1" is the selector's Y output reaching the
			// composer's second input.
			Assert.Equal(new[] { "ADD > c:0", "IN PT Q ET TON t1 > L1:0", "M > d:0", "POINT X Y > X Y POINT:0", "POINT X Y > X Y POINT:1", "T#1s > IN PT Q ET TON t1:1",
					"X Y POINT > p:0", "a > ADD:0", "a > IN PT Q ET TON t1:0", "a > POINT X Y:0", "b > ADD:1", "b > M:0", "b > RETURN:0" },
				impl.Items.OfType<ICFCConnection>().Select(c => Name(c.SourcePin.OwningList.Owner) + " > " + Name(c.DestinationPin.OwningList.Owner) + ":"
					+ ((ICFCElement)c.DestinationPin.OwningList.Owner).Inputs.IndexOf(c.DestinationPin)).OrderBy(s => s, StringComparer.Ordinal));
		}

		[Fact]
		public void ExportRoundTripKeepsTextPagesAndPlacement()
		{
			// The pages are declared with "Second" (index 1) before "Main" (index 0). Each
			// cfcpageinfo refers to a page by its localId (2 is Main, 1 is Second) and names an
			// area.
			string xml = "<CFC page-oriented='true'>" + Chart.Page(1, "Second", 100, 70, 12, 1) + Chart.Page(2, "Main", 80, 60, 10, 0)
				+ In(3, "a", Chart.OnPage(2, "leftMargin")) + In(4, "b", Chart.OnPage(2, "content")) + Chart.Con(5, 3) + Chart.Con(6, 4)
				+ "<block localId='7' typeName='ADD' executionOrderId='1'>" + Chart.Inputs(("", 5), ("", 6)) + Chart.Outputs("")
				+ Chart.AddData(Chart.CallType("operator") + Chart.OnPage(2, "content")) + "</block>"
				+ Chart.Con(8, 7) + Out(9, 2, 8, "c", Chart.OnPage(2, "rightMargin"))
				+ In(10, "x", Chart.OnPage(1, "contentLeft")) + Chart.Con(11, 10) + Out(12, 3, 11, "y", Chart.OnPage(1, "contentRight"))
				+ "<label localId='13' label='L1' executionOrderId='4'>" + Chart.AddData(Chart.OnPage(1, "content")) + "</label></CFC>";
			ICFCImplementationObject impl = TestHost.Import(xml, out var pou, "J9");
			PLCopenXMLReporter reporter = new PLCopenXMLReporter();
			// Export, reimport the exported text, then export again. Equal texts show that the
			// exporter reproduces a chart it wrote itself. One reporter collects the warnings of
			// both exports.
			string stFirst = Program.ExportChart(impl, pou, reporter);
			impl = TestHost.Import(stFirst, out pou, "J9");
			string stSecond = Program.ExportChart(impl, pou, reporter);

			Assert.Equal(stFirst, stSecond);
			Assert.Empty(reporter.Warnings);
			Assert.IsType<PageOrientedCFCImplementationObject>(impl);
			// The pages come out by index, so Main comes before Second, with the width, height and
			// margin given in the XML.
			Assert.Equal(new[] { "Main 80x60 10", "Second 100x70 12" },
				impl.Items.OfType<ICFCPage>().Select(p => p.Name.Text + " " + p.Bounds.Width + "x" + p.Bounds.Height + " " + p.MarginWidth));
			// Area attributes such as "leftMargin" or "contentRight" come back as the PageArea
			// values LeftMargin and ContentRight.
			Assert.Equal(new[] { "ADD Main Content", "L1 Second Content", "a Main LeftMargin", "b Main Content", "c Main RightMargin", "x Second ContentLeft", "y Second ContentRight" },
				impl.Items.OfType<ICFCElement2>().Select(e => Name(e) + " " + e.OwningPage?.Name.Text + " " + e.PageArea).OrderBy(s => s, StringComparer.Ordinal));
		}

		[Fact]
		public void ElementsTheCodeDoesNotBuildAreReportedAndARepeatedLocalIdIsRefused()
		{
			// Two inVariables share localId 1. The rest are element kinds that the importer
			// ignores or does not know.
			PLCopenXMLReporter reporter = ImportReporting("<CFC>" + In(1, "a") + In(1, "b") + Chart.Con(2, 1)
				+ "<inOutVariable localId='3'>" + Chart.Point(2) + "<connectionPointOut/><expression>io</expression></inOutVariable>"
				+ "<continuation localId='4' name='X'><connectionPointOut/></continuation><actionBlock localId='5'><connectionPointIn/></actionBlock>"
				+ "<error localId='6'/><step localId='7' name='S'/><coil localId='8'/></CFC>", out ICFCImplementationObject impl);

			Assert.Equal(new[] { Strings.ImportWarning_CFC_InOutVariableIgnored, Strings.ImportWarning_CFC_ContinuationIgnored,
				Strings.ImportWarning_CFC_ActionBlockIgnored, Strings.ImportWarning_CFC_ErrorIgnored }, reporter.Warnings);
			// The CFC body knows no step and no ladder element; the connector that only the ignored
			// inOutVariable uses is left over.
			Assert.Equal(new[] { string.Format(Strings.ImportError_LocalIdNotUnique, 1), string.Format(Strings.ImportError_CFC_UnknownElement, "step", 7),
				string.Format(Strings.ImportError_CFC_UnknownElement, "coil", 8), string.Format(Strings.ImportError_CFC_ElementNotImported, "Connector", 2) }, reporter.Errors);
			// Assert.Single shows that only the first localId 1 survives; the second "b" and every
			// dropped element leave nothing behind.
			Assert.Equal("a", Name(Assert.Single(impl.Items)));
		}

		/// <summary>
		/// Runs the body importer directly on a fresh HostPou instead of TestHost.Import, so the
		/// caller keeps the reporter and can read its warnings and errors.
		/// </summary>
		static PLCopenXMLReporter ImportReporting(string stXml, out ICFCImplementationObject impl)
		{
			Program.Start();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(stXml);
			PLCopenXMLReporter reporter = new PLCopenXMLReporter();
			impl = (ICFCImplementationObject)new PLCopenXMLBodyImporter().ImportBody(doc.DocumentElement, new HostPou(), reporter);
			return reporter;
		}

		/// <summary>The element's non-empty texts.</summary>
		static string Name(object element) => string.Join(" ", ((ICFCElement)element).Texts.Cast<ICFCText>().Select(t => t.Text).Where(s => s != ""));

		/// <summary>
		/// No position and no executionOrderId, so an input written here gets no execution order.
		/// An empty stData adds no addData.
		/// </summary>
		static string In(int id, string stExpr, string stData = "") => $"<inVariable localId='{id}'><connectionPointOut/><expression>{stExpr}</expression>{Chart.AddData(stData)}</inVariable>";

		static string Out(int id, int nOrder, int from, string stExpr, string stData = "") =>
			$"<outVariable localId='{id}' executionOrderId='{nOrder}'>{Chart.Point(from)}<expression>{stExpr}</expression>{Chart.AddData(stData)}</outVariable>";
	}
}
