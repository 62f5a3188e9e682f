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
	[TypeGuid("{A4E3BC72-255D-4cf1-93A5-3D12DA67B2E1}")]
	public class CFCImplementationObjectFactory : 
		IImplementationObjectFactory3
	{
		#region IImplementationObjectFactory-Implementierung

        public Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        public string Description
        {
            get
            {
                return Name;
            }
        }

		/// <summary>
		/// Produces a free-form CFC object with namespaces hidden in the editor.
		/// </summary>
		public IImplementationObject Create()
		{
			CFCImplementationObject implementationObject = new CFCImplementationObject();

			implementationObject.EditorConfiguration.HideNamespaces = true;
			return implementationObject;
		}

	    public void ObjectCreated(int nProjectHandle, Guid objectGuid)
	    {
	        // Stays null unless the object was fetched, so the finally block writes back only an
	        // object that was actually opened for modification.
	        IMetaObject metaObj = null;
	        // Every exception is swallowed, so a failure leaves the object without the property
	        // and does not stop its creation.
	        try
	        {
                // Use CFCProperty to store the 'use execution order' setting
                if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0)) 
                {
                    metaObj = APEnvironment.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
                    CFCProperty property = new CFCProperty();
                    property.UseExplicitExecutionOrder = false;
                    metaObj.AddProperty(property);
                }
            }
            catch
	        {
	        }
            finally
            {
                // Runs even when AddProperty throws, so a fetched object is always passed back
                // through SetObject.
                if (metaObj != null) APEnvironment.ObjectMgr.SetObject(metaObj, true, null);
            }
        }

        public string Name
		{
			get { return Strings.FactoryName;}
		}

		public Icon SmallIcon
		{
			get 
			{
				return APEnvironment.Engine.ResourceManager.GetIcon(this.GetType(), "_3S.ElreVia.CFCObject.Resources.CFCSmall.ico");
			}
		}
		#endregion

        /// <summary>
        /// Disabled only when the customization key exists and is true; a missing key keeps the
        /// factory available.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                // HasValue is checked first, so GetBoolValue is read only for a key that exists.
                if (APEnvironment.Engine.OEMCustomization.HasValue("CFCObject", "ImplementationDisabledCFC") &&
                    APEnvironment.Engine.OEMCustomization.GetBoolValue("CFCObject", "ImplementationDisabledCFC"))
                {
                    return false;
                }
                return true;
            }
        }
	}
}
