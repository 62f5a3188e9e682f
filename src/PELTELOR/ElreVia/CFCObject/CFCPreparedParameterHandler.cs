/*
 * Keeps a set of pending prepared parameter values and their box ids for each object guid, handed
 * out through GetOrAddParameter and cleared on build cleanup. SavePreparedParameters writes each
 * pending value into the matching local parameter of its box in the primary project. It then
 * removes the box's prepared copy of that parameter and clears the object's pending entries. After
 * a device logout, the pending values are instead stored as prepared parameters on the owning
 * element, added or updated by identifier. The map is replaced with an empty one whenever the
 * primary project switches to a non-null project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.POUObject;

using PELTELOR.ElreVia.BuildCommands;
using System.Diagnostics.CodeAnalysis;

namespace PELTELOR.ElreVia.CFCObject
{
    /// <summary>
    /// This class handles all preparedParameters in a project.
    /// </summary>
    [TypeGuid("{C5F908CF-A104-4813-87B8-53ECB753E50C}")]
    [SystemInterface("ICFCPreparedParameterHandler")]
    public class CFCPreparedParameterHandler : ISystemInstanceRequiresInitialization, ICFCPreparedParameterHandler, IBuildCleanupProvider
    {
        public CFCPreparedParameterHandler()
        {

        }

        public void OnAllSystemInstancesAvailable()
        {
            APEnvironment.OnlineMgr.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(AfterLogout);
            APEnvironment.Engine.Projects.AfterPrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
        }

        /// <summary>
        /// Resets all current saved preparedparameters.
        /// </summary>
        /// <param name="oldProject">The old project.</param>
        /// <param name="newProject">The new project.</param>
        private void OnPrimaryProjectSwitched(IProject? oldProject, IProject? newProject)
        { 
            // A switch to no project keeps the old map, so its values survive until the next
            // switch to a real project.
            if (newProject !=  null)
            {
                _params =  new Dictionary<Guid, IPendingPreparedParameters>();
            }
        }

        /// <summary>
        /// Clears the pending values of every object; the application guid is not used.
        /// </summary>
        public void Clean(Guid applicationGuid)
        {
            CleanAll();
        }

        public void CleanAll()
        {
            // ClearParameters changes only the inner PreparedParameters dictionaries, never
            // _params itself, so enumerating the lazy key query stays valid.
            foreach (Guid key in ObjectsWithPendingPreparedParameters)
            {
                ClearParameters(key);
            }
        }

        /// <summary>
        /// Returns the item that owns the list holding the given item, such as the element for one
        /// of its parameters, or null when any link is missing.
        /// </summary>
        private static ICFCItem? GetOwner(ICFCItem? item)
        {
            if (item != null && item.OwningList != null && item.OwningList.Owner != null && item.OwningList.Owner is ICFCItem)
            {
                return (item.OwningList.Owner as ICFCItem);
            }
            return null;
        }

        /// <summary>
        /// Called after logout. Saves prepared parameters to the object.
        /// </summary>
        private void AfterLogout(object sender, OnlineEventArgs e)
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
            {
                return;
            }

            int projectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            // Only the objects are written here; the pending values remain in _params afterwards.
            foreach (Guid guid in _params.Keys)
            {
                IPendingPreparedParameters preparedParameters;

                // Skips objects deleted since the values were recorded, and entries that hold no
                // values.
                if (APEnvironment.ObjectMgr.ExistsObject(projectHandle, guid) &&
                    _params.TryGetValue(guid, out preparedParameters) &&
                    preparedParameters.ParameterIdToValue != null &&
                    preparedParameters.ParameterIdToValue.Count != 0)
                {
                    SavePreparedParameterToObject(projectHandle, guid, preparedParameters);
                }
            }
        }

        /// <summary>
        /// This methods saves the pending prepared parameter values to the object and its implementation.
        /// It adds new prepared parameters to the owning element or updates the existing ones.
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="objectGuid">The object GUID.</param>
        /// <param name="preparedParameters">The pending prepared parameters.</param>
        private void SavePreparedParameterToObject(int projectHandle, Guid objectGuid, IPendingPreparedParameters preparedParameters)
        {
            IMetaObject? foundObject = null;
            try
            {
                // Pairs with a SetObject in the catch or finally block. The early return below for
                // a non-CFC POU still passes through finally, which hands the object back as
                // modified.
                foundObject = APEnvironment.ObjectMgr.GetObjectToModify(projectHandle, objectGuid);
                IPOUObject? foundPouObject = foundObject.Object as IPOUObject;

                ICFCImplementationObject? foundImplementation;
                if (foundPouObject == null || (foundImplementation = foundPouObject.Implementation as ICFCImplementationObject) == null)
                {
                    return;
                }

                foreach (var pair in preparedParameters.ParameterIdToValue)
                {
                    // pair.Key is a parameter id. A missing parameter, or one whose list is not
                    // owned by an element, gives a null owner and the pair is skipped.
                    ICFCParameter2? parameter = foundImplementation.Find(pair.Key) as ICFCParameter2;
                    ICFCElement4? ownerElement = GetOwner(parameter) as ICFCElement4;

                    if (ownerElement != null)
                    {
                        ICFCItemList? cfcPreparedParameters = ownerElement.PreparedParameters;
                        // Matches an existing prepared parameter by identifier, ignoring case.
                        ICFCParameter2? prepparam = cfcPreparedParameters?.OfType<ICFCParameter2>().FirstOrDefault(p => p.Identifier.Equals(parameter.Identifier, StringComparison.InvariantCultureIgnoreCase) && p.Origin == ParameterOrigin.Prepared);

                        if (prepparam == null)
                        {
                            // The new prepared parameter copies the identifier, type and retain
                            // flag and gets a fresh id from the owner object's generator. The
                            // element's list is created on first use.
                            ICFCParameter2 preparedParam = CreateParameterClone(parameter, pair.Value, ParameterOrigin.Prepared);
                            preparedParam.Id = foundImplementation.OwnerObject.UniqueIdGenerator.GetNext(true);
                            if (ownerElement.PreparedParameters == null)
                            {
                                ownerElement.PreparedParameters = APEnvironment.CreateCFCItemList();
                            }
                            ownerElement.PreparedParameters.Add(preparedParam);
                        }
                        else//update
                        {
                            // An existing entry just takes the new value. A null value stays null
                            // here, whereas a new clone gets an empty string.
                            prepparam.Value = pair.Value?.ToString();
                        }
                    }
                }
            }
            catch
            {
                // On failure the object is released unchanged, and the finally block leaves it
                // alone.
                if (foundObject != null)
                {
                    APEnvironment.ObjectMgr.SetObject(foundObject, false, null);
                }
                foundObject = null;
            }
            finally
            {
                if (foundObject != null)
                {
                    // Guarded for null because GetObjectToModify may have thrown before anything
                    // was assigned, or the object was already released above.
                    APEnvironment.ObjectMgr.SetObject(foundObject, true, null);
                }
            }
        }

        /// <summary>
        /// Creates and registers an empty PreparedParameters when none exists for the guid.
        /// </summary>
        private IPendingPreparedParameters Add(Guid objectGuid)
        {
            IPendingPreparedParameters preparedParameters;
            if (!TryGetPendingPreparedParameters(objectGuid, out preparedParameters))
            {
                preparedParameters = new PreparedParameters();
                _params[objectGuid] = preparedParameters;
            }
            return preparedParameters;
        }

        /// <summary>
        /// Handles the saving of PreparedValues for the given ObjectGuid.
        /// </summary>
        /// <param name="objectGuid">The object GUID.</param>
        [SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Not very complex")]
        private void SavePreparedParameters(int projectHandle, Guid objectGuid, IPendingPreparedParameters preparedParams)
        {
            // Objects deleted since the values were recorded are skipped without touching their
            // pending entries.
            if (!APEnvironment.ObjectMgr.ExistsObject(projectHandle, objectGuid))
            {
                return;
            }
            IMetaObject? foundObject = null;
            try
            {
                foundObject = APEnvironment.ObjectMgr.GetObjectToModify(projectHandle, objectGuid);
                IPOUObject? foundPouObject = foundObject.Object as IPOUObject;

                ICFCImplementationObject? foundImplementation;
                if (foundPouObject == null || (foundImplementation = foundPouObject.Implementation as ICFCImplementationObject) == null)
                {
                    return;
                }

                // We have to remove the added ids after nested iteration
                List<long> idsToRemoveAfter = new List<long>();

                for (int i = 0; i < preparedParams.IdToBoxId.Count; ++i)
                {
                    // Each entry maps a parameter id to the box holding it; values that are
                    // missing or null are left pending.
                    long parameterId = preparedParams.IdToBoxId.ElementAt(i).Key;
                    long boxId = preparedParams.IdToBoxId.ElementAt(i).Value;

                    object? value;

                    if (preparedParams.ParameterIdToValue.TryGetValue(parameterId, out value) && value != null)
                    {
                        ICFCElement4? element = foundImplementation.Find(boxId) as ICFCElement4;

                        if (element != null)
                        {
                            // Only a Local parameter with the same id takes the value, which is
                            // stored as a string.
                            ICFCParameter2? foundStoredParameter = element.Parameters.OfType<ICFCParameter2>().FirstOrDefault(p => p.Origin == ParameterOrigin.Local && p.Id == parameterId);
                            if (foundStoredParameter != null)
                            {
                                foundStoredParameter.Value = value.ToString();

                                // After the local value is set, a prepared copy with the same
                                // identifier is removed from the element. The match here is
                                // case-sensitive, unlike the logout path.
                                ICFCParameter2? prepparam = element.PreparedParameters?.OfType<ICFCParameter2>().FirstOrDefault(p => p.Origin == ParameterOrigin.Prepared && string.Equals(p.Identifier, foundStoredParameter.Identifier));

                                if (prepparam != null)
                                {
                                    int index = element.PreparedParameters.IndexOf(prepparam);
                                    element.PreparedParameters.RemoveAt(index);
                                }
                                idsToRemoveAfter.Add(parameterId);
                            }
                        }
                    }
                }

                idsToRemoveAfter.ForEach(pId =>
                {
                    preparedParams.ClearParameter(pId);
                });
            }
            catch
            {
                // The object is released unchanged, and the finally block leaves it alone; the
                // error goes to the caller, so the values stay pending.
                if (foundObject != null)
                {
                    APEnvironment.ObjectMgr.SetObject(foundObject, false, null);
                }
                foundObject = null;
                throw;
            }
            finally
            {
                // Skipped when GetObjectToModify threw, or the object was released above.
                if (foundObject != null)
                {
                    APEnvironment.ObjectMgr.SetObject(foundObject, true, null);
                }
            }
        }

        /// <summary>
        /// Builds a fresh parameter from the factory, so only identifier, type, origin, value and
        /// retain flag carry over. A null value becomes an empty string, and the retain flag is
        /// copied only when both parameters support it.
        /// </summary>
        private ICFCParameter2 CreateParameterClone(ICFCParameter2 parameterToClone, object? value, ParameterOrigin newOrigin)
        {
            ICFCParameter2 retParam = APEnvironment.CreateCFCParameter();
            retParam.Identifier = parameterToClone.Identifier;
            retParam.Type = parameterToClone.Type;
            retParam.Origin = newOrigin;
            retParam.Value = (value == null) ? string.Empty : value.ToString();
            var parameterWithRetain = retParam as ICFCParameterWithRetain;
            if (parameterWithRetain != null)
            {
                var pwr = parameterToClone as ICFCParameterWithRetain;
                if (pwr != null)
                {
                    parameterWithRetain.IsRetainVariable = pwr.IsRetainVariable;
                }
            }
            return retParam;
        }

        #region ICFCPreparedParameterHandler Members

        public IPendingPreparedParameters GetOrAddParameter(Guid objectGuid)
        {
            IPendingPreparedParameters preparedParam;
            // Reuses the existing pending set for the guid or registers a new one.
            return TryGetPendingPreparedParameters(objectGuid, out preparedParam) ? preparedParam : Add(objectGuid);
        }

        public bool TryGetPendingPreparedParameters(Guid objectGuid, out IPendingPreparedParameters preparedParameters)
        {
            return _params.TryGetValue(objectGuid, out preparedParameters);
        }

        /// <summary>
        /// Lazy, so it is reevaluated on each enumeration and yields only objects whose box-id map
        /// is non-empty. Objects whose entries were all cleared keep their map entry but drop out
        /// here.
        /// </summary>
        public IEnumerable<Guid> ObjectsWithPendingPreparedParameters
        {
            get
            {
                var guids = from g in _params.Keys
                            where
                                TryGetPendingPreparedParameters(g, out var pendingPreparedParameters) &&
                                pendingPreparedParameters.PreparedValuesPending
                            select g;

                return guids;
            }
        }

        public void ClearParameters(Guid objectGuid)
        {
            IPendingPreparedParameters preparedParameters;
            if (TryGetPendingPreparedParameters(objectGuid, out preparedParameters))
            {
                // Keys are copied with ToList first so ClearParameter can remove entries from the
                // same dictionary during the loop.
                foreach (long key in preparedParameters.ParameterIdToValue.Keys.ToList())
                {
                    preparedParameters.ClearParameter(key);
                }
            }
        }
        /// <summary>
        /// Keyed by object guid and replaced, not cleared, when the project switches.
        /// </summary>
        private Dictionary<Guid, IPendingPreparedParameters> _params = new Dictionary<Guid, IPendingPreparedParameters>();

        /// <summary>
        /// Saves the prepared parameters.
        /// </summary>
        public void SavePreparedParameters()
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
            {
                return;
            }

            int projectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;

            // The pending objects are gathered into a list before any save runs.
            List<Tuple<Guid, IPendingPreparedParameters>> pendingObjects = new List<Tuple<Guid, IPendingPreparedParameters>>();

            foreach (var guid in ObjectsWithPendingPreparedParameters)
            {
                IPendingPreparedParameters? preparedParameters;
                if (TryGetPendingPreparedParameters(guid, out preparedParameters) || preparedParameters.PreparedValuesPending)
                {
                    pendingObjects.Add(new Tuple<Guid, IPendingPreparedParameters>(guid, preparedParameters));
                }
            }
            foreach (Tuple<Guid, IPendingPreparedParameters> pending in pendingObjects)
            {
                // Entries that the call could not apply are also discarded by ClearParameters
                // right after it; a call that fails throws before that.
                SavePreparedParameters(projectHandle, pending.Item1, pending.Item2);
                ClearParameters(pending.Item1);
            }
            #endregion


        }
    }
}
