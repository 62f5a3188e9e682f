using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{AE89BD7B-9CA5-4744-AFD4-CEDBA410C643}")]
    [SystemInterface("PELTELOR.ElreVia.CFCObject.CFCEventWatcher")]
    public class CFCEventWatcher : ICFCEventWatcher, ISystemInstanceRequiresInitialization
    {
        #region fields ---------------------------------------------------------------------

        /// <summary>
        /// Shared by every instance because it is static. BeginCFCModification sets it and
        /// EndCFCModification clears it, and OnObjectModificationRequested lets GVL edits pass only
        /// while it is true. It is a plain flag, not a counter, so an inner End call of nested
        /// Begin/End pairs already reopens the guard.
        /// </summary>
        private static bool _bIsWithinModificationBySystem = false;

        #endregion fields ---------------------------------------------------------------------

        #region methods -----------------------------------------------------------------

        #region public methods //////////////////////////////////////////////////////////////

        /// <summary>
        /// Each call adds one more subscription to each of the six events, so a second call would
        /// make every handler run twice per event.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
            APEnvironment.LanguageModelMgr.BeforeCompile += OnBeforeCompile;
            APEnvironment.RefactoringService.RefactoringCommitted += OnRefactoringCommitted;
            APEnvironment.CompilerVersionMgr.CompilerVersionChanged += OnCompilerVersionChanged;
            APEnvironment.ObjectMgr.ObjectModificationRequested += OnObjectModificationRequested;
            APEnvironment.ObjectMgr.ObjectModified += OnObjectModified;
            APEnvironment.Engine.Projects.PrimaryProjectSwitched += OnPrimaryProjectSwitched;
        }

        /// <summary>
        /// Only a GVL object whose name equals Common.ST_ROUTED_CONNECTIONMARK_GVL is blocked, and
        /// only outside a system modification. Cancelling hands the platform an
        /// ApplicationException carrying the localized message, and requests for any other object
        /// pass unchanged.
        /// </summary>
        private void OnObjectModificationRequested(Object sender, ObjectCancelEventArgs e)
        {
            IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(IGVLObject4).IsAssignableFrom(mos.ObjectType) && mos.Name == Common.ST_ROUTED_CONNECTIONMARK_GVL && !_bIsWithinModificationBySystem)
            {
                e.Cancel(new ApplicationException(Strings.RCMErrInvalidEditOperationOfRoutedConnectionMarkGVL));
                return;
            }
        }

        /// <summary>
        /// Runs only when the LM update cache is enabled and the object embeds a CFC implementation
        /// with a CFC property. When the property differs from its cached value, the language model
        /// is rebuilt at once and the cache then stores the new UseExplicitExecutionOrder, so the
        /// next modification compares against it.
        /// </summary>
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            // The null-conditional also covers a null stub, so objects the manager cannot resolve
            // are ignored.
            if (null != mos?.EmbeddedObjectTypes)
            {
                if (mos.EmbeddedObjectTypes.Any(emb => typeof(ICFCImplementationObject).IsAssignableFrom(emb)))
                {
                    if (CFCObjectServices.Singleton.UseLMUpdateCache)
                    {
                        ICFCProperty prop = mos.GetProperty(CFCProperty.TypeGuid) as ICFCProperty;
                        if (null != prop)
                        {
                            if (CFCObjectServices.Singleton.HasPropertyValueChanged(mos, prop))
                            {
                                APEnvironment.Engine.UpdateLanguageModel(mos.ProjectHandle, mos.ObjectGuid);
                                CFCObjectServices.Singleton.UpdatePropertyValueCache(mos, prop.UseExplicitExecutionOrder.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cached LM-update and property values belong to the old project, so both caches are
        /// dropped and the property cache is rebuilt from the new project before any further
        /// modification is compared.
        /// </summary>
        private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            CFCObjectServices.Singleton.ResetLMUpdateCache();
            CFCObjectServices.Singleton.ReInitPropertyCache(newProject);
        }

        private void OnCompilerVersionChanged(object sender, CompilerVersionChangedEventArgs args)
        {
            if (args.NewCompilerVersion >= new Version(3, 5, 15, 0))
            {
                List<IMetaObjectStub> cfcObjects = new List<IMetaObjectStub>();
                // Only objects of the primary project are scanned, whatever project the compiler
                // version change refers to.
                Guid[] objectGuids = APEnvironment.ObjectMgr.GetAllObjects(APEnvironment.Engine.Projects.PrimaryProject.Handle);
                for (int i = 0; i < objectGuids.Length; i++)
                {
                    Guid objectGuid = objectGuids[i];
                    IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, objectGuid);
                    if (!cfcObjects.Any((p) => p.ProjectHandle == mos.ProjectHandle && p.ObjectGuid == objectGuid))
                    {
                        if (null != mos?.EmbeddedObjectTypes)
                        {
                            if (mos.EmbeddedObjectTypes.Any(emb => typeof(ICFCImplementationObject).IsAssignableFrom(emb)))
                            {
                                cfcObjects.Add(mos);
                            }
                        }
                    }
                }

                // Candidates are gathered first and changed in a second pass. Each is checked for
                // existence again because the list holds stubs, not live objects.
                foreach (IMetaObjectStub cfc in cfcObjects)
                {
                    if (APEnvironment.ObjectMgr.ExistsObject(cfc.ProjectHandle, cfc.ObjectGuid))
                    {
                        IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(cfc.ProjectHandle, cfc.ObjectGuid);
                        ICFCProperty prop = mo.Object.MetaObject.GetProperty(CFCProperty.TypeGuid) as ICFCProperty;
                        // Only CFC objects that carry no CFC property yet are migrated. Objects
                        // that already have one keep their setting.
                        if (null == prop)
                        {
                            ICFCImplementationObject cfcImpl_old = mo.Object.EmbeddedObjects.FirstOrDefault(p => p is ICFCImplementationObject) as ICFCImplementationObject;
                            try
                            {
                                // Ordering runs on a clone so the stored object stays untouched
                                // unless the comparison below succeeds. The clone borrows the
                                // original's owner for the ordering service.
                                ICFCImplementationObject cfcImpl_new = cfcImpl_old.Clone() as ICFCImplementationObject;
                                cfcImpl_new.OwnerObject = cfcImpl_old.OwnerObject;
                                OrderByDataFlowService service = new OrderByDataFlowService();
                                ICFCPage page = cfcImpl_new.Items.OfType<ICFCPage>().FirstOrDefault();
                                // The service is given the id of the first page of the clone, or
                                // null when the clone has no page.
                                service.Initialize(cfcImpl_new, null == page ? null : new long[] { page.Id });
                                service.OrderByDataFlow();
                                // The property is added only when data-flow ordering reproduces
                                // the current execution order. When the orders differ, the object
                                // stays without a property and keeps its present order.
                                if (Common.ExecutionOrdersAreEqual(cfcImpl_old, cfcImpl_new))
                                {
                                    mo = APEnvironment.ObjectMgr.GetObjectToModify(mo.Object.MetaObject.ProjectHandle, mo.Object.MetaObject.ObjectGuid);
                                    prop = new CFCProperty
                                    {
                                        UseExplicitExecutionOrder = false
                                    };
                                    mo.AddProperty(prop);
                                }
                            }
                            catch
                            { }
                            finally
                            {
                                // Stores the object only when it was reopened for modification.
                                // This includes the case where AddProperty threw after the reopen.
                                // Exceptions in the try are discarded, so one object that fails
                                // does not stop the loop.
                                if (null != mo && mo.IsToModify)
                                {
                                    APEnvironment.ObjectMgr.SetObject(mo, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every cross-reference node with a meta object, gathers CFC stubs from that object
        /// and its whole subtree. It then re-puts the language model of each collected object that
        /// provides one. Any exception ends the rest of the pass without being reported.
        /// </summary>
        private void OnRefactoringCommitted(object sender, RefactoringCommittedEventArgs e)
        {
            try
            {
                List<IMetaObjectStub> cfcObjects = new List<IMetaObjectStub>();
                foreach (ICrossReferenceNode cr in e.CrossReferences)
                {
                    if (null != cr.MetaObject)
                    {
                        IMetaObjectStub mosObject = APEnvironment.ObjectMgr.GetMetaObjectStub(cr.MetaObject.ProjectHandle, cr.MetaObject.ObjectGuid);
                        CollectCFCStubs(mosObject, cfcObjects, true);
                    }
                }

                foreach (IMetaObjectStub mosCFC in cfcObjects)
                {
                    IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(mosCFC.ProjectHandle, mosCFC.ObjectGuid);
                    if (mo.Object is ILanguageModelProvider)
                    {
                        APEnvironment.LanguageModelMgr.PutLanguageModel(mo.Object as ILanguageModelProvider, false);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Static and readable by other code while a compile is being prepared. It becomes true
        /// before the version check and is cleared in the finally block, so it is briefly true even
        /// when that check returns early.
        /// </summary>
        public static bool IsWithinBeforeCompile { get; set; }
        private void OnBeforeCompile(object sender, CompileEventArgs e)
        {
            // Without a primary project the method leaves before the flag is set and before the
            // cache reset in the finally block.
            if (null == APEnvironment.Engine.Projects.PrimaryProject)
            {
                return;
            }

            try
            {
                IsWithinBeforeCompile = true;
                // An older compiler version returns here, but the finally block still resets the
                // cache and the flag.
                if (!APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 15, 0))
                {
                    return;
                }
                List<IMetaObjectStub> cfcObjects = new List<IMetaObjectStub>();
                // Search for apps
                if (APEnvironment.ObjectMgr.ExistsObject(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ApplicationGuid))
                {
                    // Objects below the application being compiled are gathered recursively
                    // through all sub-objects.
                    IMetaObjectStub mosApp = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ApplicationGuid);
                    CollectCFCStubs(mosApp, cfcObjects, true);
                }

                // Second pass: CFC objects in the primary project that are not yet in the list and
                // belong to no application are added without recursion. The Any check skips stubs
                // already found under the application.
                Guid[] objectGuids = APEnvironment.ObjectMgr.GetAllObjects(APEnvironment.Engine.Projects.PrimaryProject.Handle);
                for (int i = 0; i < objectGuids.Length; i++)
                {
                    Guid objectGuid = objectGuids[i];
                    IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, objectGuid);
                    if (!cfcObjects.Any((p) => p.ProjectHandle == mos.ProjectHandle && p.ObjectGuid == objectGuid))
                    {
                        if (null != mos?.EmbeddedObjectTypes)
                        {
                            if (mos.EmbeddedObjectTypes.Any(emb => typeof(ICFCImplementationObject).IsAssignableFrom(emb)))
                            {
                                if (IsPoolObject(APEnvironment.Engine.Projects.PrimaryProject.Handle, objectGuid))
                                {
                                    CollectCFCStubs(mos, cfcObjects, false);
                                }
                            }
                        }
                    }
                }

                // Read once so that all objects of this compile follow the same path, even if the
                // setting changes midway.
                bool useCache = CFCObjectServices.Singleton.UseLMUpdateCache;
                foreach(IMetaObjectStub mosCFC in cfcObjects)
                {
                    BeforeCompile_MaybeUpdate(mosCFC, useCache);
                }
            }
            finally
            {
                // Runs after every compile preparation, even when an update throws, so the next
                // compile starts with an empty LM update cache.
                CFCObjectServices.Singleton.ResetLMUpdateCache();
                IsWithinBeforeCompile = false;
            }
        }
        /// <summary>
        /// With the cache enabled, a model is updated only when CheckIfLMUpdateIsNeeded reports a
        /// change. Without it, every collected object is updated.
        /// </summary>
        private void BeforeCompile_MaybeUpdate(IMetaObjectStub cfcObjectStub, bool useCache)
        {
            if (useCache)
            {
                if (CFCObjectServices.Singleton.CheckIfLMUpdateIsNeeded(cfcObjectStub.ProjectHandle, cfcObjectStub.ObjectGuid))
                {
                    APEnvironment.Engine.UpdateLanguageModel(cfcObjectStub.ProjectHandle, cfcObjectStub.ObjectGuid);
                }
            }
            else
            {
                APEnvironment.Engine.UpdateLanguageModel(cfcObjectStub.ProjectHandle, cfcObjectStub.ObjectGuid);
            }
        }

        /// <summary>
        /// Adds mos when it embeds a CFC implementation and has a CFC property whose
        /// UseExplicitExecutionOrder has a value. With the cache enabled, both true and false
        /// qualify and the cache decides later. Without it, only false qualifies. A missing
        /// property or an unset value is never added. The recursive case walks SubObjectGuids depth
        /// first.
        /// </summary>
        private void CollectCFCStubs(IMetaObjectStub mos, List<IMetaObjectStub> cfcObjects, bool bRecursive)
        {
            Debug.Assert(null != mos, "mos != null");
            Debug.Assert(null != cfcObjects, "cfcObjects != null");

            if (null != mos.EmbeddedObjectTypes)
            {
                if (mos.EmbeddedObjectTypes.Any(emb => typeof(ICFCImplementationObject).IsAssignableFrom(emb)))
                {
                    ICFCProperty prop = mos.GetProperty(CFCProperty.TypeGuid) as ICFCProperty;
                    if (null != prop)
                    {
                        if (prop.UseExplicitExecutionOrder.HasValue)
                        {
                            if (CFCObjectServices.Singleton.UseLMUpdateCache)
                            {
                                cfcObjects.Add(mos);
                            }
                            else
                            {
                                if (!prop.UseExplicitExecutionOrder.Value)
                                {
                                    cfcObjects.Add(mos);
                                }
                            }
                        }
                    }
                }
            }

            if (bRecursive)
            {
                foreach (Guid subObject in mos.SubObjectGuids)
                {
                    IMetaObjectStub mosSub = APEnvironment.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, subObject);
                    CollectCFCStubs(mosSub, cfcObjects, bRecursive);
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain from the object. It returns false as soon as the object or any
        /// ancestor is an application, and true when it reaches a root without meeting one. For
        /// example, a POU directly under a device root with no application gives true, while a POU
        /// under an Application object gives false.
        /// </summary>
        private bool IsPoolObject(int nProjectHandle, Guid objectGuid)
        {
            // A negative handle, an empty guid or an object that does not exist is never treated
            // as a pool object.
            if (nProjectHandle < 0 ||
                objectGuid == Guid.Empty ||
                !APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                return false;
            }
            IMetaObjectStub obj = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            while (null != obj)
            {
                //looking for an application object which has the pool object as subordinated object
                if (typeof(IApplicationObject).IsAssignableFrom(obj.ObjectType))
                {
                    return false;
                }
                //no parent object, everything is a pool object
                if (obj.ParentObjectGuid == Guid.Empty)
                {
                    return true;
                }
                // A parent guid that does not resolve to an existing object ends the walk with
                // false rather than true.
                if (!APEnvironment.ObjectMgr.ExistsObject(nProjectHandle, obj.ParentObjectGuid))
                {
                    return false;
                }
                else
                {
                    obj = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, obj.ParentObjectGuid);
                }
            }
            // Reached only when a stub lookup returns null.
            return false;
        }

        /// <summary>
        /// Must be paired with EndCFCModification, ideally in a finally block. Otherwise the
        /// routed-connection-mark GVL stays editable for every instance.
        /// </summary>
        public void BeginCFCModification()
        {
            _bIsWithinModificationBySystem = true;
        }

        public void EndCFCModification()
        {
            _bIsWithinModificationBySystem = false;
        }
        #endregion public methods //////////////////////////////////////////////////////////////

        #endregion methods --------------------------------------------------------------
    }
}
