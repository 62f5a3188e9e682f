/*
 * Tests the connection check-and-repair service on charts where inputs a and b feed an ADD box.
 * Each test compiles the POU with Program.GetLanguageModel, which tags objects holding invalid
 * connections, before it asks the service for the tagged objects. A connection without an existing
 * source can be repaired: it is removed, the chart is saved and a language model update is
 * requested. An input fed twice is listed, but repair leaves it as it is.
 */
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J8: the compile tags a chart with invalid connections, the repair removes them.</summary>
	public class RepairTests
	{
		/// <summary>
		/// Single requires exactly one registered instance of the service.
		/// </summary>
		static ICFCCheckAndRepairConnections Repair => Program.SystemInstances.OfType<ICFCCheckAndRepairConnections>().Single();

		/// <summary>Inputs a and b into ADD; In1 is fed by a connector whose source does not exist (localId 99) when bDangling.</summary>
		static ICFCImplementationObject Add(string stName, bool bDangling, out MetaObject pou)
		{
			// a at (1, 2) and b at (1, 4) feed ADD through connectors 3 and 4; connector 4 names
			// source 99, which no element has, when bDangling is set.
			return Chart.Import(stName, out pou, Chart.In(1, "a", 1, 2), Chart.In(2, "b", 1, 4), Chart.Box(5, "ADD", 5, 2, 3, 3, 4), Chart.Con(3, 1), Chart.Con(4, bDangling ? 99 : 2));
		}

		[Fact]
		public void TheRepairRemovesAConnectionFromNowhereSavesAndAsksForAnUpdate()
		{
			Add("RepairDangling", true, out MetaObject pou);
			// The compile comes first because it tags the object as having invalid connections.
			Program.GetLanguageModel(pou, out _, out _);
			Assert.Contains(pou.ObjectGuid, Repair.GetObjectsWithInvalidConnections(pou.ProjectHandle));
			// The count before the repair lets the check look only at updates requested since
			// then.
			int nUpdates = Host.Engine.LanguageModelUpdates.Count;
			Assert.True(Repair.TryRepairInvalidConnections(pou.ProjectHandle, pou.ObjectGuid, out int nProcessed));
			Assert.Equal(1, nProcessed);
			// The dangling connection is gone, and the one left has a real source pin.
			Assert.NotNull(Assert.Single(Program.StoredChart(pou).Items.OfType<ICFCConnection>()).SourcePin);
			Assert.Contains((pou.ProjectHandle, pou.ObjectGuid), Host.Engine.LanguageModelUpdates.Skip(nUpdates));
			Assert.DoesNotContain(pou.ObjectGuid, Repair.GetObjectsWithInvalidConnections(pou.ProjectHandle));
		}

		[Fact]
		public void AnInputFedTwiceIsListedButCannotBeRepaired()
		{
			ICFCImplementationObject impl = Add("RepairTwice", false, out MetaObject pou);
			Program.GetLanguageModel(pou, out _, out _);
			Assert.DoesNotContain(pou.ObjectGuid, Repair.GetObjectsWithInvalidConnections(pou.ProjectHandle));
			ICFCElement box = Chart.Element(impl, "ADD");
			// A second connection from b to input 0 of ADD, which a already feeds through
			// connector 3, added in memory.
			ICFCConnection second = new CFCConnection();
			impl.Items.Add(second);
			second.SourcePin = (ICFCPin)Chart.Element(impl, "b").Outputs[0];
			second.DestinationPin = (ICFCPin)box.Inputs[0];
			// A fresh compile tags the object for the input fed twice.
			Program.GetLanguageModel(pou, out _, out _);
			Assert.Contains(pou.ObjectGuid, Repair.GetObjectsWithInvalidConnections(pou.ProjectHandle));
			// The repair fails and touches nothing: no connection processed, all three kept, the
			// object still listed.
			Assert.False(Repair.TryRepairInvalidConnections(pou.ProjectHandle, pou.ObjectGuid, out int nProcessed));
			Assert.Equal(0, nProcessed);
			Assert.Equal(3, Program.StoredChart(pou).Items.OfType<ICFCConnection>().Count());
			Assert.Contains(pou.ObjectGuid, Repair.GetObjectsWithInvalidConnections(pou.ProjectHandle));
			// The project-wide overload also reports failure while this object is still listed.
			Assert.False(Repair.TryRepairInvalidConnections(pou.ProjectHandle, out _));
		}
	}
}
