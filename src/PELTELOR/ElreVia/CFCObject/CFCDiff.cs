/*
 * Compares a left and a right CFC implementation object and exposes the result as a flat list of
 * diff rows, where a row's position is its virtual line number. Calculate builds the rows lazily
 * from several diff-engine passes. It first compares execution-ordered elements by type, per page
 * when both sides are page-oriented. It then adds page titles, the elements feeding inputs and the
 * remaining unordered elements, and finally makes shadow clones and counts. Callers set an accept
 * state per row, and the virtual-item getters use it to choose which side's item a row shows and
 * to set modification flags on that item. Those getters also fill the id-to-row maps that the id
 * lookup methods read.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
    /// <summary>
    /// Rows, accept states and the row-to-page and id-to-row maps are all indexed by the same row
    /// position; Initialize must run first, and the row list and accept array stay null until
    /// Calculate fills them.
    /// </summary>
    [TypeGuid("{66E710C5-E5A3-4740-8031-BE5CB9AF583B}")]
    public class CFCDiff : ICFCDiff
    {
        /// <summary>
        /// The two compared sides; Initialize rejects null for either, and
        /// ReplaceImplementationObject can swap them later without recomputing rows.
        /// </summary>
        private ICFCImplementationObject _implObjLeft;
        private ICFCImplementationObject _implObjRight;

        /// <summary>
        /// Options passed unchanged to every engine comparison; _bOpposeChanges also switches
        /// shadow-item cloning on.
        /// </summary>
        private bool _bIgnoreWhitespace, _bIgnoreComments, _bOpposeChanges;

        /// <summary>
        /// Rows in the order the passes of Calculate append them; every other per-row structure
        /// uses a row's index here as its key.
        /// </summary>
        private LList<IDiffItem> _diffItems;

        /// <summary>
        /// Accept state per row, parallel to _diffItems; sized to the row count at the end of
        /// Calculate and null before.
        /// </summary>
        private AcceptState[] _acceptStates;

        /// <summary>
        /// Statistics of the last Calculate; Equal rows add to none of the three.
        /// </summary>
        private int _nAdditionsCount, _nDeletionsCount, _nChangesCount;

        /// <summary>
        /// Item id to the first row showing that item in the left or right view; filled by the
        /// virtual object getters and edited by the id methods.
        /// </summary>
        private LDictionary<long, int> _dictIdToIndexLeft;
        private LDictionary<long, int> _dictIdToIndexRight;
        /// <summary>
        /// Row index to the id of the left page the row belongs to; only written in page-oriented
        /// mode, and only where a left page exists at that position.
        /// </summary>
        private LDictionary<int, long> _dictIndexToPage;

        /// <summary>
        /// Created in Calculate over both sides; ExecutionOrderChanged and the virtual-item getters
        /// depend on it.
        /// </summary>
        private ICFCItemComparer _cfcDiffComparer;

        /// <summary>
        /// Raised once per clone of a one-sided item, and only when opposing changes is enabled.
        /// </summary>
        public event EventHandler<ShadowItemEventArgs> ShadowItemCreated;

        /// <summary>
        /// Sets up the diff for two given implementation objects.
        /// </summary>
        public void Initialize(ICFCImplementationObject implObjLeft, ICFCImplementationObject implObjRight, bool bIgnoreWhitespace, bool bIgnoreComments, bool bOpposeChanges)
        {
            if (implObjLeft == null)
            {
                throw new ArgumentNullException("implObjLeft");
            }
            if (implObjRight == null)
            {
                throw new ArgumentNullException("implObjRight");
            }
            // Fresh id maps drop any earlier id mapping, but _diffItems and _acceptStates are not
            // reset, so a Calculate that already completed will not run again.
            _implObjLeft = implObjLeft;
            _implObjRight = implObjRight;
            _bIgnoreWhitespace = bIgnoreWhitespace;
            _bIgnoreComments = bIgnoreComments;
            _bOpposeChanges = bOpposeChanges;
            _dictIdToIndexLeft = new LDictionary<long, int>();
            _dictIdToIndexRight = new LDictionary<long, int>();
            _dictIndexToPage = new LDictionary<int, long>();
        }

        /// <summary>
        /// Runs subscribers synchronously; with none attached the clone is simply dropped.
        /// </summary>
        protected virtual void OnShadowItemCreated(ShadowItemEventArgs e)
        {
            if (ShadowItemCreated != null)
            {
                ShadowItemCreated(this, e);
            }
        }

        /// <summary>
        /// Reads the row directly, so Calculate must have run, for instance through
        /// VirtualItemCount or a virtual-item getter.
        /// </summary>
        public DiffState GetDiffState(int nVirtualLine)
        {
            return _diffItems[nVirtualLine].DiffState;
        }

        public AcceptState GetAcceptState(int nVirtualLine)
        {
            return _acceptStates[nVirtualLine];
        }

        /// <summary>
        /// Stores the state for one row and, in page-oriented mode, propagates it to the page's own
        /// row once every non-Equal row of that page holds the same state. Example: page rows 4, 5
        /// and 6 with row 5 Equal; accepting 4 leaves 6 pending, so nothing propagates, and
        /// accepting 6 then marks the page row and the page found by id in newImpl as accepted.
        /// </summary>
        public void SetAcceptState(int index, AcceptState acceptState, ICFCImplementationObject newImpl)
        {
            long nPageId;
            var diffItem = _diffItems[index];
            _acceptStates[index] = acceptState;
            
            if (_dictIndexToPage.ContainsKey(index) && IsPageFullyAccepted(index, acceptState, out nPageId))
            {
                // The page row is the first row whose left item is the page with this id; a page
                // present only on the right has no such row, so nothing more happens.
                IDiffItem diffPageItem = _diffItems.FirstOrDefault(p => p.LeftItem is ICFCPage && ((ICFCPage)p.LeftItem).Id == nPageId);
                if (diffPageItem != null)
                {
                    int nPageIndex = _diffItems.IndexOf(diffPageItem);
                    _acceptStates[nPageIndex] = acceptState;

                    // Marks the items of the page row as the left view shows them; for a page on
                    // the left alone that is none, so the page is taken by its id below.
                    this.GetVirtualLeftItem(nPageIndex);
                    // The page must exist in newImpl under the same id and carry modification
                    // flags, as the result is used as ICFCModification directly.
                    ICFCItem newPageItem = newImpl.Find(nPageId);

                    ModificationsClearerVisitor.ClearModification(newPageItem as ICFCModification);
                    (newPageItem as ICFCModification).Accepted = true;
                }
            }
        }

        /// <summary>
        /// LeftOnly rows count as additions, RightOnly rows as deletions and Different rows as
        /// changes.
        /// </summary>
        public int Additions
        {
            get { return _nAdditionsCount; }
        }

        public int Deletions
        {
            get { return _nDeletionsCount; }
        }

        public int Changes
        {
            get { return _nChangesCount; }
        }

        // donsn't check for different versions of impl (e.g. V4 and V2)
        private bool IsPageOriented(ICFCImplementationObject impl)
        {
            // An implementation counts as page-oriented only when its TypeGuid attribute equals
            // the page-oriented type's guid exactly.
            if (TypeGuidAttribute.FromObject(impl).Guid == new Guid(PageOrientedCFCImplementationObject.TypeGuid))
                return true;

            return false;
        }

        public bool ExecutionOrderChanged(ICFCElement leftElement, ICFCElement rightElement)
        {
            // Uses the same whitespace and comment options as the row diffs and passes false as
            // the last argument.
            return _cfcDiffComparer.OnlyExecutionOrderChanged(leftElement, rightElement, _bIgnoreWhitespace, _bIgnoreComments, false);
        }

        /// <summary>
        /// The order of passes matters, because later passes read rows from earlier ones. The
        /// unordered-element pass skips items already in a row, page title checks scan the exec
        /// rows, and the input pass walks only the first nExecCount rows.
        /// </summary>
        public void Calculate()
        {
            // Work is skipped only once both the rows and the accept array exist; if no diff
            // engine is returned, the accept array stays null and the next call starts over.
            if (_diffItems != null && _acceptStates != null)
                return;



            // Both sides must be page-oriented to take the per-page path; a mixed pair compares
            // the whole objects.
            bool bIsPageOriented = IsPageOriented(_implObjLeft) && IsPageOriented(_implObjRight);

            // compare

            _dictIndexToPage = new LDictionary<int, long>();

            ReadOnlyCollection<ICFCItem> separatedLeft = null;
            ReadOnlyCollection<ICFCItem> separatedRight = null;

            // If the engine is null, the row list stays empty and nothing below runs.
            IDiffEngine3 diffEngine = APEnvironment.CreateDiffEngine();
            
            _cfcDiffComparer = new CFCItemComparer();
            _cfcDiffComparer.Initialize(_implObjLeft, _implObjRight);

            _diffItems = new LList<IDiffItem>();

            if (diffEngine != null && _cfcDiffComparer != null)
            {
                // diff for elements with execution order

                if (bIsPageOriented == false)
                {
                    // One engine pass per execution-ordered element type, so rows come grouped by
                    // type, each group in execution order from SeparateItems.
                    foreach (var guid in Common.EXECUTIONORDER_ELEMENT_GUIDS)
                    {
                        // get ordered items
                        separatedLeft = SeparateItems(_implObjLeft, guid);
                        separatedRight = SeparateItems(_implObjRight, guid);


                        _diffItems.AddRange(diffEngine.Compare(separatedLeft, separatedRight, _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges));
                    }
                }
                else
                {
                    var pagesLeft = _implObjLeft.Items.OfType<ICFCPage>().ToArray();
                    var pagesRight = _implObjRight.Items.OfType<ICFCPage>().ToArray();

                    // Pages are walked up to the larger count so that unmatched pages are still
                    // compared against an empty list. Example: 3 left and 2 right pages give i =
                    // 0, 1, 2, with an empty right list at i = 2.
                    int nMaxCount = Math.Max(pagesLeft.Count(), pagesRight.Count());

                    // get diff for pages
                    _diffItems.AddRange(diffEngine.Compare(pagesLeft, pagesRight, _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges));

                    for (int i = 0; i < nMaxCount; i++)
                    {
                        foreach (var guid in Common.EXECUTIONORDER_ELEMENT_GUIDS)
                        {
                            // The page-aware overload puts the page itself first in every per-type
                            // list.
                            if (i < pagesLeft.Count())
                                separatedLeft = SeparateItems(_implObjLeft, pagesLeft[i], guid);
                            if (i < pagesRight.Count())
                                separatedRight = SeparateItems(_implObjRight, pagesRight[i], guid);

                            // A side without a page at this index is compared as an empty list,
                            // which makes all the other side's items one-sided.
                            if (separatedLeft == null)
                                separatedLeft = (new List<ICFCItem>()).AsReadOnly();
                            if (separatedRight == null)
                                separatedRight = (new List<ICFCItem>()).AsReadOnly();

                            var diffItems = diffEngine.Compare(separatedLeft, separatedRight, _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges);

                            _diffItems.AddRange(diffItems);
                            // Rows of page i are mapped to left page i's id; when only the right
                            // has a page at i, its rows get no entry and the input pass later
                            // skips them.
                            foreach (var diffItem in diffItems)
                            {
                                if (i < pagesLeft.Length)
                                    _dictIndexToPage[_diffItems.IndexOf(diffItem)] = pagesLeft[i].Id;
                            }

                            // Reset so that the next type, or next index, does not reuse a list
                            // from the previous page.
                            separatedRight = null;
                            separatedLeft = null;
                        }
                    }
                }

                // Row count after the execution-order passes; the input pass walks only these
                // rows, and rows it appends itself are followed by its recursion instead.
                int nExecCount = _diffItems.Count;

                // Title rows are gathered here and appended after the loop, so _diffItems is not
                // changed while the query over it is being enumerated.
                LDictionary<IDiffItem, long> pageTitlesToAdd = new LDictionary<IDiffItem,long>();

                // compare pages differently
                foreach (var item in _diffItems.Where(diff => diff.LeftItem != null && diff.LeftItem is ICFCPage && diff.RightItem != null && diff.RightItem is ICFCPage))
                {
                    bool bModify = false;
                    ICFCPage pageLeft = item.LeftItem as ICFCPage;
                    ICFCPage pageRight = item.RightItem as ICFCPage;

                    // Only pages the engine already found Equal are examined further; one-sided or
                    // differing pages get no title rows and no flag.
                    if (item.DiffState == DiffState.Equal)
                    {
                        // description
                        IDiffItem descriptionDiff = diffEngine.CompareObject(pageLeft.Description, pageRight.Description, _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges);
                        // A differing description alone is enough to flag the page; its row is
                        // kept for appending either way.
                        bModify = descriptionDiff.DiffState != DiffState.Equal;
                        pageTitlesToAdd[descriptionDiff] = pageLeft.Id;
                        
                        // name
                        IDiffItem nameDiff = diffEngine.CompareObject(pageLeft.Name, pageRight.Name, _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges);
                        if (!bModify && nameDiff.DiffState != DiffState.Equal)
                        {
                            bModify = true;
                        }
                        pageTitlesToAdd[nameDiff] = pageLeft.Id;
                    }

                    // page content
                    if (item.DiffState == DiffState.Equal)
                    {
                        // Page contents are diffed only to detect a difference; those rows are not
                        // stored.
                        var leftPageElements = Common.GetPageElements(_implObjLeft, pageLeft);
                        var rightPageElements = Common.GetPageElements(_implObjRight, pageRight);

                        if (diffEngine.Compare(leftPageElements.ToList(), rightPageElements.ToList(), _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges).Any(p => p.DiffState != DiffState.Equal)
                            && !bModify)
                        {
                            bModify = true;
                        }
                    }

                    // Marks the left page Changed when its title or contents differ even though
                    // the page row itself compared Equal.
                    if (bModify)
                    {
                        (pageLeft as ICFCModification).Changed = true;
                    }
                }

                // add page-title items
                if (pageTitlesToAdd.Count > 0)
                {
                    // Each title row is mapped to its page, so IsPageFullyAccepted weighs it
                    // together with the page's element rows.
                    foreach (var kvp in pageTitlesToAdd)
                    {
                        _diffItems.Add(kvp.Key);
                        _dictIndexToPage[_diffItems.IndexOf(kvp.Key)] = kvp.Value;
                    }
                }

                // input elements, paired through the inputs of the execution-order rows
                for (int i = 0; i < nExecCount; i++)
                    if (!bIsPageOriented || _dictIndexToPage.ContainsKey(i))
                        CompareInputs(diffEngine, _cfcDiffComparer, _diffItems[i], bIsPageOriented);

                // diff for elements without execution order (boxes, jumps, input-assistant and shared variables, comments)

                LList<ICFCElement> leftElements = new LList<ICFCElement>();
                // Only items not yet in any row and without execution order are collected, so
                // elements covered by the exec passes or the input pass are not compared twice.
                LList<ICFCElement> rightElements = new LList<ICFCElement>();

                if (bIsPageOriented == false)
                {

                    leftElements.AddRange(_implObjLeft.Items.OfType<ICFCElement>().Where(p =>
                        !_diffItems.Any(t => t.LeftItem is ICFCElement && t.LeftItem == p) &&
                        p is ICFCItem4 && !((ICFCItem4)p).HasExecutionOrder
                        && p != null));

                    rightElements.AddRange(_implObjRight.Items.OfType<ICFCElement>().Where(p =>
                        !_diffItems.Any(t => t.RightItem is ICFCElement && t.RightItem == p) &&
                        p is ICFCItem4 && !((ICFCItem4)p).HasExecutionOrder
                        && p != null));

                    _diffItems.AddRange(diffEngine.Compare(leftElements, rightElements, _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges));
                }
                else
                {
                    var pagesLeft = _implObjLeft.Items.OfType<ICFCPage>().ToArray();
                    var pagesRight = _implObjRight.Items.OfType<ICFCPage>().ToArray();
                    // Pages are paired by position up to the smaller count, so a page without a
                    // partner gets no row for its unordered elements. Example: 3 left and 2 right
                    // pages pair only indices 0 and 1.
                    int nMaxCount = Math.Min(pagesLeft.Count(), pagesRight.Count());

                    for (int i = 0; i < nMaxCount; i++)
                    {
                        leftElements.Clear();
                        rightElements.Clear();

                        leftElements.AddRange(Common.GetPageElements(_implObjLeft, pagesLeft[i]).Where(p =>
                        !_diffItems.Any(t => t.LeftItem is ICFCElement && t.LeftItem == p) &&
                        p is ICFCItem4 && !((ICFCItem4)p).HasExecutionOrder
                        && p != null));
                        
                        rightElements.AddRange(Common.GetPageElements(_implObjRight, pagesRight[i]).Where(p =>
                        !_diffItems.Any(t => t.RightItem is ICFCElement && t.RightItem == p) &&
                        p is ICFCItem4 && !((ICFCItem4)p).HasExecutionOrder
                        && p != null));
                        
                        IDiffItem[] pageDiffItems;

                        _diffItems.AddRange(pageDiffItems = diffEngine.Compare(leftElements, rightElements, _cfcDiffComparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges));
                        // Each row of this page pass is mapped to the left page's id, like the
                        // exec rows of that page.
                        foreach (var diffItem in pageDiffItems)
                        {
                            if(i < pagesLeft.Length)
                                _dictIndexToPage[_diffItems.IndexOf(diffItem)] = pagesLeft[i].Id;
                        }
                    }
                }

                // create shadow items for items existing on one side only
                foreach (var descItem in _diffItems.Where(p => p.DiffState == DiffState.LeftOnly || p.DiffState == DiffState.RightOnly))
                {
                    // Right-only items are cloned with bLeft true and left-only items with bLeft
                    // false, and that flag is passed on in the event arguments.
                    if (descItem.DiffState == DiffState.RightOnly)
                    {
                        CreateShadowItem(descItem.RightItem as ICFCItem, true);
                    }
                    else if (descItem.DiffState == DiffState.LeftOnly)
                    {
                        CreateShadowItem(descItem.LeftItem as ICFCItem, false);
                    }
                }

                // create accept states and calc statistics
                _acceptStates = new AcceptState[_diffItems.Count];
                // Counts are rebuilt from scratch over all rows, including title and input rows.
                _nAdditionsCount = 0;
                _nDeletionsCount = 0;
                _nChangesCount = 0;
                foreach (IDiffItem diffItem in _diffItems)
                {
                    switch (diffItem.DiffState)
                    {
                        // A LeftOnly row is an addition, matching the left view, which shows such
                        // an item marked Added until it is accepted.
                        case DiffState.LeftOnly:
                            ++_nAdditionsCount;
                            break;
                        case DiffState.Different:
                            ++_nChangesCount;
                            break;
                        case DiffState.RightOnly:
                            ++_nDeletionsCount;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every row mapped to the same page id and returns false at the first non-Equal
        /// row whose state differs from acceptState; Equal rows never block. The row given must be
        /// mapped to a page, and nPageId is set even when the result is false.
        /// </summary>
        public bool IsPageFullyAccepted(int nVirtualElement, AcceptState acceptState, out long nPageId)
        {
            bool bAllAccepted = true;
            nPageId = _dictIndexToPage[nVirtualElement];
            foreach (int i in _dictIndexToPage.Where(p => p.Value == _dictIndexToPage[nVirtualElement]).Select(p => p.Key))
            {
                if (_acceptStates[i] != acceptState && _diffItems[i].DiffState != DiffState.Equal)
                {
                    bAllAccepted = false;
                    break;
                }
            }

            return bAllAccepted;
        }

        /// <summary>
        /// Pairs the elements wired into a row's inputs slot by slot, so input i on the left is
        /// compared with input i on the right. Rows are added only for sources without execution
        /// order, since ordered sources already have rows from the exec passes; the method recurses
        /// into each newly added pair.
        /// </summary>
        private void CompareInputs(IDiffEngine3 diffEngine, IDiffComparer comparer, IDiffItem diffItem, bool bPageOriented)
        {
            ICFCElement leftElement = diffItem.LeftItem as ICFCElement;
            ICFCElement rightElement = diffItem.RightItem as ICFCElement;

            // Outside page mode the page id stays -1 and no map entry is written.
            long parentElementPageId  = -1;
            if (bPageOriented)
            {
                // In page mode the row must already be mapped; Calculate calls this only for
                // mapped rows.
                parentElementPageId = _dictIndexToPage[_diffItems.IndexOf(diffItem)];
            }

            // input assistant elements missing from right implementation
            if (leftElement != null && leftElement.Inputs.Count > 0)
            {
                for (int i = 0; i < leftElement.Inputs.Count; i++)
                {
                    ICFCItem4 leftElementSource = leftElement == null ? null : Common.GetConnectedInputItem(_implObjLeft, leftElement, i);
                    ICFCItem4 rightElementSource = rightElement == null ? null : Common.GetConnectedInputItem(_implObjRight, rightElement, i);

                    if (leftElementSource != null)
                    {
                        if (leftElementSource.HasExecutionOrder == false)
                        {
                            if (rightElement != null && rightElementSource != null)
                            {
                                var diffItemNew = diffEngine.CompareObject(leftElementSource, rightElementSource, comparer, _bIgnoreWhitespace, _bIgnoreComments, true, _bOpposeChanges);

                                // A source wired to several inputs would otherwise get one row per
                                // input; only the first row for a left item is kept, and recursion
                                // follows only new rows, so each source's inputs are walked once.
                                if (!_diffItems.Any(p => p.LeftItem == diffItemNew.LeftItem))
                                {
                                    _diffItems.Add(diffItemNew);


                                    if (leftElementSource is ICFCElement2 && bPageOriented)
                                        _dictIndexToPage[_diffItems.IndexOf(diffItemNew)] = parentElementPageId;

                                    // compare inputs recursively
                                    CompareInputs(diffEngine, comparer, diffItemNew, bPageOriented);
                                }
                            }
                            else
                            {
                                // With no partner on the right, the source becomes a left-only row
                                // and is shadow-cloned here.
                                var diffInput = diffEngine.CreateDiffItem(leftElementSource, null, DiffState.LeftOnly);
                                _diffItems.Add(diffInput);

                                if (leftElementSource is ICFCElement2 && bPageOriented)
                                    _dictIndexToPage[_diffItems.IndexOf(diffInput)] = parentElementPageId;

                                CreateShadowItem(leftElementSource, false);
                            }
                        }
                    }
                    // input assistant elements added in right implementation
                    else if (rightElementSource != null && rightElementSource.HasExecutionOrder == false)
                    {
                        // No source on the left at this slot, but an unordered one on the right:
                        // recorded as right-only.
                        var diffInput = diffEngine.CreateDiffItem(null, rightElementSource, DiffState.RightOnly);
                        _diffItems.Add(diffInput);

                        if (leftElement is ICFCElement2 && bPageOriented)
                            _dictIndexToPage[_diffItems.IndexOf(diffInput)] = parentElementPageId;

                        CreateShadowItem(rightElementSource, true);
                    }
                }
            }
            else if (rightElement != null && rightElement.Inputs.Count > 0)
            {
                // Reached when the left element is missing or has no inputs; each right source
                // without a left source at the same slot becomes a right-only row, and paired
                // sources are not compared here.
                for (int i = 0; i < rightElement.Inputs.Count; i++)
                {
                    ICFCItem4 leftElementSource = leftElement == null ? null : Common.GetConnectedInputItem(_implObjLeft, leftElement, i);
                    ICFCItem4 rightElementSource = rightElement == null ? null : Common.GetConnectedInputItem(_implObjRight, rightElement, i);


                    // input assistant elements added in right implementation
                    if (leftElementSource == null && rightElementSource != null && rightElementSource.HasExecutionOrder == false)
                    {
                        var diffInput = diffEngine.CreateDiffItem(null, rightElementSource, DiffState.RightOnly);
                        _diffItems.Add(diffInput);

                        if (rightElementSource is ICFCElement2 && bPageOriented)
                            _dictIndexToPage[_diffItems.IndexOf(diffInput)] = parentElementPageId;

                        CreateShadowItem(rightElementSource, true);
                    }
                }
            }
        }


        /// <summary>
        /// Does nothing unless opposing changes was requested; otherwise the item's clone goes to
        /// the event, not the item itself.
        /// </summary>
        private void CreateShadowItem(ICFCItem itemToClone, bool bLeft)
        {
            if (_bOpposeChanges)
            {
                ICFCItem item = itemToClone.Clone() as ICFCItem;

                OnShadowItemCreated(new ShadowItemEventArgs(item, bLeft));
            }
        }



        /// <summary>
        /// Returns -1 for an id that VirtualLeftCFCImplementationObject has not recorded.
        /// </summary>
        public int GetLeftDiffIndex(long id)
        {
            int nIndex;
            return _dictIdToIndexLeft.TryGetValue(id, out nIndex) ? nIndex : -1;
        }


        /// <summary>
        /// Renames the key only when index is not negative; -1 from GetLeftDiffIndex leaves the map
        /// unchanged, and index is not used otherwise.
        /// </summary>
        public void ReplaceLeftDiffId(long oldId, long newId, int index)
        {
            if (index > -1)
                _dictIdToIndexLeft.ChangeKey(oldId, newId);
        }

        public void RemoveLeftDiffId(long id)
        {
            _dictIdToIndexLeft.Remove(id);
        }

        /// <summary>
        /// The new id gets one past the largest recorded index: with indexes 0, 3 and 7 it gets 8.
        /// The map needs at least one entry, because LINQ Max throws on an empty sequence.
        /// </summary>
        internal void AddLeftDiffId(long id)
        {
            int nMaxIndex = _dictIdToIndexLeft.Values.Max();
            _dictIdToIndexLeft.Add(id, ++nMaxIndex);
        }

        public int GetRightDiffIndex(long id)
        {
            int nIndex;
            return _dictIdToIndexRight.TryGetValue(id, out nIndex) ? nIndex : -1;
        }

        /// <summary>
        /// Every item is cast to ICFCItem4, so an item not implementing it throws. Items are sorted
        /// by execution order, each has its modification flags reset, and those with a matching
        /// type guid are kept. Example: orders 2, 0, 1 come out as 0, 1, 2 before filtering.
        /// </summary>
        private ReadOnlyCollection<ICFCItem> SeparateItems(ICFCImplementationObject implObj, Guid searchGuid)
        {
            LList<ICFCItem> separatedItems = new LList<ICFCItem>();
            foreach (ICFCItem item in implObj.Items.Cast<ICFCItem4>().OrderBy(p => implObj.GetExecutionOrder(p)))
            {
                //Especially for CFCV1 or CFCV2 implObjects left/right the items seem not be initialized
                ModificationsClearerVisitor.ClearModification(item as ICFCModification);

                if (TypeGuidAttribute.FromObject(item).Guid == searchGuid)
                {
                    separatedItems.Add(item);
                }
            }

            return separatedItems.AsReadOnly();
        }

        /// <summary>
        /// Starts with the page itself, then adds that page's elements of the given type with their
        /// modification flags reset.
        /// </summary>
        private ReadOnlyCollection<ICFCItem> SeparateItems(ICFCImplementationObject implObj, ICFCPage page, Guid searchGuid)
        {
            LList<ICFCItem> separatedItems = new LList<ICFCItem>();
            
            separatedItems.Add(page);

            foreach (var item in Common.GetPageElements(implObj, page, searchGuid).Cast<ICFCItem4>())
            {
                //Especially for CFCV1 or CFCV2 implObjects left/right the items seem not be initialized
                ModificationsClearerVisitor.ClearModification(item as ICFCModification);

                separatedItems.Add(item);
            }

            return separatedItems.AsReadOnly();
        }

        /// <summary>
        /// Forces Calculate, so reading the count also makes the rows available to the index-based
        /// methods.
        /// </summary>
        public int VirtualItemCount
        {
            get
            {
                this.Calculate();
                return _diffItems.Count;
            }
        }

        /// <summary>
        /// Swaps one side only; calculated rows keep their items from the old object, while the
        /// left view's clone is taken from the new one.
        /// </summary>
        public void ReplaceImplementationObject(ICFCImplementationObject impl, bool bLeft)
        {
            if (bLeft)
            {
                _implObjLeft = impl;
            }
            else
            {
                _implObjRight = impl;
            }
        }

        /// <summary>
        /// Clones the left object and copies the flags of its modified items onto the clone. Every
        /// row then goes through GetVirtualLeftItem, which sets flags on the row's items, and the
        /// first row index of each item id is recorded.
        /// </summary>
        public ICFCImplementationObject VirtualLeftCFCImplementationObject
        {
            get
            {
                this.Calculate();

                ICFCImplementationObject virtualLeftCfcObj = null;
                
                // clone autcal left impl. obj.
                virtualLeftCfcObj = _implObjLeft.Clone() as ICFCImplementationObject;
                virtualLeftCfcObj.OwnerObject = _implObjLeft.OwnerObject;

                // set mod flags
                for (int i = 0; i < virtualLeftCfcObj.Items.Count; i++)
                {
                    // Flags are copied by position, so the clone's items must line up with the
                    // original's; only items that report IsModified are copied.
                    if (_implObjLeft.Items[i] is ICFCModification && ((ICFCModification)_implObjLeft.Items[i]).IsModified)
                    {
                        (virtualLeftCfcObj.Items[i] as ICFCModification).Added = ((ICFCModification)_implObjLeft.Items[i]).Added;
                        (virtualLeftCfcObj.Items[i] as ICFCModification).Accepted = ((ICFCModification)_implObjLeft.Items[i]).Accepted;
                        (virtualLeftCfcObj.Items[i] as ICFCModification).Changed = ((ICFCModification)_implObjLeft.Items[i]).Changed;
                        (virtualLeftCfcObj.Items[i] as ICFCModification).Deleted = ((ICFCModification)_implObjLeft.Items[i]).Deleted;
                        (virtualLeftCfcObj.Items[i] as ICFCModification).DeletedAfter = ((ICFCModification)_implObjLeft.Items[i]).DeletedAfter;
                        (virtualLeftCfcObj.Items[i] as ICFCModification).DeletedBefore = ((ICFCModification)_implObjLeft.Items[i]).DeletedBefore;
                    }
                }
                
                
                // transform virtual impl. object
                for (int i = 0; i < _diffItems.Count; i++)
                {
                    // The first row for an id wins; rows yielding null, such as accepted left-only
                    // rows, get no entry.
                    ICFCItem item = GetVirtualLeftItem(i);
                    if (item != null && !_dictIdToIndexLeft.ContainsKey(item.Id))
                    {
                        _dictIdToIndexLeft.Add(item.Id, i);
                    }

                }

                return virtualLeftCfcObj;
            }
        }

        /// <summary>
        /// Returns the right object itself rather than a clone; the loop sets flags through
        /// GetVirtualRightItem and records the first row per id.
        /// </summary>
        public ICFCImplementationObject VirtualRightCFCImplementationObject
        {
            get
            {
                this.Calculate();

                ICFCImplementationObject virtualRightCfcObj = _implObjRight;
                
                for (int i = 0; i < _diffItems.Count; i++)
                {
                    ICFCItem item = GetVirtualRightItem(i);
                    if (item != null && !_dictIdToIndexRight.ContainsKey(item.Id))
                    {
                        _dictIdToIndexRight.Add(item.Id, i);
                    }

                }

                return virtualRightCfcObj;
            }
        }

        public IDiffItem GetDiffItem(int nIndex)
        {
            return _diffItems[nIndex];
        }

        /// <summary>
        /// Compares by reference, left side first, so an item that is the left item of any row
        /// returns that row; otherwise the first row holding it on the right, else null.
        /// </summary>
        public IDiffItem GetDiffItem(ICFCItem item)
        {
            if (_diffItems.Any(p => p.LeftItem == item))
            {
                return _diffItems.FirstOrDefault(p => p.LeftItem == item);
            }

            if (_diffItems.Any(p => p.RightItem == item))
            {
                return _diffItems.FirstOrDefault(p => p.RightItem == item);
            }

            return null;
        }

        /// <summary>
        /// gets right item, e.g. the implementation-object coming from the repository
        /// </summary>
        public ICFCItem GetVirtualRightItem(int nIndex)
        {
            this.Calculate();

            IDiffItem diffItem = _diffItems[nIndex];
            
            //Especially for CFCV1 or CFCV2 impl. obj. left and right the items seem not be initialized
            ModificationsClearerVisitor.ClearModification(diffItem.RightItem as ICFCModification);

            // The right view shows nothing for left-only rows, and the right item marked Deleted
            // for right-only rows. Equal rows show the right item. Differing rows show the left
            // item marked Changed until accepted, then the right item with both sides marked
            // Accepted.
            switch (diffItem.DiffState)
            {
                case DiffState.LeftOnly:
                    {
                        //nothing to do here
                        return null;
                    }

                case DiffState.RightOnly:
                    {
                        if (diffItem.RightItem != null)
                        {
                            (diffItem.RightItem as ICFCModification).Deleted = true;
                            return diffItem.RightItem as ICFCItem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                case DiffState.Equal:
                    {
                        if (diffItem.RightItem != null)
                        {
                            return diffItem.RightItem as ICFCItem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                case DiffState.Different:
                    {
                        AcceptState acceptState = _acceptStates[nIndex];

                        if (AcceptState.Undefined == acceptState)
                        {
                            if (diffItem.LeftItem != null)
                            {
                                new ModificationsClearerVisitor(diffItem.LeftItem as ICFCItem);
                                (diffItem.LeftItem as ICFCModification).Changed = true;
                                return diffItem.LeftItem as ICFCItem;
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else if (AcceptState.Accept == acceptState)
                        {
                            if (diffItem.LeftItem != null)
                            {
                                (diffItem.LeftItem as ICFCModification).Accepted = true;
                            }
                            if (diffItem.RightItem != null)
                            {
                                (diffItem.RightItem as ICFCModification).Accepted = true;
                                return diffItem.RightItem as ICFCItem;
                            }
                            else
                            {
                                return null;
                            }
                        }

                        // Any accept state besides Undefined and Accept fails the debug check and
                        // yields null.
                        Debug.Fail("Unexpected accept-state");
                        return null;
                    }
            }

            Debug.Fail("Unexpected diff-state");
            return null;
        }

        public ICFCItem GetVirtualLeftItem(int nIndex)
        {
            this.Calculate();
            
            IDiffItem diffItem = _diffItems[nIndex];

            // Accepting a row makes the left view take the right side's state. Left-only rows show
            // the left item marked Added until accepted, then nothing. Right-only rows show
            // nothing until accepted, then the right item. Differing rows show the right item,
            // marked Changed before acceptance and Accepted after.
            switch (diffItem.DiffState)
            {
                case DiffState.LeftOnly:
                {
                    AcceptState acceptState = _acceptStates[nIndex];
                    if (AcceptState.Undefined == acceptState)
                    {
                        (diffItem.LeftItem as ICFCModification).Added = true;
                        return diffItem.LeftItem as ICFCItem;
                    }
                    else if (AcceptState.Accept == acceptState)
                    {
                        return null;
                    }

                    Debug.Fail("Unexpected accept-state");
                    return null;
                }
                    
                case DiffState.Different:
                {
                    AcceptState acceptState = _acceptStates[nIndex];
                    if (AcceptState.Undefined == acceptState)
                    {
                        if (diffItem.RightItem != null)
                        {
                            //Especially for CFCV1 or CFCV2 impl. obj. left and right the items seem not be initialized
                            new ModificationsClearerVisitor(diffItem.RightItem as ICFCItem);

                            (diffItem.RightItem as ICFCModification).Changed = true;
                            return diffItem.RightItem as ICFCItem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else if (AcceptState.Accept == acceptState)
                    {
                        if (diffItem.LeftItem != null)
                        {
                            (diffItem.LeftItem as ICFCModification).Accepted = true;
                        }
                        if (diffItem.RightItem != null)
                        {
                            if (diffItem.RightItem is ICFCItem)
                            {
                                new ModificationsClearerVisitor(diffItem.RightItem as ICFCItem);
                                // The left item is also cleared, because the accepted row marks it
                                // Accepted alongside the right one.
                                new ModificationsClearerVisitor(diffItem.LeftItem as ICFCItem);
                            }
                            (diffItem.RightItem as ICFCModification).Accepted = true;
                            return diffItem.RightItem as ICFCItem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    Debug.Fail("Unexpected accept-state");
                    return null;
                }
                case DiffState.RightOnly:
                {
                    AcceptState acceptState = _acceptStates[nIndex];
                    if (AcceptState.Undefined == acceptState)
                    {
                        return null;
                    }
                    else if (AcceptState.Accept == acceptState)
                    {
                        return diffItem.RightItem as ICFCItem;
                    }

                    Debug.Fail("Unexpected accept-state");
                    return null;
                }

                case DiffState.Equal:
                {
                    // Equal rows may still differ in execution order; when the comparer reports
                    // that, the left item is marked Changed so the view can show it.
                    if (OnlyExecutionOrderChanged(diffItem))
                    {
                        new ModificationsClearerVisitor(diffItem.LeftItem as ICFCItem);
                        (diffItem.LeftItem as ICFCModification).Changed = true;
                    }

                    return diffItem.LeftItem as ICFCItem;
                }
            }

            Debug.Fail("Unexpected diff-state");
            return null;
        }

        public bool OnlyExecutionOrderChanged(IDiffItem diffItem)
        {
            // A side that is not an element is passed to the comparer as null.
            return ExecutionOrderChanged(diffItem.LeftItem as ICFCElement, diffItem.RightItem as ICFCElement);
        }

        public bool StartOfFeedbackChanged(IDiffItem diffItem)
        {
            // True only when both sides are ICFCElement7 and their feedback-start flags differ;
            // any other item types give false.
            if (diffItem.LeftItem is ICFCElement7 && diffItem.RightItem is ICFCElement7 
                && ((ICFCElement7)diffItem.LeftItem).IsFeedbackStart != ((ICFCElement7)diffItem.RightItem).IsFeedbackStart)
            {
                return true;
            }

            return false;
        }

    }   //end class
}
