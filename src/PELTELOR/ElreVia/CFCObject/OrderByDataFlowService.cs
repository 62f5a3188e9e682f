using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

using ApplicationException = System.ApplicationException;
using ArgumentNullException = System.ArgumentNullException;
using Math = System.Math;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{D45F9175-8AF6-49E1-A760-3527D6CBE6FF}")]
    internal class OrderByDataFlowService : ICFCOrderByDataFlowService
    {
        /// <summary>
        /// Stores the IDs of those pages in the selection, that were subject to the initialization ("PreprocessorService").
        /// </summary>
        private long[] SelectedPageIds { get; set; }

        /// <summary>
        /// The implementation object, on which the service was initialised with. This is the actual(!) implementation
        /// object to eventually reorder, so it will be replaced with the final order, once this service's operation
        /// is completed.
        /// </summary>
        private ICFCImplementationObject ImplementationObject { get; set; }

        private class PagePlusIndex
        {
            internal ICFCPage Page { get; private set; }
            internal int Index { get; private set; }

            internal PagePlusIndex(ICFCPage page, int index)
            {
                Page = page;
                Index = index;
            }
        }

        #region Interface ICFCOrderByDataFlowService methods and properties

        public void Initialize(ICFCImplementationObject implementationObject, long[] selectedPageIds)
        {
            ImplementationObject = implementationObject;
            SelectedPageIds = selectedPageIds;
        }

        public ICFCImplementationObject OrderByDataFlow()
        {
            if (ImplementationObject == null)
            {
                throw new ApplicationException("Service has not been initialized, yet.");
            }

            // The clone keeps the pre-reorder connections and execution orders, so feedback
            // detection and the execution-order checks in OrderNetwork work against a diagram
            // whose items are not being removed and re-added; the owner is copied over because the
            // clone does not carry it.
            ICFCImplementationObject implObjBackup = (ICFCImplementationObject)ImplementationObject.Clone();
            implObjBackup.OwnerObject = ImplementationObject.OwnerObject;

            // ORDER ALL ELEMENTS NOW TOPOLOGICALLY:
            TopologicalSortOfAllElements();

            // Dictionary of io connections, mapping input pins to output pins: input pin IDs will serve as keys, and output pin IDs will serve as values:
            LDictionary<long, long> inputPinIdsToOutputPinIds = new LDictionary<long, long>();

            // Fill raw dictionary of io connections, whereby connections managed by paired connection marks have not yet been eliminated and connected directly:
            foreach (ICFCItem item in ImplementationObject.Items)
            {
                if (item is ICFCConnection)
                {
                    ICFCConnection connection = (ICFCConnection)item;
                    ICFCPin sourcePin = connection.SourcePin;
                    ICFCPin destinationPin = connection.DestinationPin;
                    if (sourcePin != null && destinationPin != null)
                    {
                        // Each input pin is fed by at most one output, so a later connection to
                        // the same destination pin overwrites an earlier one; connections missing
                        // either pin are left out, which makes that input count as unconnected.
                        inputPinIdsToOutputPinIds[destinationPin.Id] = sourcePin.Id;
                    }
                }
            }

            // REMOVE ALL PAGES FROM DIAGRAM, BUT SAVE PAGES ALONG WITH THEIR ORIGINAL ORDER (in order to be inserted back into diagram at the very end):

            LList<OrderByDataFlowService.PagePlusIndex> pages = new LList<OrderByDataFlowService.PagePlusIndex>();
            // Walking backwards keeps the indices of items not yet visited valid while pages are
            // removed, and inserting at the front keeps the saved list in ascending original
            // order, so pages can be put back lowest index first.
            for (int nIndex = ImplementationObject.Items.Count - 1; nIndex >= 0 ; nIndex--)
            {
                ICFCPage implObjItemAsPage = ImplementationObject.Items[nIndex] as ICFCPage;
                if (implObjItemAsPage != null)
                {
                    // The saved index is the page's position before any item was removed;
                    // reinsertion at that index only reproduces the old layout because pages are
                    // added back in ascending order after all other items.
                    pages.Insert(0, new PagePlusIndex(implObjItemAsPage, nIndex));
                    CFCRemoveActionService actionService_RemovePage = new CFCRemoveActionService();
                    actionService_RemovePage.Initialize(ImplementationObject, new long[] { implObjItemAsPage.Id }, false, false);
                    actionService_RemovePage.Redo(ImplementationObject);
                }
            }
            
            // CREATE NETWORKS WITHIN DIAGRAM:
            LDictionary<long, int> itemIdToNetworkNumber = new LDictionary<long, int>();
            // Networks are numbered 0 to networkCount-1 in the order their first unvisited item
            // appears, and that numbering is also the order in which the networks are written
            // back.
            int networkCount = 0;

            // Initialise item with network number -1:
            foreach (ICFCItem item in ImplementationObject.Items)
            {
                if (!(item is ICFCPage))
                {
                    // -1 marks an item not yet visited by MakeNetwork; every non-page item needs
                    // an entry, because the lookups that follow read this map without checking for
                    // a missing key.
                    itemIdToNetworkNumber[item.Id] = -1;
                }
            }

            // Assign network number to unassigned items:
            foreach (ICFCItem item in ImplementationObject.Items)
            {
                // An item already reached through a connection from an earlier item is skipped, so
                // each connected group gets exactly one number; an unconnected item forms a
                // network of its own.
                if (!(item is ICFCPage) && itemIdToNetworkNumber[item.Id] < 0)
                {
                    MakeNetwork(item, networkCount, itemIdToNetworkNumber, inputPinIdsToOutputPinIds, ImplementationObject);
                    networkCount++;
                }
            }

            // Collect items associated per network within a list each, and remove them from the diagram:
            LList<ICFCItem>[]  networkItems = new LList<ICFCItem>[networkCount];
            // The list is scanned once per network, so the cost grows with items times networks.
            for (int nNetwork = 0; nNetwork < networkCount; nNetwork++)
            {
                networkItems[nNetwork] = new LList<ICFCItem>();
                for (int nIndex = 0; nIndex < ImplementationObject.Items.Count; nIndex++)
                {
                    ICFCItem item = ImplementationObject.Items[nIndex];
                    if (!(item is ICFCPage) && itemIdToNetworkNumber[item.Id] == nNetwork)
                    {
                        CFCRemoveActionService actionService_RemoveItem = new CFCRemoveActionService();
                        actionService_RemoveItem.Initialize(ImplementationObject, new long[] { item.Id }, false, true);
                        actionService_RemoveItem.Redo(ImplementationObject);
                        networkItems[nNetwork].Add(item);
                        // The removal shifts the following items down by one, so the index steps
                        // back to avoid skipping the item that moved into this slot.
                        nIndex--;
                    }
                }
            }
            
            // ORDER ITEMS WITHIN EACH NETWORK:
            for (int nNetwork = 0; nNetwork < networkCount; nNetwork++)
            {
                // The sort uses the backup clone for connection and execution-order lookups,
                // because the working object no longer holds these items.
                OrderNetwork(networkItems[nNetwork], inputPinIdsToOutputPinIds, ImplementationObject, implObjBackup);
            }

            // ADD ITEMS (ORDERED PER NETWORK) BACK INTO IMPLEMENTATION OBJECT, "networkIndex" by "networkIndex":
            for (int nNetwork = 0; nNetwork < networkCount; nNetwork++)
            {
                foreach (ICFCItem item in networkItems[nNetwork])
                {
                    CFCAddActionService actionAdd = new CFCAddActionService();
                    // Index -1 is passed so every item is added at the end, which keeps the order
                    // built per network and places network 0 first.
                    actionAdd.Initialize(item, -1, false, false);
                    actionAdd.Redo(ImplementationObject);
                }
            }

            // INSERT PAGES (WHICH HAD BEEN REMOVED PRIOR), BACK INTO IMPLEMENTATION OBJECT (AT THE END OF THE DIAGRAM):
            foreach (OrderByDataFlowService.PagePlusIndex page in pages)
            {
                CFCAddActionService actionService_AddPage = new CFCAddActionService();
                actionService_AddPage.Initialize(page.Page, page.Index, false, false);
                actionService_AddPage.Redo(ImplementationObject);
            }

            // FINALLY, CLEAN UP BACKUP IMPLEMENTATION OBJECT:
            implObjBackup.Items.Clear();
            implObjBackup = null;

            return ImplementationObject;
        }

        /// <summary>
        /// Removes every non-page item and reinserts each one at a position chosen from its
        /// coordinates, giving a layout-based order before the data-flow ordering runs.
        /// </summary>
        private void TopologicalSortOfAllElements()
        {
            LList<ICFCItem> elements = new LList<ICFCItem>();

            // 1st milestone: collect all items from current diagram and fill the list:
            for (int nIndex = ImplementationObject.Items.Count - 1; nIndex >= 0; nIndex--)
            {
                ICFCItem item = ImplementationObject.Items[nIndex];
                if (!(item is ICFCPage))
                {
                    // all items except pages are removed from the diagram and added later:
                    CFCRemoveActionService removeAction = new CFCRemoveActionService();
                    removeAction.Initialize(ImplementationObject, new long[] { item.Id }, false, true);
                    removeAction.Redo(ImplementationObject);

                    // manually add item to new owner list, to ensure correct completion:
                    item.OwningList = ImplementationObject.Items;
                    elements.Add(item);
                }
            }
            
            // 2nd milestone: restore elements in a data flow compliant order...
            foreach (ICFCItem item in elements)
            {
                CFCTopologicalInsertActionService insertAction = new CFCTopologicalInsertActionService();
                // A fresh insert service is created for each item because it keeps the chosen
                // index between calls; reusing one would place every item at the first item's
                // position.
                insertAction.Redo(ImplementationObject, item, false, true, SelectedPageIds);
			}
        }

        // Recursively assign network number "nNetworkNumber" per item if the item is referenced from another item contained within the network.
        private void MakeNetwork(ICFCItem item, int nNetworkNumber, LDictionary<long, int> itemIdToNetworkNumber, LDictionary<long, long> inputPinIdsToOutputPinIds, ICFCImplementationObject implObj)
        {
            Debug.Assert(item != null);
            Debug.Assert(itemIdToNetworkNumber != null);

			// Assign network number to the given item:
            itemIdToNetworkNumber[item.Id] = nNetworkNumber;
 
            // Now crawl network of connected items:
            if (item is ICFCElement)
            {
                ICFCElement element = (ICFCElement)item;

				// Crawl along connection at all inputs (if connected):
                for (int input = 0; input < element.Inputs.Count; input++)
                {
                    ICFCElement elementConnectedAtInput = GetElementConnectedAtInput(element, input, inputPinIdsToOutputPinIds, implObj);
                    // Only items still marked -1 are visited, which ends the recursion on cycles
                    // and on elements met again through another path.
                    if (elementConnectedAtInput != null && itemIdToNetworkNumber[elementConnectedAtInput.Id] < 0 /* check whether "elementConnectedAtInput" has already been visited...*/)
                    {
                        MakeNetwork(elementConnectedAtInput, nNetworkNumber, itemIdToNetworkNumber, inputPinIdsToOutputPinIds, implObj);
                    }
                }

                // Crawl along connection at all outputs (if connected):
                for (int output = 0; output < element.Outputs.Count; output++)
                {
                    IEnumerable<ICFCElement> elementsConnectedAtOutput = GetElementsConnectedAtOutput(element, output, inputPinIdsToOutputPinIds, implObj);
                    foreach (ICFCElement elementConnectedAtOutput in elementsConnectedAtOutput)
                    {
                        if (itemIdToNetworkNumber[elementConnectedAtOutput.Id] < 0 /* check whether "elementConnectedAtOutput" has already been visited...*/)
                        {
                            MakeNetwork(elementConnectedAtOutput, nNetworkNumber, itemIdToNetworkNumber, inputPinIdsToOutputPinIds, implObj);
                        }
                    }
                }
            }
        }

        // This is the actual ordering algorithm for data flow oriented CFC programming...
        private void OrderNetwork(LList<ICFCItem> itemList, LDictionary<long, long> inputPinIdsToOutputPinIds, ICFCImplementationObject implObjWork, ICFCImplementationObject implObjBackup)
        {
            Debug.Assert(itemList != null);
            Debug.Assert(implObjWork != null);
            Debug.Assert(implObjBackup != null);

            // (1) Mark all feedback inputs: all feedback inputs will be omitted for topological sorting by subsequent steps...
            LDictionary<long, bool[]> itemIdsToFeedbacks = new LDictionary<long, bool[]>();
			foreach (ICFCItem item in itemList)
            {
				// Feedback flags are computed against the backup, where all connections still
				// exist; they mark the inputs that close a cycle back to the same element.
				FindFeedbacks(item, itemIdsToFeedbacks, inputPinIdsToOutputPinIds, implObjBackup);
            }

            LList<ICFCItem> orderedItems = new LList<ICFCItem>();

            // resect all elements from "itemList" which are:
            //  - no instances of CFCSelectorElement
            //  - and have no execution order ("implObjBackup.GetExecutionOrder(item) < 0")
            // and move them over to 'orderedItems' list as completed elements...
            for (int i = 0; i < itemList.Count; i++)
            {
                ICFCItem item = itemList[i];

                // Non-selector items without an execution order in the backup need no data-flow
                // position, so they are finished at once and placed at the front of the result.
                if (TypeGuidAttribute.FromObject(item).Guid != CFCSelectorElement.TypeGuid && implObjBackup.GetExecutionOrder(item) < 0)
                {
                    itemList.RemoveAt(i);
                    orderedItems.Add(item);
                    i--;
                }
            }
                            
            // remove from "itemList" list: elements which themselves do not lie within any network ("all their inputs are empty"), as they're deemed VAR_GLOBAL element or the like...
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i] is ICFCElement)
                {
                    ICFCElement element = (ICFCElement)itemList[i];
                    
                    bool fHasConnectedInput = false;
                    for (int nInput = 0; nInput < element.Inputs.Count; nInput++)
                    {
                        // The flag becomes true when at least one input is connected; elements
                        // with no connected input at all are finished right away.
                        if (GetElementConnectedAtInput(element, nInput, inputPinIdsToOutputPinIds, implObjBackup) != null)
                        {
                            fHasConnectedInput = true;
                            break;
                        }
                    }
                    
                    if (!fHasConnectedInput)
                    {
                        itemList.RemoveAt(i);
                        orderedItems.Add(element);
                        i--;
                    }
                }
            }

            bool fHasPlacedElement = true;
            // The loop ends when a full pass places nothing, either through the regular rule or
            // through the feedback rule; the elements still left are handled after the loop.
            while (itemList.Count > 0 && fHasPlacedElement)
            {
                // Very 1st Pass:
                // Only collect those elements from "itemList", which are currently last ones in the network
                // (none of its outputs is connected at all (various branches are supported here at this point)),
                // and add them to "orderedItems":
                fHasPlacedElement = false;
                for (int i = 0; i < itemList.Count; i++)
                {
                    if (itemList[i] is ICFCElement)
                    {
                        ICFCElement element = (ICFCElement)itemList[i];
                        
                        bool fHasConnectedOutput = false;
                        // As with the input check, the flag means at least one output is
                        // connected.
                        for (int nOutput = 0; nOutput < element.Outputs.Count; nOutput++)
                        {
                            // If at least one output is connected, then continue checking:
                            if (IsElementConnectedAtOutput(element, nOutput, inputPinIdsToOutputPinIds, implObjBackup))
                            {
                                fHasConnectedOutput = true;
                                break;
                            }
                        }
                        
                        // If no outputs are connected, then these elements are those collected, which are currently last ones in the network:
                        if (!fHasConnectedOutput)
                        {
                            // A box or composer element that is fed by an element carrying an
                            // execution order is held back from this pass and left for the
                            // feedback pass.
                            if ((element is CFCBoxElement) || (element is CFCComposerElement))
                            {
                                bool fHasOrderedInputElement = false;

                                for (int nInput = 0; nInput < element.Inputs.Count; nInput++)
                                {
                                    ICFCElement elemAsInput = GetElementConnectedAtInput(element, nInput, inputPinIdsToOutputPinIds, implObjBackup);
                                    
                                    if (elemAsInput is ICFCItem6 && ((ICFCItem4)elemAsInput).HasExecutionOrder)
                                    {
                                        fHasOrderedInputElement = true;
                                        break;
                                    }
                                }

                                // if fHasOrderedInputElement is true,
                                // then we skip the codeblock afterwards and go to the next element in this loop...
                                if (fHasOrderedInputElement)
                                {
                                    continue;
                                }
                            }

                            // Check: does an item have at least one reference to which there is no order assigned, yet?:
                            bool fAllInputsOrdered = true;
                            for (int nInput = 0; nInput < element.Inputs.Count; nInput++)
                            {
                                ICFCElement elemInput = GetElementConnectedAtInput(element, nInput, inputPinIdsToOutputPinIds, implObjBackup);
                                // IndexOf compares references, so an element found through the
                                // backup only counts as placed if it is the same object that is
                                // stored in the list.
                                if (elemInput != null && orderedItems.IndexOf(elemInput) < 0)
                                {
                                    fAllInputsOrdered = false;
                                    break;
                                }
                            }
                            
                            // Yeah, append element to list of ordered items (bottom-to-top):
                            if (fAllInputsOrdered)
                            {
                                fHasPlacedElement = true;
                                itemList.RemoveAt(i);
                                orderedItems.Add(element);
                                i--;
                                // Only one element is placed per pass, after which the scan
                                // restarts, because that placement can make other elements
                                // eligible.
                                break;
                            }
                        }
                    }
                }
                              
                // Next Pass:
                // Deal with feedbacks now that all regular elements were processed:
                if (fHasPlacedElement == false)
                {
                    ICFCElement7 elemFeedback = null;
                    int nFeedbackStartIndex = -1;
                    bool hasFoundFeedbackStartItem = false;
                    for (int i = 0; i < itemList.Count; i++)
                    {
                        if (itemList[i] is ICFCElement7)
                        {
                            // (1) First, try to locate the actual item which is feedback output. Start:
                            ICFCElement7 element = (ICFCElement7)itemList[i];
                            bool[] elemFeedbacks = itemIdsToFeedbacks[element.Id];
                            LHashSet<long> feedbackAffectedItems = null;

                            // Find out whether current "element" is within a feedback:
                            if (elemFeedbacks != null)
                            {
                                if (elemFeedbacks.Any(p => p == true))
                                {
                                    // The feedback start is searched for only once per pass; after
                                    // that, element is switched to that start and its index is
                                    // remembered, because the removal must target the start and
                                    // not position i.
                                    if (IsWithinFeedback(element, implObjBackup, inputPinIdsToOutputPinIds, out feedbackAffectedItems) && !hasFoundFeedbackStartItem)
                                    {
                                        elemFeedback = itemList.FirstOrDefault(p => (p is ICFCElement7) && 
                                            ((ICFCElement7)p).IsFeedbackStart && 
                                            feedbackAffectedItems.Any(feedbackItem => feedbackItem == p.Id)) as ICFCElement7;

                                        if (elemFeedback != null)
                                        {
                                            nFeedbackStartIndex = itemList.IndexOf(elemFeedback);
                                            element = elemFeedback;
                                            hasFoundFeedbackStartItem = true;
                                            elemFeedbacks = itemIdsToFeedbacks[element.Id];
                                        }
                                    }
                                }
                            }

                            // (2) Now, check whether all dependant inputs of "element" are already completed:
                            bool isItemDistinctFeedbackStart = ((elemFeedback != null) && (element == elemFeedback));
                            
                            bool fHasNoOutputConnected = true;
                            for (int nOutput = 0; nOutput < element.Outputs.Count; nOutput++)
                            {
                                if (IsElementConnectedAtOutput(element, nOutput, inputPinIdsToOutputPinIds, implObjBackup))
                                {
                                    fHasNoOutputConnected = false;
                                    break;
                                }
                            }
                            
                            // Once a feedback start has been found, reaching an element with no
                            // connected output stops the pass.
                            if (fHasNoOutputConnected && hasFoundFeedbackStartItem)
                            {
                                break;
                            }

                            if (fHasNoOutputConnected == false)
                            {
                                bool fAllDependentInputsAreCompleted = true;
                                for (int nInput = 0; nInput < element.Inputs.Count; nInput++)
                                {
                                    // Check whether dependant input is completed or not (for feedbacked arguments: are skipped, so they're not taken into account)...
                                    if (elemFeedbacks == null || (nInput <= elemFeedbacks.Length - 1 && elemFeedbacks[nInput] == false))
                                    {
                                        ICFCElement elemInput = GetElementConnectedAtInput(element, nInput, inputPinIdsToOutputPinIds, implObjBackup);
                                        if (elemInput != null && orderedItems.IndexOf(elemInput) < 0 && !isItemDistinctFeedbackStart)
                                        {
                                            fAllDependentInputsAreCompleted = false;
                                        }
                                    }

                                    // Ok, then also check all assigned feedbacks (inputs): is the element leftmost within its network?:
                                    if (elemFeedbacks != null && elemFeedbacks[nInput] == true && !IsLeftMostElement(element, itemList) && !isItemDistinctFeedbackStart)
                                    {
                                        fAllDependentInputsAreCompleted = false;
                                    }
                                }
                                
                                if (fAllDependentInputsAreCompleted == true)
                                {
                                    fHasPlacedElement = true;
                                    itemList.RemoveAt(isItemDistinctFeedbackStart ? nFeedbackStartIndex : i);
                                    orderedItems.Add(element);
                                    i--;
                                    
                                    // Without a found feedback start, one placement ends the pass
                                    // so the regular sink rule runs again; after a start has been
                                    // found, the scan goes on and may place more elements in the
                                    // same pass.
                                    if (hasFoundFeedbackStartItem == false) // no feedback has been completed, yet -> in this case also stop going the rest of the ordering algorithm,
                                                                            // as analogous arguments like above have to be reevaluated for further items of "itemList"...
                                    {
                                        break;
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            
            // ADD REMAINING ELEMENTS (if any) TO OUTPUT VECTOR, IN CASE THERE ARE STILL ELEMENTS LEFT AND NO LONGER THEIR CONVENTIONAL SORT ORDER CAN BE FOLLOWED.
            //  ATTENTION: In this case, we have structures in the diagram which cannot be formalized in terms of conventional data flow based program
            //             design any more ("you may try to restructure/rotate elements, delete or add feedbacks, references or calls, or the like").
            while (itemList.Count > 0)
            {
                ICFCItem excludedItem = itemList[0];
                itemList.RemoveAt(0);
                orderedItems.Add(excludedItem);
            }

            Debug.Assert(itemList.Count == 0);

            // add sorted items back to the caller:
            foreach (ICFCItem sortedItem in orderedItems)
            {
                itemList.Add(sortedItem);
            }
        }
       
        /// <summary>
        /// Determines whether a given 'CFCElement' is the leftmost element or not.
        /// </summary>
        /// <param name="element">Element to evaluate in terms of <see cref="IsLeftMostElement"/>.</param>
        /// <param name="itemList"><see cref="LList{ICFCElement}"/> list to work with.</param>
        /// <returns>Returns 'true' if "item is leftmost one within itemList", otherwise returns 'false'...</returns>
        private static bool IsLeftMostElement(ICFCElement element, LList<ICFCItem> itemList)
        {
            int minDistance = int.MaxValue;
            
            foreach (ICFCElement item in itemList.OfType<ICFCElement>())
            {
                if (element.Id != item.Id)
                {
                    minDistance = Math.Min(item.Bounds.Left, minDistance);
                }
            }

            // Ties count as leftmost; with no other elements in the list, minDistance stays
            // int.MaxValue and the result is true.
            return (element.Bounds.Left <= minDistance);
        }
        
        /// <summary>
        /// Gets element, which has a connection at the specified input.
        /// </summary>
        /// <param name="element">The element to retrieve the input from.</param>
        /// <param name="nInput">The index of the input.</param>
        /// <param name="inputPinIdsToOutputPinIds">A dictionary mapping pin IDs per implementation object.</param>
        /// <param name="implObj">The implementation object, owning the input to locate.</param>
        /// <returns>Returns the element connected at specified input, otherwise returns null.</returns>
        private static ICFCElement GetElementConnectedAtInput(ICFCElement element, int nInput, IDictionary<long, long> inputPinIdsToOutputPinIds, ICFCImplementationObject implObj)
        {
            Debug.Assert(element != null);
            Debug.Assert(nInput >= 0);
            Debug.Assert(nInput < element.Inputs.Count);
            Debug.Assert(inputPinIdsToOutputPinIds != null);
            Debug.Assert(implObj != null);
            
            // locate pin at current input:
            ICFCPin inputPin = element.Inputs[nInput] as ICFCPin;
            if (inputPin == null)
            {
                return null;
            }

            // locate output pin feeding current input:
            long outputPinId;
            // An input with no entry in the map is unconnected.
            if (!inputPinIdsToOutputPinIds.TryGetValue(inputPin.Id, out outputPinId))
            {
                return null;
            }

            // locate output pin in (local or global) implementation object:
            ICFCPin outputPin = implObj.Find(outputPinId) as ICFCPin;
            if (outputPin == null || outputPin.OwningList == null)
            {
                return null;
            }

            // locate owner of output pin; note that we may deal with a connection mark pair here:
            if (TypeGuidAttribute.FromObject(outputPin.OwningList.Owner).Guid == CFCSinkConnectionMark.TypeGuid)
            {
                // This assumes the first text of a connection mark holds its keyword.
                string keyword = ((ICFCText)(outputPin.OwningList.Owner as ICFCElement).Texts[0]).Text;
                bool fSourceFound;
                ICFCElement sourceCM = ServiceUtils.GetSourceConnectionMark(implObj, keyword, null, out fSourceFound);
                if (sourceCM != null && sourceCM != element)
                {
                    return GetElementConnectedAtInput(sourceCM, 0, inputPinIdsToOutputPinIds, implObj);
                }
                return null;
            }

            // ok, a regular element has been found at input:
            return outputPin.OwningList.Owner as ICFCElement;
        }

        /// <summary>
        /// Gets all elements, which have connections at the specified output.
        /// </summary>
        /// <param name="element">The element to retrieve the outputs from.</param>
        /// <param name="nOutput">The index of the output.</param>
        /// <param name="inputPinIdsToOutputPinIds">A dictionary mapping pin IDs per implementation object.</param>
        /// <param name="implObj">The implementation object, owning the output to locate.</param>
        /// <returns>A list of connected elements, otherwise an empty one...</returns>
        private static IEnumerable<ICFCElement> GetElementsConnectedAtOutput(ICFCElement element, int nOutput, LDictionary<long, long> inputPinIdsToOutputPinIds, ICFCImplementationObject implObj)
        {
            Debug.Assert(element != null);
            Debug.Assert(nOutput >= 0);
            Debug.Assert(nOutput < element.Outputs.Count);
            Debug.Assert(inputPinIdsToOutputPinIds != null);
            Debug.Assert(implObj != null);

            LList<ICFCElement> outputElements = new LList<ICFCElement>();
            
            // retrieve output pin:
            ICFCPin outputPin = element.Outputs[nOutput] as ICFCPin;
            if (outputPin != null)
            {
                // look up all pins connected to current output pin:
                foreach (KeyValuePair<long, long> localPin in inputPinIdsToOutputPinIds)
                {
                    long localPinId = localPin.Key;

                    // check all other input pin ids if they're connected to the current pin (determined by checking the pin's ids):
                    if (localPin.Value == outputPin.Id)
                    {
                        // locate input pin in (local or global) implementation object:
                        ICFCPin inputPin = implObj.Find(localPinId) as ICFCPin;

                        // ok, locate owner of input pin; note that we may have to deal with a connection mark pair here:
                        if (inputPin != null && inputPin.OwningList != null && inputPin.OwningList.Owner is ICFCElement)
                        {
                            // A source mark is followed to every sink mark with the same keyword,
                            // and each sink's output 0 is resolved recursively, so one output can
                            // reach several consumers.
                            if (TypeGuidAttribute.FromObject(inputPin.OwningList.Owner).Guid == CFCSourceConnectionMark.TypeGuid)
                            {
                                string keyword = ((ICFCText)(inputPin.OwningList.Owner as ICFCElement).Texts[0]).Text;
                                IEnumerable<ICFCItem> sinkCMList = ServiceUtils.GetSinkConnectionMarks(implObj, keyword);
                                if (sinkCMList != null)
                                {
                                    foreach (ICFCItem sinkCM in sinkCMList)
                                    {
                                        if (sinkCM != element)
                                        {
                                            outputElements.AddRange(GetElementsConnectedAtOutput(sinkCM as ICFCElement, 0, inputPinIdsToOutputPinIds, implObj));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                outputElements.Add(inputPin.OwningList.Owner as ICFCElement /* append "regular" element located at input pin... */);
                            }
                        }
                    }
                }
            }
            return outputElements;
        }
        
        /// <summary>
        /// Check if an element is connected at its specified output.
        /// </summary>
        /// <param name="element">The element to check.</param>
        /// <param name="nOutput">The output to check.</param>
        /// <param name="inputPinIdsToOutputPinIds">A dictionary mapping pin IDs per implementation object.</param>
        /// <param name="implObj">The implementation object, owning the output to check for its connection.</param>
        /// <returns>Returns true if connected or false if not connected.</returns>
        private static bool IsElementConnectedAtOutput(ICFCElement element, int nOutput, LDictionary<long, long> inputPinIdsToOutputPinIds, ICFCImplementationObject implObj)
        {
            Debug.Assert(element != null);
            Debug.Assert(nOutput >= 0);
            Debug.Assert(nOutput < element.Outputs.Count);
            Debug.Assert(inputPinIdsToOutputPinIds != null);
            Debug.Assert(implObj != null);
            
            // retrieve output pin:
            ICFCPin outputPin = element.Outputs[nOutput] as ICFCPin;
            if (outputPin != null)
            {
                // look up all pins connected to current output pin:
                foreach (KeyValuePair<long, long> localPin in inputPinIdsToOutputPinIds)
                {
                    long localPinId = localPin.Key;

                    // check all other input pin ids if they're connected to the current pin (determined by checking the pin's ids):
                    if (localPin.Value == outputPin.Id)
                    {
                        // locate input pin in (local or global) implementation object:
                        ICFCPin inputPin = implObj.Find(localPinId) as ICFCPin;

                        // ok, check owner of input pin:
                        if (inputPin != null && inputPin.OwningList != null && inputPin.OwningList.Owner is ICFCElement)
                        {
                            // A connection mark always has output connection, so return 'true' in this case as well...
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///  Collects feedback inputs for a given item into <code>itemIdsToFeedbacks</code>.
        ///  Only the top level item is checked in this run. Recursion has to be performed by the caller.
        /// </summary>
        /// <param name="item">The item to crawl for feedbacks.</param>
        /// <param name="itemIdsToFeedbacks">Dictionary indexed by item ids with all boolean feedback inputs for this item.</param>
        /// <param name="inputPinIdsToOutputPinIds">A dictionary mapping pin IDs per implementation object.</param>
        /// <param name="implObj">The implementation object, owning the input to begin the crawling.</param>
        private static void FindFeedbacks(ICFCItem item, LDictionary<long, bool[]> itemIdsToFeedbacks, LDictionary<long, long> inputPinIdsToOutputPinIds, ICFCImplementationObject implObj)
        {
            Debug.Assert(item != null);
            Debug.Assert(itemIdsToFeedbacks != null);
            
            if (item is ICFCElement)
            {
                ICFCElement element = (ICFCElement)item;

                bool[] feedbacks = new bool[element.Inputs.Count];
                // The flag array is stored before the inputs are crawled, so HasFeedback can read
                // the flags of this element that are already set while it checks the remaining
                // inputs.
                itemIdsToFeedbacks[element.Id] = feedbacks;
            
                for (int nInput = 0; nInput < element.Inputs.Count; nInput++)
                {
                    // Reset for each branch:
                    LHashSet<long> itemIdsAlreadyInUse = new LHashSet<long>();

                    ICFCElement elem = GetElementConnectedAtInput(element, nInput, inputPinIdsToOutputPinIds, implObj);

                    if (elem != null && HasFeedback(elem, element, itemIdsAlreadyInUse, itemIdsToFeedbacks, inputPinIdsToOutputPinIds, implObj))
                    {
                        feedbacks[nInput] = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Determines wether a given item refers to another in a cyclic manner. 
        /// </summary>
        /// <param name="elementThis">The source item to start crawling.</param>
        /// <param name="elementThat">The destination item to determine a feedback for.</param>
        /// <param name="itemIdsAlreadyInUse">List of items already visited.</param>
        /// <param name="itemIdsToFeedbacks">Dictionary indexed by item ids with all boolean feedback inputs for this item.</param>
        /// <param name="inputPinIdsToOutputPinIds">A dictionary mapping pin IDs per implementation object.</param>
        /// <param name="implObj">The implementation object, owning the input to begin the crawling.</param>
        /// <returns>Returns true if the elements refer to each other or false if not.</returns>
        private static bool HasFeedback(
            ICFCElement elementThis,
            ICFCElement elementThat,
            ISet<long> itemIdsAlreadyInUse, // stores items already visited
            LDictionary<long, bool[]> itemIdsToFeedbacks, // "this" holds 'true' values for all inputs known as input feedbacks
            IDictionary<long, long> inputPinIdsToOutputPinIds,
            ICFCImplementationObject implObj)
        {
            Debug.Assert(elementThis != null);
            Debug.Assert(elementThat != null);
            Debug.Assert(itemIdsAlreadyInUse != null);
            Debug.Assert(itemIdsToFeedbacks != null);
            
            // Skip re-evaluating subsidiaries already seen...
            if (itemIdsAlreadyInUse.Contains(elementThis.Id))
            {
                return false;
            }
            // The element is marked visited before the identity check, so the target's own id also
            // ends up in the set; IsWithinFeedback relies on this to report the affected items.
            itemIdsAlreadyInUse.Add(elementThis.Id);

            // We found a cross reference:
            if (elementThis.Id == elementThat.Id)
            {
                return true;
            }
            
            var hasFeedbackBetweenInputs = false;
            
            for (int nInput = 0; nInput < elementThis.Inputs.Count; nInput++)
            {
                bool[] feedbacksThis;
                itemIdsToFeedbacks.TryGetValue(elementThis.Id, out feedbacksThis);

                // Skip assigned feedback inputs, as they're known as cyclic references, as well...
                if (feedbacksThis == null || feedbacksThis[nInput] == false)
                {
                    ICFCElement elemInput = GetElementConnectedAtInput(elementThis, nInput, inputPinIdsToOutputPinIds, implObj);

                    // The loop does not stop at the first hit; it keeps going so that every
                    // upstream element is added to the visited set.
                    if (elemInput != null && HasFeedback(elemInput, elementThat, itemIdsAlreadyInUse, itemIdsToFeedbacks, inputPinIdsToOutputPinIds, implObj))
                    {
                        hasFeedbackBetweenInputs = true;
                    }
                }
            }
            return hasFeedbackBetweenInputs;
        }
                
        /// <summary>
        /// Determines wether the execution orders of 2 implementation objects are equal or not.
        /// </summary>
        /// <param name="firstImplementation">The first implementation object.</param>
        /// <param name="secondImplementation">The second implementation object.</param>
        /// <returns>Returns <code>true</code> if both objects have the same execution orders for the according elements, otherwise <code>false</code>.</returns>
        public bool ExecutionOrdersAreEqual(ICFCImplementationObject firstImplementation, ICFCImplementationObject secondImplementation)
        {
            if (firstImplementation == null)
            {
                throw new ArgumentNullException("firstImplementation");
            }

            if (secondImplementation == null)
            {
                throw new ArgumentNullException("secondImplementation");
            }

            return Common.ExecutionOrdersAreEqual(firstImplementation, secondImplementation);
        }

        /// <summary>
        /// Determines whether a given CFCElement is within a feedback (up to a certain extent).
        /// </summary>
        /// <param name="element">Element to check for feedback containment for.</param>
        /// <param name="impl">Implementation object.</param>
        /// <param name="inputPinIdsToOutputPinIds">A dictionary mapping pin IDs per implementation object.</param>
        /// <param name="feedbackAffectedItems">Out parameter: hashset containing all items affected by the found feedback if any.</param>
        /// <returns>Returns true or false based upon wether the element is within a feedback or not.</returns>
        private bool IsWithinFeedback(
            ICFCElement element, 
            ICFCImplementationObject impl, 
            IDictionary<long, long> inputPinIdsToOutputPinIds,
            out LHashSet<long> feedbackAffectedItems)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            LDictionary<long, bool[]> itemIdsToFeedbacks = new LDictionary<long, bool[]>();

            bool[] feedbacks = new bool[element.Inputs.Count];
            itemIdsToFeedbacks[element.Id] = feedbacks;

            // The visited set of HasFeedback is used directly as the list of affected items; it is
            // shared across all inputs and cleared when no cycle is found.
            feedbackAffectedItems = new LHashSet<long>();
            
            bool hasFeedbackBetweenInputsOutputs = false;
            for (int i = 0; i < element.Inputs.Count; i++)
            {
                ICFCElement elem = GetElementConnectedAtInput(element, i, inputPinIdsToOutputPinIds, impl);

                if (elem != null && HasFeedback(elem, element, feedbackAffectedItems, itemIdsToFeedbacks, inputPinIdsToOutputPinIds, impl))
                {
                    hasFeedbackBetweenInputsOutputs = true;
                }
            }
            
            if (!hasFeedbackBetweenInputsOutputs)
            {
                feedbackAffectedItems.Clear();
            }

            return hasFeedbackBetweenInputsOutputs;
        }
        
        /// <summary>
        /// Determines whether or not a given element is within a feedback (up to a certain extent) from the view point of the currently initialized implementation object.
        /// </summary>
        /// <param name="element">Element to check for feedback containment for.</param>
        /// <param name="feedbackAffectedItems">Out parameter: Hash set containing all items affected by a found feedback if any.</param>
        /// <returns>Returns Returns true or false based upon whether the element is within a feedback or not.</returns>
        public bool IsWithinFeedback(ICFCElement element, out IEnumerable<long> feedbackAffectedItems)
        {
            LDictionary<long, long> inputPinIdsToOutputPinIds = new LDictionary<long, long>();
            foreach (ICFCConnection connection in ImplementationObject.Items.OfType<ICFCConnection>())
            {
                var source = connection.SourcePin;
                var destination = connection.DestinationPin;
                if (source != null && destination != null)
                {
                    inputPinIdsToOutputPinIds[destination.Id] = source.Id;
                }
            }

            LHashSet<long> affectedItems;
            var result = IsWithinFeedback(element, ImplementationObject, inputPinIdsToOutputPinIds, out affectedItems);
            feedbackAffectedItems = affectedItems;
            return result;
        }
        #endregion
    }
}
