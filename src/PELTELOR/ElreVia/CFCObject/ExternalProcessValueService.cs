/*
 * Decides whether a connection's first text names a function block instance whose user-defined
 * type has a variable carrying the process value attribute, and if so builds a boolean expression
 * for it. The lookup chains from identifier info to the type's signature to that variable; any
 * failing step or exception gives false.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Linq;
namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuid("{DCD538EB-D8FB-4A29-B945-571C38ADABC4}")]
	public class ExternalProcessValueService : ICFCProcessValueService
	{
		public bool HasBooleanProcessValue(ICFCImplementationObject impl, ICFCConnection con, IPreCompileContext pcc, out string expression)
		{
			expression = string.Empty;
			CFCConnection connection = con as CFCConnection;
			if (connection != null && pcc != null)
			{
				try
				{
					string fbInstance = connection.GetTextAt(0, true);
					if (!string.IsNullOrEmpty(fbInstance))
					{
						IIdentifierInfo[] info = pcc.GetIdentifierInfo(impl.OwnerObject.MetaObject.ObjectGuid, fbInstance);
						if (info != null && info.Length > 0)
						{
							// Only the first identifier match is used.
							IIdentifierInfo infoFbInstance = info[0];
							if (infoFbInstance.Signature != null && infoFbInstance.Type != null && infoFbInstance.Type.Class == TypeClass.Userdef)
							{
								ISignature signature = APEnvironment.LanguageModelMgr.FindSignaturesByName(impl.OwnerObject.MetaObject.ProjectHandle, impl.OwnerObject.MetaObject.ObjectGuid, infoFbInstance.Type.ToString()).FirstOrDefault();
								// Only the first attributed variable counts, so if it is not Bool,
								// false results even when another attributed one is.
								IVariable variable = signature?.All.FirstOrDefault(variableTemp => variableTemp.HasAttribute(ProcessValueService.ST_ATTRIBUTE_PROCESS_VALUE));
								if (variable != null && variable.Type.Class == TypeClass.Bool)
								{
									// For instance "Motor1" and variable "Running" this gives
									// "Motor1.Running".
									expression = fbInstance + "." + variable.OrgName;
									return true;
								}
							}
						}
					}
				}	
				catch{}
			}
			// Reached on every failed check and on any caught exception, with expression still
			// empty.
			return false;
		}
	}
}
