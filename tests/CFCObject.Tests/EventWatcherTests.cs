/*
 * Tests how the plug-in's watchers react to compile, setting and refactoring events. The tests
 * check which charts get a language-model update, when a chart gets its execution-order property,
 * and how the connection mark list is guarded against edits. Updates records the update requests
 * made while an action runs by skipping those already logged. Compile raises the before-compile
 * event for the application. TestHost.WithVersion runs assertions under a given compiler version,
 * which decides which behaviour is expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using Xunit;

namespace CFCObject.Tests
{
	/// <summary>J5: the watchers act on the host's compile, compiler change, edit and refactoring events.</summary>
	public class EventWatcherTests
	{
		/// <summary>Inputs a and b into ADD into output c, stored in data-flow order.</summary>
		static MetaObject Flow(string stName)
		{
			Chart.Import(stName, out MetaObject pou, Chart.Sum);
			return pou;
		}

		/// <summary>As the IDE's property editor stores the chart's setting.</summary>
		static void SetProperty(MetaObject pou, bool bExplicit)
		{
			// The object is fetched for modify, given the property and written back with
			// SetObject.
			IMetaObject mo = Host.ObjectManager.GetObjectToModify(pou.ProjectHandle, pou.ObjectGuid);
			mo.AddProperty(new CFCProperty { UseExplicitExecutionOrder = bExplicit });
			Host.ObjectManager.SetObject(mo, true);
		}

		static bool? Property(MetaObject pou)
		{
			// Null when the stub carries no CFC property, otherwise its UseExplicitExecutionOrder
			// value.
			return (Host.ObjectManager.GetMetaObjectStub(pou.ProjectHandle, pou.ObjectGuid).GetProperty(CFCProperty.TypeGuid) as ICFCProperty)?.UseExplicitExecutionOrder;
		}

		/// <summary>The objects whose language-model update the plug-in asked for while action ran.</summary>
		static List<Guid> Updates(System.Action action)
		{
			int nFrom = Host.Engine.LanguageModelUpdates.Count;
			action();
			// Only the requests logged after nFrom belong to the action.
			return Host.Engine.LanguageModelUpdates.Skip(nFrom).Select(u => u.ObjectGuid).ToList();
		}

		static void Compile()
		{
			Host.LanguageModelManager.RaiseBeforeCompile(Program.Application.ObjectGuid);
		}

		[Fact]
		public void ACompilerChangeAndACompileRefreshTheChartAndTheMarkListIsGuarded()
		{
			MetaObject pou = Flow("EventsJob");
			// Under 3.5.16, a compile requests an update of the new chart and leaves it with the
			// property set to implicit order.
			TestHost.WithVersion(new Version(3, 5, 16, 0), () => Assert.Contains(pou.ObjectGuid, Updates(Compile)));
			Assert.False(Property(pou));
			MetaObject gvl = Host.ObjectManager.AddObject(Program.Project.Handle, Program.Application.ObjectGuid, "GVL_ConnectionMark", new HostGvl());
			// Once added, a list named GVL_ConnectionMark cannot be opened for modify outside a
			// CFC modification, and the exception carries the given message.
			Assert.Equal(Strings.RCMErrInvalidEditOperationOfRoutedConnectionMarkGVL, Assert.Throws<ApplicationException>(() => Host.ObjectManager.GetObjectToModify(gvl.ProjectHandle, gvl.ObjectGuid)).Message);
		}

		/// <summary>Without the cache every implicit-order chart is refreshed; with it only one whose order was made anew.</summary>
		[Theory]
		[InlineData("3.5.14.0", false, false)]
		[InlineData("3.5.16.0", true, false)]
		[InlineData("3.5.17.0", false, true)]
		public void BeforeCompileRefreshesImplicitOrderChartsOrOnlyTheFlaggedOnes(string stVersion, bool bAll, bool bFlagged)
		{
			// Per the data, a compile refreshes the implicit-order chart every time at 3.5.16,
			// never at 3.5.14, and at 3.5.17 only after its order was made anew. The
			// explicit-order chart is never refreshed.
			MetaObject implicitPou = Flow("EventsImplicit" + stVersion);
			MetaObject explicitPou = Flow("EventsExplicit" + stVersion);
			SetProperty(implicitPou, false);
			SetProperty(explicitPou, true);
			TestHost.WithVersion(new Version(stVersion), () =>
			{
				List<Guid> updates = Updates(Compile);
				Assert.Equal(bAll, updates.Contains(implicitPou.ObjectGuid));
				Assert.DoesNotContain(explicitPou.ObjectGuid, updates);
				((ICFCOrderedImplementationObject)Program.StoredChart(implicitPou)).OrderByDataFlow();
				// OrderByDataFlow on the stored chart flags it, so under 3.5.17 the next compile
				// refreshes it.
				updates = Updates(Compile);
				Assert.Equal(bAll || bFlagged, updates.Contains(implicitPou.ObjectGuid));
				Assert.DoesNotContain(explicitPou.ObjectGuid, updates);
				// A third compile then requests nothing for the chart, which shows that the flag
				// was cleared.
				if (!bAll)
					Assert.DoesNotContain(implicitPou.ObjectGuid, Updates(Compile));
			});
		}

		[Fact]
		public void ACachedChartIsRefreshedWhenItsSettingChanges()
		{
			MetaObject pou = Flow("EventsSetting");
			Assert.Contains(pou.ObjectGuid, Updates(() => SetProperty(pou, true)));
			// Storing the same setting again requests no update; only a change of the setting
			// does.
			Assert.DoesNotContain(pou.ObjectGuid, Updates(() => SetProperty(pou, true)));
			Assert.Contains(pou.ObjectGuid, Updates(() => SetProperty(pou, false)));
		}

		[Fact]
		public void ACompilerChangeGivesThePropertyOnlyToChartsInDataFlowOrder()
		{
			MetaObject flow = Flow("EventsInOrder");
			// A chart stored out of data-flow order.
			MetaObject wrong = (MetaObject)Chart.WrongOrder("EventsOutOfOrder").OwnerObject.MetaObject;
			TestHost.WithVersion(new Version(3, 5, 14, 0), () => Assert.Null(Property(flow)));
			TestHost.WithVersion(new Version(3, 5, 16, 0), () =>
			{
				Assert.False(Property(flow));
				// Under 3.5.16 the in-order chart is given the property set to false, while the
				// out-of-order chart gets none.
				Assert.Null(Property(wrong));
			});
		}

		[Fact]
		public void OnlyThePlugInMayEditTheConnectionMarkList()
		{
			ICFCEventWatcher watcher = Program.SystemInstances.OfType<ICFCEventWatcher>().Single();
			MetaObject gvl = Host.ObjectManager.AddObject(Program.Project.Handle, Program.Application.ObjectGuid, "GVL_ConnectionMark", new HostGvl());
			MetaObject other = Host.ObjectManager.AddObject(Program.Project.Handle, Program.Application.ObjectGuid, "GVL", new HostGvl());
			// A list with another name can be modified outside a CFC modification.
			Host.ObjectManager.SetObject(Host.ObjectManager.GetObjectToModify(other.ProjectHandle, other.ObjectGuid), true);
			try
			{
				// Between BeginCFCModification and EndCFCModification the mark list may be opened
				// and stored. End runs in finally, so the guard checked below is back even if the
				// store throws.
				watcher.BeginCFCModification();
				Host.ObjectManager.SetObject(Host.ObjectManager.GetObjectToModify(gvl.ProjectHandle, gvl.ObjectGuid), true);
			}
			finally
			{
				watcher.EndCFCModification();
			}
			Assert.Throws<ApplicationException>(() => Host.ObjectManager.GetObjectToModify(gvl.ProjectHandle, gvl.ObjectGuid));
		}

		[Fact]
		public void ACommittedRefactoringRepublishesTheChartsBelowTheObjectsConcerned()
		{
			MetaObject withProperty = Flow("EventsRefactored");
			MetaObject without = Flow("EventsNoProperty");
			SetProperty(withProperty, false);
			int nFrom = Host.LanguageModelManager.PutLanguageModels.Count;
			// The refactoring touches the application object. Of the charts below it, only the one
			// that carries the CFC property is put again.
			Host.RefactoringService.Commit(new[] { new CrossReferenceNode("a", new AccessInfo(new SourcePosition(Program.Project.Handle, Program.Application.ObjectGuid, 0, 0), AccessFlag.Read), null, null, CrossReferenceMatchType.Exact) });
			List<IObject> put = Host.LanguageModelManager.PutLanguageModels.Skip(nFrom).Cast<IObject>().ToList();
			Assert.Contains(put, o => o.MetaObject.ObjectGuid == withProperty.ObjectGuid);
			Assert.DoesNotContain(put, o => o.MetaObject.ObjectGuid == without.ObjectGuid);
		}
	}
}
