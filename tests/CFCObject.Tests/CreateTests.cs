/*
 * Tests that the plain and the page-oriented chart factories create a POU whose implementation
 * hides namespaces and whose stored property starts with implicit execution order, and that the
 * OEM key for the page-oriented factory switches off that factory alone. Each test calls
 * Program.Start first.
 */
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.POUObject;
using Xunit;

namespace CFCObject.Tests
{
	public class CreateTests
	{
		[Fact]
		public void FactoriesCreateChartsAndStoreTheProperty()
		{
			Program.Start();
			foreach (bool bPages in new[] { false, true })
			{
				// The cast to the shared factory interface gives the conditional operator one
				// type. Only the page-oriented factory is expected to produce an implementation
				// whose single first item is a CFCPage.
				var factory = bPages ? (PELTELOR.ElreVia.ImplementationObject.IImplementationObjectFactory3)new PageOrientedCFCImplementationObjectFactory() : new CFCImplementationObjectFactory();
				var pou = Program.CreateObject(factory);
				var mo = Host.ObjectManager.GetObjectToRead(Program.Project.Handle, pou.ObjectGuid);
				var impl = (AbstractCFCImplementationObject)((IPOUObject)mo.Object).Implementation;
				Assert.True(impl.EditorConfiguration.HideNamespaces);
				Assert.Equal(bPages ? 1 : 0, impl.Items.Count);
				Assert.Equal(bPages, impl is PageOrientedCFCImplementationObject && impl.Items[0] is CFCPage);
				Assert.False(((CFCProperty)mo.GetProperty(CFCProperty.TypeGuid)).UseExplicitExecutionOrder);
			}
		}

		[Fact]
		public void OemKeysDisableEachFactoryAlone()
		{
			Program.Start();
			Assert.True(new CFCImplementationObjectFactory().IsAvailable);
			// The key is set back to false in finally, so the disabled state does not carry over
			// into other tests even when an assertion fails.
			Host.Engine.OEMCustomization.SetValue("CFCObject", "ImplementationDisabledCFCPageoriented", true);
			try
			{
				Assert.False(new PageOrientedCFCImplementationObjectFactory().IsAvailable);
				Assert.True(new CFCImplementationObjectFactory().IsAvailable);
			}
			finally
			{
				Host.Engine.OEMCustomization.SetValue("CFCObject", "ImplementationDisabledCFCPageoriented", false);
			}
		}
	}
}
