/*
 * Keeps two caches for CFC objects, both keyed by the string "projectHandle_objectGuid". One is a
 * set of objects flagged as needing a language model update. The other maps each object with an
 * embedded CFC implementation to its last known UseExplicitExecutionOrder value. All state lives
 * on the static Singleton, and every member reads and writes through Singleton rather than this,
 * so OnAllSystemInstancesAvailable must run before any other member. ReInitPropertyCache rebuilds
 * the property cache for a project, HasPropertyValueChanged compares a property with it, and
 * UpdatePropertyValueCache records the value afterwards.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Compiler;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{DEFADB78-9E10-4CF4-B290-0EADDC6808B7}"), SystemInterface("PELTELOR.ELREVIA.CFCEditor.CFCObjectServices")]
    public class CFCObjectServices : ISystemInstanceRequiresInitialization
    {
        /// <summary>
        /// Keys of objects flagged by ForceLMUpdateForObject; entries leave only when
        /// ResetLMUpdateCache clears the whole set.
        /// </summary>
        private HashSet<string> _updateLMNeeded;
        /// <summary>
        /// Objects whose UseExplicitExecutionOrder is null have no entry here.
        /// </summary>
        private Dictionary<string, bool> _propertyCache;
        internal static readonly CFCObjectServices Singleton = new CFCObjectServices();
        /// <summary>
        /// Replaces both collections on Singleton, so a repeated call drops every cached entry.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
            Singleton._updateLMNeeded = new HashSet<string>();
            Singleton._propertyCache = new Dictionary<string, bool>();
        }

        internal bool UseLMUpdateCache
        {
            get
            {
                return APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 10) ||
                       (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 50) &&
                       !APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 16, 0));
            }
        }

        internal bool CheckIfLMUpdateIsNeeded(int projectHandle, Guid objGuid)
        {
            // Appending the char '_' to a string concatenates it, so handle 3 gives "3_" followed
            // by the guid in its default dashed format; the property cache builds the same shape
            // of key.
            string key = projectHandle.ToString() + '_' + objGuid.ToString();
            if (Singleton._updateLMNeeded.Contains(key))
            {
                return true;
            }
            return false;
        }

        internal void ForceLMUpdateForObject(int projectHandle, Guid objGuid)
        {
            // Adding a key that is already present changes nothing.
            Singleton._updateLMNeeded.Add(projectHandle.ToString() + '_' + objGuid.ToString());
        }

        internal void ResetLMUpdateCache()
        {
            Singleton._updateLMNeeded.Clear();
        }

        internal void ReInitPropertyCache(IProject newProject)
        {
            // The cache is cleared even for a null project, so without a project it stays empty
            // and HasPropertyValueChanged reports any non-null value as changed.
            Singleton._propertyCache.Clear();
            if (newProject == null)
            {
                return;
            }

            // Get list of all embedded CFC implementations
            var globalImpls = new List<IMetaObjectStub>();
            var allProjectObjects = APEnvironment.ObjectMgr.GetAllObjects(newProject.Handle);
            for (int i = 0; i < allProjectObjects.Length; i++)
            {
                var objectGuid = allProjectObjects[i];
                var mos = APEnvironment.ObjectMgr.GetMetaObjectStub(newProject.Handle, objectGuid);
                // Skips an object guid that was already collected; without this check
                // Dictionary.Add below would throw on the duplicate key.
                if (globalImpls.Any(p => p.ProjectHandle == mos?.ProjectHandle && p.ObjectGuid == objectGuid))
                {
                    continue; 
                }

                // Stubs that resolve to null or have no embedded types are ignored.
                if (mos?.EmbeddedObjectTypes != null)
                {
                    if (mos.EmbeddedObjectTypes.Any(emb => typeof(ICFCImplementationObject).IsAssignableFrom(emb)))
                    {
                        globalImpls.Add(mos);
                    }
                }
            }

            // iterate over all found global objects and extract property "UseExplicitExecutionOrder"
            foreach (var mos in globalImpls)
            {
                var prop = mos.GetProperty(CFCProperty.TypeGuid) as ICFCProperty;
                if (prop != null)
                {
                    if(prop.UseExplicitExecutionOrder != null)
                    { 
                        Singleton._propertyCache.Add(mos.ProjectHandle + "_" + mos.ObjectGuid.ToString(), prop.UseExplicitExecutionOrder.Value);
                    }
                }
            }
        }

        internal bool HasPropertyValueChanged(IMetaObjectStub mos, ICFCProperty prop)
        {
            // A null property value is never reported as a change.
            if (prop.UseExplicitExecutionOrder == null)
            {
                return false;
            }

            var key = mos.ProjectHandle + "_" + mos.ObjectGuid.ToString();
            // A missing key counts as a change, for example for an object whose value was null or
            // absent when the cache was rebuilt.
            if (!Singleton._propertyCache.ContainsKey(key))
            {
                return true;
            }

            return Singleton._propertyCache[key] != prop.UseExplicitExecutionOrder.Value;
        }

        /// <summary>
        /// Inserts the value when the key is new, otherwise overwrites the stored value.
        /// </summary>
        internal void UpdatePropertyValueCache(IMetaObjectStub mos, bool newValue)
        {
            var key = mos.ProjectHandle + "_" + mos.ObjectGuid.ToString();
            if (!Singleton._propertyCache.ContainsKey(key))
            {
                Singleton._propertyCache.Add(mos.ProjectHandle + "_" + mos.ObjectGuid.ToString(), newValue);
            }
            else
            {
                Singleton._propertyCache[key] = newValue;
            }
        }
    }
}
