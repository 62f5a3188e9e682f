/*
 * Inserts a clone of a prototype item into an implementation object's item list at a position
 * chosen from the item's bounds relative to the other elements on the same page. Redo works out
 * the target page, scans that page's ICFCElement2 items for the nearest neighbour below or to the
 * right, and falls back to the end of the page or the end of the list. The chosen index is cached
 * in _index, so later Redo calls on the same instance reuse it instead of searching again.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{E95DAC4C-2851-4054-8298-E3C55DEEDE11}")]
    internal class CFCTopologicalInsertActionService
    {
        /// <summary>
        /// Insert position; -1 means not yet computed, and any value of 0 or more skips the
        /// position search on later Redo calls.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Cleared after the first insertion, so only the first clone can be forced to get new IDs.
        /// </summary>
        private bool _alwaysAssignNewIds;

        public object Redo(ICFCImplementationObject implObj, ICFCItem item, bool alwaysAssignNewIds, bool useElementPageId, long[] selectedPageIds)
        {
            Debug.Assert(implObj != null);

            _alwaysAssignNewIds = alwaysAssignNewIds;

            long pageId;
            // A page filter applies only when exactly one page is selected; -1 matches items whose
            // OwningPageId is -1.
            if (selectedPageIds == null || selectedPageIds.Length != 1)
            {
                pageId = -1;
            }
            else if (useElementPageId && item is ICFCElement2)
            {
                pageId = (item as ICFCElement2).OwningPageId;
            }
            else
            {
                pageId = selectedPageIds[0];
            }

            // First the correct insert position has to be determined...
            if (_index < 0)
            {
                if (implObj.Items.Count == 0)
                {
                    // An empty list leaves only one valid position.
                    _index = 0;
                }
                else
                {
                    int distX, distY;
                    // Each -1 marks "no candidate found yet"; the update conditions treat a
                    // negative tracker as always replaceable.
                    int leftDistX = -1;
                    int upperDistY = -1;
                    int belowLeftDistY = -1;
                    int belowLeftX = -1;
                    int left = -1;
                    int up = -1;
                    int belowLeft = 0;
                    for (int i = 0; i < implObj.Items.Count; i++)
                    {
                        ICFCElement2 iteratedItem = implObj.Items[i] as ICFCElement2;

                        // Skip non-ICFCElement2 or items of another page
                        if (iteratedItem == null || iteratedItem.OwningPageId != pageId) continue;

                        int elemX = iteratedItem.Bounds.X;
                        // A positive distY means the iterated element lies below the new item; 0
                        // means it is on the same row.
                        distY = iteratedItem.Bounds.Y - item.Bounds.Y;

                        // Update closest y distance, if smaller distance (given that it is already positive or it becomes positive)
                        if (distY > 0 && distY < upperDistY || distY > 0 && upperDistY < 0)
                        {
                            upperDistY = distY;
                            up = i;
                        }

                        // Update closest valid y distance that is positive (>0), also respect the condition that in the case of equal y distance, the element with smaller x distance should be chosen)
                        if (distY > 0 && distY <= belowLeftDistY || distY > 0 && belowLeftDistY < 0)
                        {
                            // On a tie in vertical distance, the element further left wins, so
                            // belowLeft ends at the leftmost of the nearest lower row.
                            if (distY == belowLeftDistY)
                            {
                                if (elemX < belowLeftX)
                                {
                                    belowLeft = i;
                                    belowLeftX = elemX;
                                }
                            }
                            else
                            {
                                belowLeft = i;
                                belowLeftX = elemX;
                            }

                            belowLeftDistY = distY;
                        }

                        // Y distance = 0 means, on same height, check for distance
                        if (distY == 0)
                        {
                            // Once set to 0, upperDistY stays 0, because later updates need either
                            // a positive value below it or a negative value.
                            upperDistY = 0;

                            distX = elemX - item.Bounds.X;

                            if ((distX > 0 && distX < leftDistX) || (distX > 0 && leftDistX < 0))
                            {
                                leftDistX = distX;
                                left = i;
                            }
                        }

                    }
                    // Condition for inserting to the left
                    if (upperDistY > 0)
                    {
                        // The new item goes in front of the chosen neighbour, which then moves one
                        // position down.
                        if (belowLeftDistY > 0)
                        {
                            _index = belowLeft;
                        }
                        else
                        {
                            _index = up;
                        }
                    }
                    else if (upperDistY == 0)
                    {
                        // Example: the item is at (10,20). A at index 0 is at (50,20), so distX is
                        // 40. B at index 1 is at (0,30), and C at index 2 is at (5,30). leftDistX
                        // is 40, so _index becomes 0 and the item goes before A.
                        if (leftDistX > 0)
                        {
                            _index = left;
                        }
                        else if (belowLeftDistY > 0)
                        {
                            _index = belowLeft;
                        }
                        else
                        {
                            _index = -1;
                        }
                    }
                    else
                    {
                        _index = -1;
                    }
                }

                if (_index == -1)
                {
                    // Without a page, the item is appended to the whole list.
                    if (pageId == -1)
                    {
                        _index = implObj.Items.Count;
                    }
                    else
                    {
                        _index = implObj.Items.IndexOf(pageId) + 1;

                        // This walks to the next ICFCPage or the list end, so the item lands after
                        // the last entry following the page's position.
                        while (_index < implObj.Items.Count)
                        {
                            if (implObj.Items[_index] is ICFCPage) break;

                            _index++;
                        }
                    }
                }
            }

            Debug.Assert(_index >= 0);
            
            // The clone, not the passed item, is stored, so the caller's prototype stays outside
            // the list.
            ICFCItem itemToInsert = ServiceUtils.CreateCloneOfPrototypeItem<ICFCItem>(item, implObj, _alwaysAssignNewIds);
            implObj.Items.Insert(_index, itemToInsert);
            
            _alwaysAssignNewIds = false;
            
            // This is the ID of the inserted clone, which can differ from the prototype's ID when
            // new IDs are assigned.
            return new long[] { itemToInsert.Id };
        }
    }
}
