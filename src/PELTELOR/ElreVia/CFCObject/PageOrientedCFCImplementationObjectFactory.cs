/*
 * Creates page-oriented CFC implementation objects. Create builds the object with one CFCPage
 * already among its items. ObjectCreated then attaches a CFCProperty that turns explicit execution
 * order off, and IsAvailable lets an OEM setting hide the factory.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Resources;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// CFC-Factory-Klasse 
	/// </summary>
	[TypeGuid("{13C55F2E-A820-4B3A-8A86-F42BD395D87F}")]
	public class PageOrientedCFCImplementationObjectFactory : 
		IImplementationObjectFactory3
	{
		#region IImplementationObjectFactory-Implementierung
		public string Name
		{
			get { return Strings.PageOrientedFactoryName;}
		}

        public string Description
        {
            get
            {
                return Name;
            }
        }

        public Icon SmallIcon
		{
			get 
			{
				return APEnvironment.Engine.ResourceManager.GetIcon(this.GetType(), "_3S.ElreVia.CFCObject.Resources.CFCSmall.ico");
			}
        }

        public Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        public IImplementationObject Create()
		{
			CFCPage page = new CFCPage();
			PageOrientedCFCImplementationObject implementationObject = new PageOrientedCFCImplementationObject();

            // The new object starts with one page as its first item, and its editor hides
            // namespaces.
            implementationObject.Items.Add(page);
			implementationObject.EditorConfiguration.HideNamespaces = true;
			return implementationObject;
		}

		public void ObjectCreated (int nProjectHandle, Guid objectGuid)
		{
		    // Fetches the stored object for modification, adds the property and writes it back.
		    // The catch-all discards any exception, so this call does not throw.
		    try
		    {
                // Use CFCProperty to store the 'use execution order' setting
                IMetaObject metaObj = APEnvironment.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
                CFCProperty property = new CFCProperty();
                property.UseExplicitExecutionOrder = false;
                metaObj.AddProperty(property);

                APEnvironment.ObjectMgr.SetObject(metaObj, true, null);
            }
		    catch 
		    {
		    }
        }
		#endregion

        public bool IsAvailable
        {
            get
            {
                // Unavailable only when the OEM customization both defines the key and sets it to
                // true. A missing key leaves the factory available.
                if (APEnvironment.Engine.OEMCustomization.HasValue("CFCObject", "ImplementationDisabledCFCPageoriented") &&
                    APEnvironment.Engine.OEMCustomization.GetBoolValue("CFCObject", "ImplementationDisabledCFCPageoriented"))
                {
                    return false;
                }
                return true;
            }
        }
    }
}
