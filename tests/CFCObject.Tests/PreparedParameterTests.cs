/*
 * Tests how values prepared for a CFC box parameter move through the prepared-parameter handler.
 * Prepare records a value under the POU's guid, the parameter id and the owning box id. A device
 * logout copies it into the stored box's PreparedParameters, and SavePreparedParameters writes it
 * into the parameter. The second test checks that values are kept per POU and that ClearParameters
 * or a build clean drops them.
 */
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.BuildCommands;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J16: values prepared online go into the box's prepared parameters at logout and into the parameter when saved.</summary>
	public class PreparedParameterTests
	{
		/// <summary>
		/// The host must hold exactly one handler instance; Single throws otherwise.
		/// </summary>
		static ICFCPreparedParameterHandler Handler => Program.SystemInstances.OfType<ICFCPreparedParameterHandler>().Single();

		/// <summary>Input x into the box CTRL ctrl1 with the parameter Kp = 1.0.</summary>
		static ICFCParameter2 Kp(string stName, out MetaObject pou)
		{
			// Chart: x feeds the box's In0 through connector 3, and the box carries Kp = 1.0.
			ICFCImplementationObject impl = Chart.Import(stName, out pou, Chart.In(1, "x", 1, 2), Chart.Parameter(Chart.Box(5, "CTRL", 5, 2, 2, 3), "Kp", "1.0"), Chart.Con(3, 1));
			return (ICFCParameter2)Chart.Element(impl, "CTRL").Parameters[0];
		}

		static void Prepare(MetaObject pou, ICFCParameter2 parameter, object value)
		{
			// The box id is the owner of the parameter's owning list.
			Handler.GetOrAddParameter(pou.ObjectGuid).AddValue(parameter.Id, value, ((ICFCItem)parameter.OwningList.Owner).Id);
		}

		static ICFCElement4 StoredBox(MetaObject pou)
		{
			// Reads from the stored chart each time, so the assertions see the stored state rather
			// than the imported object.
			return (ICFCElement4)Chart.Element(Program.StoredChart(pou), "CTRL");
		}

		[Fact]
		public void APreparedValueGoesToThePreparedParametersAtLogoutAndIntoTheParameterWhenSaved()
		{
			ICFCParameter2 kp = Kp("ParamsJob", out MetaObject pou);
			Prepare(pou, kp, 1.5);
			Host.OnlineManager.RaiseAfterDeviceLogout();
			ICFCParameter2 prepared = StoredBox(pou).PreparedParameters.OfType<ICFCParameter2>().Single();
			Assert.Equal(("Kp", ParameterOrigin.Prepared, "1.5"), (prepared.Identifier, prepared.Origin, prepared.Value));
			Assert.Equal("1.0", ((ICFCParameter)Program.StoredChart(pou).Find(kp.Id)).Value);
			Handler.SavePreparedParameters();
			Assert.Equal("1.5", ((ICFCParameter)Program.StoredChart(pou).Find(kp.Id)).Value);
			Assert.Empty(StoredBox(pou).PreparedParameters);
			// After the save the POU is no longer listed as pending.
			Assert.DoesNotContain(pou.ObjectGuid, Handler.ObjectsWithPendingPreparedParameters);

			// Saved with no logout before it, so the box has no prepared parameters.
			kp = Kp("ParamsNoLogout", out pou);
			Prepare(pou, kp, 2.5);
			Handler.SavePreparedParameters();
			Assert.Equal("2.5", ((ICFCParameter)Program.StoredChart(pou).Find(kp.Id)).Value);
		}

		[Fact]
		public void ValuesAreKeptPerPouAndACleanDropsThem()
		{
			ICFCParameter2 kp1 = Kp("ParamsFirst", out MetaObject first);
			ICFCParameter2 kp2 = Kp("ParamsSecond", out MetaObject second);
			Prepare(first, kp1, 2);
			Prepare(second, kp2, 3);
			Handler.ClearParameters(first.ObjectGuid);
			Assert.Equal(new[] { second.ObjectGuid }, Handler.ObjectsWithPendingPreparedParameters.Where(g => g == first.ObjectGuid || g == second.ObjectGuid));
			((IBuildCleanupProvider)Handler).Clean(Program.Application.ObjectGuid);
			Assert.DoesNotContain(second.ObjectGuid, Handler.ObjectsWithPendingPreparedParameters);
			Host.OnlineManager.RaiseAfterDeviceLogout();
			Handler.SavePreparedParameters();
			// After a clean, a later logout leaves PreparedParameters null, whereas a save after a
			// logout leaves it empty.
			Assert.Null(StoredBox(second).PreparedParameters);
			Assert.Equal("1.0", ((ICFCParameter)Program.StoredChart(second).Find(kp2.Id)).Value);
		}
	}
}
