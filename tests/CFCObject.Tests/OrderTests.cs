using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>Small PLCopen XML charts: PLCopen local ids go in, the imported ids differ.</summary>
	static class Chart
	{
		/// <summary>An operator box, 3 wide; an input ref of 0 leaves that input unconnected.</summary>
		public static string Box(int nId, string stType, int x, int y, int nOrder, params int[] inputs)
		{
			return "<block localId='" + nId + "' typeName='" + stType + "' executionOrderId='" + nOrder + "' width='3' height='2'><position x='" + x + "' y='" + y + "'/>"
				+ Inputs(inputs.Select((n, i) => ("In" + i, n)).ToArray()) + "<inOutVariables/>" + Outputs("Out") + AddData(CallType("operator")) + "</block>";
		}

		/// <summary>A box of the call type at (5, id) whose inputs are fed by the connectors given (0: open).</summary>
		public static string Block(int nId, string stType, string stCallType, int nOrder, string stInstance, (string stName, int nFrom)[] inputs, params string[] outputs)
		{
			return "<block localId='" + nId + "' typeName='" + stType + "'" + (stInstance == null ? "" : " instanceName='" + stInstance + "'") + " executionOrderId='" + nOrder + "'><position x='5' y='" + nId + "'/>"
				+ Inputs(inputs) + "<inOutVariables/>" + Outputs(outputs) + AddData(CallType(stCallType)) + "</block>";
		}

		/// <summary>The block with the parameter stIdentifier := stValue added to its addData.</summary>
		public static string Parameter(string stBlock, string stIdentifier, string stValue)
		{
			return stBlock.Replace("</addData>", "<data name='p' handleUnknown='implementation'><cfcBlockParameters><p identifier='" + stIdentifier + "' value='" + stValue + "'/></cfcBlockParameters></data></addData>");
		}

		/// <summary>A vendor element of the element type (composer, selector, sourceConnectionMark, ...) made of the parts.</summary>
		public static string Vendor(int nId, string stType, string stParts, string stAttributes = "")
		{
			return "<vendorElement localId='" + nId + "'" + stAttributes + ">" + stParts + AddData(Data("cfcelementtype", "<ElementType>" + stType + "</ElementType>")) + "</vendorElement>";
		}

		/// <summary>The inputVariables, one a row; a variable fed by 0 is open.</summary>
		public static string Inputs(params (string stName, int nFrom)[] vars)
		{
			return "<inputVariables>" + string.Concat(vars.Select((v, i) => "<variable formalParameter='" + v.stName + "'><connectionPointIn><relPosition x='0' y='" + i + "'/>"
				+ (v.nFrom == 0 ? "" : "<connection refLocalId='" + v.nFrom + "'/>") + "</connectionPointIn></variable>")) + "</inputVariables>";
		}

		public static string Outputs(params string[] names)
		{
			return "<outputVariables>" + string.Concat(names.Select((s, i) => "<variable formalParameter='" + s + "'><connectionPointOut><relPosition x='3' y='" + i + "'/></connectionPointOut></variable>")) + "</outputVariables>";
		}

		/// <summary>A data block of the chart's addData; stKind names it (cfccalltype, cfcpage, ...).</summary>
		public static string Data(string stKind, string stXml)
		{
			return "<data name='" + TestHost.DataNs + stKind + "' handleUnknown='implementation'>" + stXml + "</data>";
		}

		public static string CallType(string stType)
		{
			return Data("cfccalltype", "<CallType>" + stType + "</CallType>");
		}

		/// <summary>The addData of the data blocks; nothing for none.</summary>
		public static string AddData(string stData)
		{
			return stData == "" ? "" : "<addData>" + stData + "</addData>";
		}

		/// <summary>A page vendor element.</summary>
		public static string Page(int nId, string stName, int nWidth, int nHeight, int nMargin, int nIndex)
		{
			return "<vendorElement localId='" + nId + "'>" + AddData(Data("cfcpage", "<page name='" + stName + "' description='' marginwidth='" + nMargin + "' width='" + nWidth + "' height='" + nHeight + "' index='" + nIndex + "'/>")) + "</vendorElement>";
		}

		/// <summary>The data block that puts an element on the page's area.</summary>
		public static string OnPage(int nPage, string stArea)
		{
			return Data("cfcpageinfo", "<pageInfo pageId='" + nPage + "' pageArea='" + stArea + "'/>");
		}

		/// <summary>The connectionPointIn fed by nFrom.</summary>
		public static string Point(int nFrom)
		{
			return "<connectionPointIn><connection refLocalId='" + nFrom + "'/></connectionPointIn>";
		}

		/// <summary>An input; the importer places it by nOrder, if it is given, as the others.</summary>
		public static string In(int nId, string stName, int x, int y, int nOrder = 0)
		{
			return "<inVariable localId='" + nId + (nOrder > 0 ? "' executionOrderId='" + nOrder : "") + "' width='2' height='1'><position x='" + x + "' y='" + y + "'/><connectionPointOut/><expression>" + stName + "</expression></inVariable>";
		}

		/// <summary>An input at (1, nId).</summary>
		public static string In(int nId, string stName)
		{
			return In(nId, stName, 1, nId);
		}

		public static string Out(int nId, string stName, int x, int y, int nOrder, int nFrom)
		{
			return "<outVariable localId='" + nId + "' executionOrderId='" + nOrder + "' width='2' height='1'><position x='" + x + "' y='" + y + "'/>" + Point(nFrom) + "<expression>" + stName + "</expression></outVariable>";
		}

		/// <summary>The connection from the element nFrom (its output stPin, or its first) to whoever refers to nId.</summary>
		public static string Con(int nId, int nFrom, string stPin = null)
		{
			return "<connector localId='" + nId + "' name=''><position x='0' y='0'/><connectionPointIn><connection refLocalId='" + nFrom + "'" + (stPin == null ? "" : " formalParameter='" + stPin + "'") + "/></connectionPointIn></connector>";
		}

		/// <summary>A source mark fed by nFrom, or (nFrom 0) a sink mark.</summary>
		public static string Mark(int nId, string stName, int x, int y, int nFrom)
		{
			return Vendor(nId, nFrom != 0 ? "sourceConnectionMark" : "sinkConnectionMark", "<position x='" + x + "' y='" + y + "'/>"
				+ (nFrom != 0 ? "<inputVariables><variable formalParameter='" + stName + "'>" + Point(nFrom) + "</variable></inputVariables>"
					: "<outputVariables><variable formalParameter='" + stName + "'><connectionPointOut/></variable></outputVariables>"));
		}

		public static ICFCImplementationObject Import(string stName, params string[] parts)
		{
			return Import(stName, out _, parts);
		}

		public static ICFCImplementationObject Import(string stName, out MetaObject pou, params string[] parts)
		{
			return TestHost.Import("<CFC>" + string.Concat(parts) + "</CFC>", out pou, stName);
		}

		/// <summary>Inputs a (1,2) and b (1,4) into ADD (5,2) into output c (10,2), stored in data-flow order.</summary>
		public static readonly string[] Sum = { In(1, "a", 1, 2), In(2, "b", 1, 4), Con(3, 1), Con(4, 2), Box(5, "ADD", 5, 2, 1, 3, 4), Con(8, 5), Out(9, "c", 10, 2, 2, 8) };

		/// <summary>The chart of Sum, stored the wrong way round.</summary>
		public static ICFCImplementationObject WrongOrder(string stName)
		{
			return Import(stName, Out(9, "c", 10, 2, 1, 8), Box(5, "ADD", 5, 2, 2, 3, 4), In(2, "b", 1, 4, 3), In(1, "a", 1, 2, 4), Con(3, 1), Con(4, 2), Con(8, 5));
		}

		/// <summary>The texts of the elements in Items order ("ADD" for a box, the name for the others).</summary>
		public static string Names(ICFCImplementationObject impl)
		{
			return string.Join(" ", impl.Items.OfType<ICFCElement>().Select(Name));
		}

		public static string Name(ICFCElement element)
		{
			return element.Texts.Cast<ICFCText>().Last(t => t.Text != "").Text;
		}

		public static ICFCElement Element(ICFCImplementationObject impl, string stName)
		{
			return impl.Items.OfType<ICFCElement>().Single(e => Name(e) == stName);
		}
	}

	public class OrderTests
	{
		internal static OrderByDataFlowService Order(ICFCImplementationObject impl)
		{
			OrderByDataFlowService service = new OrderByDataFlowService();
			service.Initialize(impl, null);
			service.OrderByDataFlow();
			return service;
		}

		[Fact]
		public void OrderByDataFlowPutsInputsThenBoxThenOutput()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("OrderWrong");
			Assert.Equal("c ADD b a", Chart.Names(impl));
			Assert.True(impl.GetExecutionOrder(Chart.Element(impl, "c")) < impl.GetExecutionOrder(Chart.Element(impl, "ADD")));
			Order(impl);
			Assert.Equal("a b ADD c", Chart.Names(impl));
			Assert.True(impl.GetExecutionOrder(Chart.Element(impl, "ADD")) < impl.GetExecutionOrder(Chart.Element(impl, "c")));
		}

		[Fact]
		public void TheComparersGetAnOrderedCopyAndTheChartStaysAsItIs()
		{
			ICFCImplementationObject impl = Chart.WrongOrder("OrderCopy");
			ICFCOrderedImplementationObject ordered = (ICFCOrderedImplementationObject)impl;
			string stStored = Chart.Names(impl);
			ordered.OrderByDataFlow();
			Assert.Equal(stStored, Chart.Names(impl));
			Assert.Equal("a b ADD c", Chart.Names(ordered.OrderedImplementationObject));
			Assert.False(new OrderByDataFlowService().ExecutionOrdersAreEqual(ordered.OrderedImplementationObject, impl));
		}

		/// <summary>x into ADD and MUL fed back into each other, MUL into z; y feeds MUL.</summary>
		[Theory]
		[InlineData("ADD", "x y ADD MUL z")]
		[InlineData("MUL", "x y MUL ADD z")]
		public void TheFeedbackStartIsOrderedFirst(string stStart, string stExpected)
		{
			ICFCImplementationObject impl = Chart.Import("OrderFeedback" + stStart, Chart.Out(9, "z", 20, 2, 1, 19), Chart.Box(5, "ADD", 10, 2, 2, 13, 14), Chart.Box(6, "MUL", 5, 2, 3, 15, 16),
				Chart.In(1, "x", 1, 2), Chart.In(2, "y", 1, 6), Chart.Con(13, 6), Chart.Con(14, 1), Chart.Con(15, 5), Chart.Con(16, 2), Chart.Con(19, 6));
			((ICFCElement7)Chart.Element(impl, stStart)).IsFeedbackStart = true;
			OrderByDataFlowService service = Order(impl);
			Assert.Equal(stExpected, Chart.Names(impl));
			Assert.True(service.IsWithinFeedback(Chart.Element(impl, "ADD"), out IEnumerable<long> ids));
			Assert.Contains(Chart.Element(impl, "ADD").Id, ids);
			Assert.Contains(Chart.Element(impl, "MUL").Id, ids);
			Assert.False(service.IsWithinFeedback(Chart.Element(impl, "z"), out ids));
		}

		[Fact]
		public void EachNetworkIsKeptTogether()
		{
			ICFCImplementationObject impl = Chart.Import("OrderNetworks", Chart.Out(9, "f", 10, 10, 1, 19), Chart.Out(8, "c", 10, 2, 2, 18), Chart.Box(5, "ADD", 5, 2, 3, 11, 12), Chart.Box(6, "MUL", 5, 10, 4, 13, 14),
				Chart.In(1, "a", 1, 2), Chart.In(2, "d", 1, 10), Chart.In(3, "b", 1, 3), Chart.In(4, "e", 1, 11),
				Chart.Con(11, 1), Chart.Con(12, 3), Chart.Con(13, 2), Chart.Con(14, 4), Chart.Con(18, 5), Chart.Con(19, 6));
			Order(impl);
			Assert.Equal("a b ADD c d e MUL f", Chart.Names(impl));
		}

		/// <summary>
		/// c stands above everything else, so the layout sort puts it first; only the pairing of
		/// the marks (by name, whatever the case) ties it to ADD, which must run before it.
		/// </summary>
		[Fact]
		public void ConnectionMarksJoinTheNetworksTheyPair()
		{
			ICFCImplementationObject impl = Chart.Import("OrderMarks", Chart.Out(9, "c", 20, 0, 1, 19), Chart.Mark(7, "m", 15, 0, 0), Chart.Mark(6, "M", 10, 5, 16), Chart.Box(5, "ADD", 5, 5, 2, 11, 12),
				Chart.In(1, "a", 1, 5), Chart.In(2, "b", 1, 6), Chart.Con(11, 1), Chart.Con(12, 2), Chart.Con(16, 5), Chart.Con(19, 7));
			Order(impl);
			Assert.True(impl.GetExecutionOrder(Chart.Element(impl, "ADD")) < impl.GetExecutionOrder(Chart.Element(impl, "c")));
		}
	}
}
