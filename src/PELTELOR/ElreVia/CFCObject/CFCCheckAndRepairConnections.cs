/*
 * Keeps a static table of CFC objects tagged for connection repair, keyed by project handle and
 * guarded by a lock for writes. AddAutoRepairConnectionCandidate fills the table, and the public
 * members list or repair the tagged objects. Repair loads an object's CFC implementation by
 * reflection and groups the checked connections by destination pin. Every connection whose source
 * pin no longer resolves is marked for deletion, and a destination fed by more than one resolvable
 * source makes the object unrepairable. ProcessCheckAndRepair then deletes the marked connections
 * inside a modify/save pair, refreshes the language model and untags the objects that were fully
 * repairable. The whole table is cleared before the primary project switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.TransitionObject;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace PELTELOR.ElreVia.CFCObject
{
    /// <summary>
    /// This class checks if connections are valid and repairs, if necessary, invalid connections
    /// </summary>
    [TypeGuid("{9D9F69D3-AF94-4E52-AAEA-AB3CDB1BFD38}")]
    [SystemInterface("PELTELOR.ElreVia.CFCObject.CFCCheckAndRepairConnections")]
    [SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "Class naming fit the real objectName")]
    public class CFCCheckAndRepairConnections : ISystemInstanceRequiresInitialization, ICFCCheckAndRepairConnections
    {
        /// <summary>
        /// Outer key is the project handle, inner key the object guid, and the value holds the
        /// connection ids to recheck for that object. It is static, so every instance shares it,
        /// and entries leave it only through the project-switch handler or through a successful
        /// repair.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<Guid, long[]>> _dictConnectionsToRepair = new Dictionary<int, Dictionary<Guid, long[]>>();
        /// <summary>
        /// Taken around clearing the table, adding tags and removing repaired objects.
        /// </summary>
        private static readonly object _repairLock = new object();

        public CFCCheckAndRepairConnections()
        {
        }

        /// <summary>
        /// Registers the project-switch handler; until this runs, switching projects leaves the
        /// table as it is.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
            APEnvironment.Engine.Projects.BeforePrimaryProjectSwitched += Projects_BeforePrimaryProjectSwitched;
        }

        private void Projects_BeforePrimaryProjectSwitched(IProject? oldProject, IProject? newProject)
        {
           lock (_repairLock)
           {
               // Drops the tags of every project handle, not only those of the old project.
               _dictConnectionsToRepair.Clear();
           }
        }

        #region ICFCCheckAndRepairConnections Members


        /// <summary>
        /// Returns the tagged guids for the handle, or an empty sequence when the handle has no
        /// entry. The result is a lazy projection over the live inner dictionary, so later tagging
        /// or untagging shows through it.
        /// </summary>
        public IEnumerable<Guid> GetObjectsWithInvalidConnections(int projectHandle)
        {
            if (_dictConnectionsToRepair.TryGetValue(projectHandle, out var foundObjects))
            {
                return foundObjects.AsEnumerable().Select(o => o.Key);
            }
            else
            {
                return Array.Empty<Guid>();
            }
        }

        /// <summary>
        /// Repairs one tagged object. It returns true at once with a count of zero when the object
        /// is not tagged for this handle. Otherwise it checks only the stored connection ids for
        /// that object, not every connection the object has.
        /// </summary>
        public bool TryRepairInvalidConnections(int projectHandle, Guid objectToRepair, out int processedConnectionCount)
        {
            processedConnectionCount = 0;

            if (!_dictConnectionsToRepair.TryGetValue(projectHandle, out var foundObjectsWithInvalidConnections) || !foundObjectsWithInvalidConnections.ContainsKey(objectToRepair))
            {
                return true;
            }

            List<Tuple<Guid, bool>> connectionsCanBeRepaired = new List<Tuple<Guid, bool>>();
            Dictionary<Guid, IEnumerable<long>> connectionsToDelete = new Dictionary<Guid, IEnumerable<long>>();

            long[] connectionsToCheck = foundObjectsWithInvalidConnections[objectToRepair];
            IEnumerable<long> connectionsFinallyToDelete = CheckForInvalidConnectionsToDelete(projectHandle, objectToRepair, connectionsToCheck, out bool containsUnrepairable);
            // Counts the connections marked for deletion before the deletion runs, so the count
            // stays the same even if ProcessCheckAndRepair then fails on this object.
            processedConnectionCount = connectionsFinallyToDelete.Count();
            // Added even when the list is empty, so ProcessCheckAndRepair still loads the object
            // for modification, runs the remove service with no ids and saves it.
            connectionsToDelete.Add(objectToRepair, connectionsFinallyToDelete);

            // Item2 carries the unrepairable flag; ProcessCheckAndRepair untags only entries whose
            // flag is false.
            Tuple<Guid, bool> tuple = new Tuple<Guid, bool>(objectToRepair, containsUnrepairable);
            connectionsCanBeRepaired.Add(tuple);

            ProcessCheckAndRepair(projectHandle, connectionsToDelete, connectionsCanBeRepaired);
            // True once ProcessCheckAndRepair has removed the object from the tag list, which
            // happens only when it had no unrepairable destination and its deletion went through.
            return !foundObjectsWithInvalidConnections.ContainsKey(objectToRepair);
        }

        /// <summary>
        /// Once at least one object is tagged for the handle, rechecks every connection of every
        /// supported object in the project, not only the stored ids. Returns false when any object
        /// has a destination pin with more than one resolvable source, whether or not that object
        /// had connections to delete.
        /// </summary>
        public bool TryRepairInvalidConnections(int projectHandle, out int processedConnectionCount)
        {
            bool allRepairable = true;
            processedConnectionCount = 0;
            //Collect invalid connections
            if (!_dictConnectionsToRepair.TryGetValue(projectHandle, out var foundObjectsWithInvalidConnections) || !foundObjectsWithInvalidConnections.Any())
            {
                return true;
            }

            
            // CheckValidType narrows the scan to POU, action, method, property accessor and
            // transition objects, and objects without a CFC Implementation property value are
            // dropped.
            var objectGuids = APEnvironment.ObjectMgr.GetAllObjects(projectHandle);
            List<ICFCImplementationObject> cfcImplementations = new List<ICFCImplementationObject>();
            //Get All objects needed
            foreach (var objGuid in objectGuids)
            {
                IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objGuid);
                if (CheckValidType(metaObjectStub))
                {
                    ICFCImplementationObject? foundImplementationObject = GetImplementationObjectFromParent(projectHandle, objGuid, false, out _);
                    if (foundImplementationObject != null)
                    {
                        cfcImplementations.Add(foundImplementationObject);
                    }
                }
            }
            //Collect connections to delete
            List<Tuple<Guid, bool>> connectionsCanBeRepaired = new List<Tuple<Guid, bool>>();
            //variable to collect all connections to be deleted
            Dictionary<Guid, IEnumerable<long>> dictToDelete = new Dictionary<Guid, IEnumerable<long>>();
            foreach (var impl in cfcImplementations)
            {
                var connections = impl.Items.OfType<ICFCConnection>();
                List<long> connectionIdsToCheck = new List<long>();
                foreach (ICFCConnection connection in connections)
                {
                    connectionIdsToCheck.Add(connection.Id);
                }
                // Keys by the owning meta object's guid, which is the guid
                // GetImplementationObjectFromParent reloads from later.
                Guid parentGuid = impl.OwnerObject.MetaObject.ObjectGuid;
                var connectionsToDeleteByMetaObject = CheckForInvalidConnectionsToDelete(projectHandle, parentGuid, connectionIdsToCheck, out bool containsUnrepairable);
                
                // Only objects with something to delete reach ProcessCheckAndRepair, so a tagged
                // object with nothing to delete stays tagged even when it is repairable.
                if (connectionsToDeleteByMetaObject.Any())
                {  
                    processedConnectionCount += connectionsToDeleteByMetaObject.Count();
                    dictToDelete.Add(parentGuid, connectionsToDeleteByMetaObject);
                    Tuple<Guid, bool> tuple = new Tuple<Guid, bool>(parentGuid, containsUnrepairable);
                    connectionsCanBeRepaired.Add(tuple);
                    
                    // Example: flags false, true, false over three objects with deletions leave
                    // allRepairable false from the second object on.
                    allRepairable &= ! containsUnrepairable;
                }
                else if (containsUnrepairable)
                {
                    allRepairable = false;
                }
            }

            ProcessCheckAndRepair(projectHandle, dictToDelete, connectionsCanBeRepaired);

            return allRepairable;
        }

        /// <summary>
        /// Deletes the listed connections in each object, saves it, and then untags the objects
        /// reported as fully repairable whose deletion went through.
        /// </summary>
        private void ProcessCheckAndRepair(int projectHandle, Dictionary<Guid, IEnumerable<long>> objWithConnectionsToDelete, List<Tuple<Guid, bool>> repairableItems)
        {
            // Each object gets its own modify/save cycle, so a failure on one object does not stop
            // the others.
            foreach (KeyValuePair<Guid, IEnumerable<long>> objDictEntry in objWithConnectionsToDelete)
            {
                IMetaObject? objectToSave = null;
                bool modified = false;

                try
                {
                    //Connect the ICFCImplementationObject with the correct object
                    ICFCImplementationObject? implementationObject = GetImplementationObjectFromParent(projectHandle, objDictEntry.Key, true, out objectToSave);
                    //Deletion via RemoveActionService, otherwise deletion of connections won't trigger a saving process
                    CFCRemoveActionService removeActionService = new CFCRemoveActionService();
                    removeActionService.Initialize(implementationObject, objDictEntry.Value.ToArray(), false, false);
                    // Redo performs the removal on the implementation that was loaded for
                    // modification above.
                    removeActionService.Redo(implementationObject);
                    modified = true;

                }
                catch (Exception ex)
                {
                    // The failure only goes to the debug output; the caller gets no exception and
                    // sees it only through the object staying tagged.
                    System.Diagnostics.Debug.WriteLine("Error while deleting invalid connections for '" + objDictEntry.Key.ToString() + "': " + ex.Message);
                    modified = false;
                    // The object stays tagged for repair.
                    repairableItems.RemoveAll(item => item.Item1 == objDictEntry.Key);
                }
                finally
                {
                    //Save the changes
                    if (objectToSave != null && objectToSave.IsToModify)
                    {
                        // Runs on both success and failure so the object taken for modification is
                        // handed back; modified is false after an exception.
                        APEnvironment.ObjectMgr.SetObject(objectToSave, modified, null);
                    }
                }

                // The language model is refreshed only after a deletion that went through.
                if (modified && objectToSave != null)
                {
                    //Update LanguageModel
                    APEnvironment.Engine.UpdateLanguageModel(projectHandle, objectToSave.ObjectGuid); //for immediate check in language check 
                }
            }

            //Successful check removes the object tagged for auto repair
            if (_dictConnectionsToRepair.TryGetValue(projectHandle, out var foundObjectsWithInvalidConnections))
            {
                // The lock is taken per item. Items whose Item2 is true stay tagged, as do items
                // removed from the list in the catch above.
                foreach (var item in repairableItems)
                {
                    lock (_repairLock)
                    {
                        //whether by manually repairing, or checking otherwise, the objects are removed from the repair list
                        if (!item.Item2)
                        {
                            foundObjectsWithInvalidConnections.Remove(item.Item1);
                        }
                    }
                }
            }
        }

        #endregion

        #region Internal tagged objects for repair
        /// <summary>
        /// Tags an object for the handle and stores the caller's array as is for a new entry. For
        /// an object already tagged, the new ids are appended to the old ones and duplicates are
        /// kept; for example, {1,2} then {2,3} gives {1,2,2,3}. GetConnectionsWithSameDestination
        /// later adds each repeated connection only once.
        /// </summary>
        internal static void AddAutoRepairConnectionCandidate(int projectHandle, Guid objGuid, long[] connectionsIDsToCheck)
        {
            lock (_repairLock)
            {
                if (!_dictConnectionsToRepair.TryGetValue(projectHandle, out var foundProjectDictionary))
                {
                    foundProjectDictionary = new Dictionary<Guid, long[]> { { objGuid, connectionsIDsToCheck } };
                    _dictConnectionsToRepair.Add(projectHandle, foundProjectDictionary);
                }
                else
                {
                    if (!foundProjectDictionary.ContainsKey(objGuid))
                    {
                        foundProjectDictionary.Add(objGuid, connectionsIDsToCheck);
                    }
                    else
                    {
                        // Merge connectionsIDs
                        List<long> mergedconnectionsIDsToCheck = new List<long>();
                        mergedconnectionsIDsToCheck.AddRange(foundProjectDictionary[objGuid]);
                        mergedconnectionsIDsToCheck.AddRange(connectionsIDsToCheck);

                        foundProjectDictionary[objGuid] = mergedconnectionsIDsToCheck.ToArray();
                    }
                }
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Checks if the object is one of the supported objects
        /// </summary>
        /// <param name="mos">IMetaObjectStub of potential supported object</param>
        /// <returns></returns>
        private bool CheckValidType(IMetaObjectStub mos)
        {
            // IsAssignableFrom makes subtypes of the listed interfaces count as well.
            Type type = mos.ObjectType;
            if (typeof(IPOUObject).IsAssignableFrom(type) ||
                typeof(IActionObject).IsAssignableFrom(type) ||
                typeof(IPOUMethodObject).IsAssignableFrom(type) ||
                typeof(IPropertyAccessorObject).IsAssignableFrom(type) ||
                typeof(ITransitionObject).IsAssignableFrom(type)
                )
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// This method retrieves the parent of a connection so we can either modify it, work on it, (non)serialize it and save it
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="parentObjectGuid">Guid of MetaObject parent</param>
        /// <param name="toModify">whether we need to set object to modify</param>
        /// <param name="objectToSave">The metaObject to save later when necessary</param>
        /// <returns></returns>
        private ICFCImplementationObject? GetImplementationObjectFromParent(int projectHandle, Guid parentObjectGuid, bool toModify, out IMetaObject? objectToSave)
        {
            ICFCImplementationObject? foundImplementationObject = null;
            if (toModify)
            {
                // In modify mode the caller must hand the object back through SetObject, which
                // ProcessCheckAndRepair does in its finally block.
                objectToSave = APEnvironment.ObjectMgr.GetObjectToModify(projectHandle, parentObjectGuid);
            }
            else
            {
                objectToSave = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, parentObjectGuid);
            }

            if (objectToSave == null)
            {
                return null;
            }
            // Reads an Implementation property by reflection, so any object type that exposes one
            // works without a shared interface. A missing property, a value that is not a CFC
            // implementation, or any exception yields null.
            try
            {

                //Some of the metaObjects are POUObject
                PropertyInfo? foundProperty = objectToSave.Object.GetType().GetProperty("Implementation");
                if (foundProperty != null)
                {
                    foundImplementationObject = foundProperty.GetValue(objectToSave.Object, null) as ICFCImplementationObject;
                }
                else
                {
                    foundImplementationObject = null;
                }
            }
            catch
            {
                foundImplementationObject = null;
            }

            return foundImplementationObject;
        }

        /// <summary>
        /// Returns the connections to be deleted
        /// </summary>
        /// <param name="projectHandle">The project handle</param>
        /// <param name="objectToRepair">The object where the connections to be repaired are located</param>
        /// <param name="connectionsToCheck">The connections to check uncluding the already discarded ones.</param>
        /// <returns></returns>
        private IEnumerable<long> CheckForInvalidConnectionsToDelete(int projectHandle, Guid objectToRepair, IEnumerable<long> connectionsToCheck, out bool containsUnrepairable)
        {
            List<long> connectionsToDelete = new List<long>();
            containsUnrepairable = false;
            // Loaded read-only; the actual deletion later reloads the object for modification.
            var impl = GetImplementationObjectFromParent(projectHandle, objectToRepair, false, out _);
            // A null implementation yields an empty grouping, so nothing is deleted and the flag
            // stays false.
            var groupConnections = GetConnectionsWithSameDestination(impl, connectionsToCheck);

            foreach (var destinationGroup in groupConnections)
            {
                int validSourceCount = 0;
                foreach (var conn in destinationGroup.Value)
                {
                    // A connection whose source pin id no longer resolves in the implementation is
                    // marked for deletion.
                    if (impl?.Find(conn.SourcePinId) is null)
                    {
                        connectionsToDelete.Add(conn.Id);
                    }
                    else
                    {
                        // Counts the resolvable sources per destination, and a second one sets the
                        // flag. Example: a destination with sources A (missing), B and C (both
                        // found) deletes A, keeps B and C, and flags the object as unrepairable.
                        validSourceCount++;
                        if (validSourceCount > 1)
                        {
                            containsUnrepairable = true;
                        }
                    }
                }
            }

            return connectionsToDelete;
        }

        /// <summary>
        /// Groups the given ids that resolve to connections by destination pin id. Ids that are
        /// missing or are not connections are skipped, and a repeated id adds its connection only
        /// once.
        /// </summary>
        private Dictionary<long, List<ICFCConnection>> GetConnectionsWithSameDestination(ICFCImplementationObject? implObj, IEnumerable<long> connectionsToCheck)
        {
            Dictionary<long, List<ICFCConnection>> destinationId_Connections = new Dictionary<long, List<ICFCConnection>>();

            foreach (long connectionId in connectionsToCheck)
            {
                if (implObj?.Find(connectionId) is ICFCConnection connection)
                {
                    if (!destinationId_Connections.ContainsKey(connection.DestinationPinId))
                    {
                        List<ICFCConnection> listOfConnections = new List<ICFCConnection>();
                        listOfConnections.Add(connection);
                        destinationId_Connections.Add(connection.DestinationPinId, listOfConnections);
                    }
                    else
                    {
                        List<ICFCConnection> listOfConnections = destinationId_Connections[connection.DestinationPinId];
                        if (!listOfConnections.Contains(connection))
                        {
                            listOfConnections.Add(connection);
                        }
                    }
                }
            }
            return destinationId_Connections;
        }
        #endregion
    }
}
