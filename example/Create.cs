using System;
using System.Linq;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.POUObject;

namespace Example
{
	public static partial class Program
	{
		/// <summary>
		/// `create free|pages`: the IDE's add-object dialog. Takes the factory, shows it, creates the
		/// object, puts it into a new POU and tells the factory that the object was created.
		/// </summary>
		static void Command_create(string[] args)
		{
			IImplementationObjectFactory3 factory = args.FirstOrDefault() == "pages" ? new PageOrientedCFCImplementationObjectFactory()
				: args.FirstOrDefault() == "free" ? new CFCImplementationObjectFactory()
				: throw new ArgumentException("create takes free or pages");
			Console.WriteLine("Factory: " + factory.Name);
			Console.WriteLine("Description: " + factory.Description);
			Console.WriteLine("IsAvailable: " + factory.IsAvailable);
			MetaObject pou = CreateObject(factory);
			ICFCImplementationObject impl = StoredChart(pou);
			Console.WriteLine("Implementation: " + impl.GetType().Name);
			Console.WriteLine("HideNamespaces: " + ((AbstractCFCImplementationObject)impl).EditorConfiguration.HideNamespaces);
			Console.WriteLine("Items: " + impl.Items.Count);
			foreach (ICFCItem item in impl.Items)
				Console.WriteLine("  " + Describe(item) + (item is ICFCPage page ? " name \"" + page.Name.Text + "\"" : ""));
			CFCProperty property = Host.ObjectManager.GetObjectToRead(Project.Handle, pou.ObjectGuid).GetProperty(CFCProperty.TypeGuid) as CFCProperty;
			Console.WriteLine("CFCProperty: " + (property == null ? "none" : "UseExplicitExecutionOrder=" + property.UseExplicitExecutionOrder));
		}

		/// <summary>Creates the object with the factory in a new POU and calls ObjectCreated, as the IDE does.</summary>
		public static MetaObject CreateObject(IImplementationObjectFactory3 factory)
		{
			MetaObject pou = AddPou("POU" + (Host.ObjectManager.GetAllObjects(Project.Handle).Length), new HostPou { Implementation = factory.Create() });
			factory.ObjectCreated(Project.Handle, pou.ObjectGuid);
			return pou;
		}
	}
}
