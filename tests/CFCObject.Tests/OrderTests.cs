using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.CFCObject.PLCopenXML;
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
			return "<block localId='" + nId + "' typeName='" + stType + "' executionOrderId='" + nOrder + "' width='3' height='2'><position x='" + x + "' y='" + y + "'/><inputVariables>"
				+ string.Concat(inputs.Select((n, i) => "<variable formalParameter='In" + i + "'><connectionPointIn><relPosition x='0' y='" + i + "'/>" + (n == 0 ? "" : "<connection refLocalId='" + n + "'/>") + "</connectionPointIn></variable>"))
				+ "</inputVariables><inOutVariables/><outputVariables><variable formalParameter='Out'><connectionPointOut><relPosition x='3' y='0'/></connectionPointOut></variable></outputVariables>"
				+ "<addData><data name='" + TestHost.DataNs + "cfccalltype' handleUnknown='implementation'><CallType>operator</CallType></data></addData></block>";
		}

		/// <summary>An input; the importer places it by nOrder, if it is given, as the others.</summary>
		public static string In(int nId, string stName, int x, int y, int nOrder = 0)
		{
			return "<inVariable localId='" + nId + (nOrder > 0 ? "' executionOrderId='" + nOrder : "") + "' width='2' height='1'><position x='" + x + "' y='" + y + "'/><connectionPointOut/><expression>" + stName + "</expression></inVariable>";
		}

		public static string Out(int nId, string stName, int x, int y, int nOrder, int nFrom)
		{
			return "<outVariable localId='" + nId + "' executionOrderId='" + nOrder + "' width='2' height='1'><position x='" + x + "' y='" + y + "'/><connectionPointIn><connection refLocalId='" + nFrom + "'/></connectionPointIn><expression>" + stName + "</expression></outVariable>";
		}

		/// <summary>The connection from the element nFrom (its output stPin, or its first) to whoever refers to nId.</summary>
		public static string Con(int nId, int nFrom, string stPin = null)
		{
			return "<connector localId='" + nId + "' name=''><position x='0' y='0'/><connectionPointIn><connection refLocalId='" + nFrom + "'" + (stPin == null ? "" : " formalParameter='" + stPin + "'") + "/></connectionPointIn></connector>";
		}

		/// <summary>A source mark fed by nFrom, or (nFrom 0) a sink mark.</summary>
		public static string Mark(int nId, string stName, int x, int y, int nFrom)
		{
			return "<vendorElement localId='" + nId + "'><position x='" + x + "' y='" + y + "'/>"
				+ (nFrom != 0 ? "<inputVariables><variable formalParameter='" + stName + "'><connectionPointIn><connection refLocalId='" + nFrom + "'/></connectionPointIn></variable></inputVariables>"
					: "<outputVariables><variable formalParameter='" + stName + "'><connectionPointOut/></variable></outputVariables>")
				+ "<addData><data name='" + Namespaces.CFCElementType + "' handleUnknown='implementation'><ElementType>" + (nFrom != 0 ? "source" : "sink") + "ConnectionMark</ElementType></data></addData></vendorElement>";
		}

		public static ICFCImplementationObject Import(string stName, params string[] parts)
		{
			return TestHost.Import("<CFC>" + string.Concat(parts) + "</CFC>", out MetaObject pou, stName);
		}

		/// <summary>Inputs a (1,2) and b (1,4) into ADD (5,2) into output c (10,2), stored the wrong way round.</summary>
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
		static void Order(ICFCImplementationObject impl)
		{
			OrderByDataFlowService service = new OrderByDataFlowService();
			service.Initialize(impl, null);
			service.OrderByDataFlow();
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
			OrderByDataFlowService service = new OrderByDataFlowService();
			service.Initialize(impl, null);
			service.OrderByDataFlow();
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
