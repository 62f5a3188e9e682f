/*
 * Adds a variable to each box whose id has cross references. For each add-variable operation it
 * inserts a new input or output pin and its text at the operation's index. It also creates a
 * matching input or output element, carrying ST_REFACTOR, left or right of the box. New elements
 * and their pins are only queued during the visit; DoActionFinal later inserts each element into
 * the implementation's item list in layout order and connects it to its pin.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;

using Declarations;
using Expressions;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.Refactoring;
using System.Drawing;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.CFCObject
{
    internal class RefactoringAddVariableVisitor : AbstractRefactoringVisitor
    {
        /// <summary>
        /// Element and pin pairs queued while visiting, so the implementation's item list is not
        /// changed until DoActionFinal.
        /// </summary>
        private IList<System.Tuple<ICFCElement2, ICFCPin>> _itemsToPin = new LList<System.Tuple<ICFCElement2, ICFCPin>>();

        public RefactoringAddVariableVisitor(IDictionary<long, ICrossRefCollection> dict, ICFCImplementationObject impl) : base(dict, impl)
        {
        }

        /// <summary>
        /// A box that calls the signature gets a pin and a text for the added variable, after EN,
        /// and an input or output element with the placeholder on the pin's row, wired at the end.
        /// </summary>
        protected override void DoAction(ICFCElement item)
        {
            CFCBoxElement box = item as CFCBoxElement;
            // TryGetValue also stores the box's collection in _crossRefsInUse; non-boxes and boxes
            // without an entry are left alone.
            if (box == null || !_dict.TryGetValue(item.Id, out _crossRefsInUse))
            {
                return;
            }
            foreach (var node in _crossRefsInUse)
            {
                IRefactoringAddVariableOperation operation = _crossRefsInUse[node] as IRefactoringAddVariableOperation;
                if (operation != null)
                {
                    // A variable without the Output flag gets an input pin; only output variables
                    // go to the right side.
                    bool bInput = !operation.Variable.HasFlag(VarFlag.Output);
                    // When the box shows EN/ENO, EN takes the first input slot, so the operation
                    // index moves down one: index 0 becomes 1.
                    int nIndex = operation.Index + (box.EnEno ? 1 : 0);
                    ICFCPin pin = bInput ? (ICFCPin)new CFCInputPin() : new CFCOutputPin();
                    CFCText text = new CFCText();
                    text.Text = operation.Variable.OrgName;
                    // Output texts follow all input texts in the box's text list, so their text
                    // index is offset by the input count. nIndex comes back clamped to the pin
                    // count when it was past the end.
                    AddVariable(bInput ? box.Inputs : box.Outputs, box.Texts, pin, text, ref nIndex, bInput ? 0 : box.Inputs.Count);
                    // Input elements sit 4 units left of the box and output elements 4 units
                    // right, on the pin's row: a box at X 10, Y 20 with input index 1 gives (6,
                    // 23).
                    Point location = new Point(bInput ? box.Bounds.Left - 4 : box.Bounds.Right + 4, box.Bounds.Y + 2 + nIndex);
                    _itemsToPin.Add(new System.Tuple<ICFCElement2, ICFCPin>(AddInputOutputElement(ST_REFACTOR, location, box.OwningPage, bInput), pin));
                    _bModified = true;
                }
            }
        }

        /// <summary>
        /// Runs after the visit: each queued element is placed in the item list first. An input
        /// element's first output then drives the new box pin, and the new box output pin drives an
        /// output element's first input.
        /// </summary>
        protected override void DoActionFinal(ICFCImplementationObject item)
        {
            foreach (System.Tuple<ICFCElement2, ICFCPin> tuple in _itemsToPin)
            {
                TopologicalInsert(tuple.Item1);
                if (tuple.Item1 is CFCInputElement)
                {
                    Connect(tuple.Item1.Outputs[0] as ICFCPin, tuple.Item2);
                }
                else if (tuple.Item1 is CFCOutputElement)
                {
                    Connect(tuple.Item2, tuple.Item1.Inputs[0] as ICFCPin);
                }
            }
        }

        private void Connect(ICFCPin sourcePin, ICFCPin destinationPin)
        {
            CFCConnection objConnection = new CFCConnection();

            objConnection.SourcePin = sourcePin;
            objConnection.DestinationPin = destinationPin;
            // Connections are appended at the end of the item list; only elements get a
            // layout-based position.
            _impl.Items.Add(objConnection);
        }

        private ICFCElement2 AddInputOutputElement(string stText, Point location, ICFCPage owningPage, bool bInput)
        {
            // A box near the left edge would put the input element at negative X, so X is clamped
            // to 0: Left 2 gives 2 - 4 = -2, which becomes 0.
            if (location.X < 0)
            {
                location = new Point(0, location.Y);
            }

            ICFCElement2 element;

            if (bInput)
            {
                element = new CFCInputElement();
            }
            else
            {
                element = new CFCOutputElement();
            }

            ((ICFCText)element.Texts[0]).Text = stText;
            // Only the position is set; the size stays empty.
            element.Bounds = new Rectangle(location, Size.Empty);
            element.OwningPage = owningPage;
            return element;
        }

        /// <summary>
        /// Chooses the list position for a new element from the elements on the same page. It goes
        /// before the nearest element to its right on the same row, or else before the leftmost
        /// element of the nearest row below. If neither exists, it goes at the end of its page's
        /// items, or at the end of the list when the page id is -1.
        /// </summary>
        private void TopologicalInsert(ICFCElement2 element)
        {
            Debug.Assert(element != null);
            int nInsertIndex = -1;

            long nPageOwnerId = element.OwningPageId;

            if (_impl.Items.Count == 0)
            {
                nInsertIndex = 0;
            }
            else
            {
                int nDistanceX;
                int nDistanceY;
                int minDistancePositiveX = -1;
                int minDistancePositiveY = -1;
                int minLocationX = -1;
                int minLocationY = -1;
                int nNearestIndex = -1;
                int nNearestBelowLeftIndex = 0;
                for (int i = 0; i < _impl.Items.Count; i++)
                {
                    if (_impl.Items[i] is ICFCElement2 element2 && element2.OwningPageId == nPageOwnerId)
                    {
                        int x = element2.Bounds.X;
                        nDistanceY = element2.Bounds.Y - element.Bounds.Y;
                        // Nearest row below; once a same-row element has set the minimum to 0,
                        // elements below no longer change it or nNearestIndex.
                        if (nDistanceY > 0 && nDistanceY < minDistancePositiveY || nDistanceY > 0 && minDistancePositiveY < 0)
                        {
                            minDistancePositiveY = nDistanceY;
                            nNearestIndex = i;
                        }
                        // Tracks the nearest row below separately and, within that row, the
                        // element with the smallest X.
                        if (nDistanceY > 0 && nDistanceY <= minLocationY || nDistanceY > 0 && minLocationY < 0)
                        {
                            if (nDistanceY == minLocationY)
                            {
                                if (x < minLocationX)
                                {
                                    nNearestBelowLeftIndex = i;
                                    minLocationX = x;
                                }
                            }
                            else
                            {
                                nNearestBelowLeftIndex = i;
                                minLocationX = x;
                            }
                            minLocationY = nDistanceY;
                        }
                        // A same-row element marks the row as occupied and competes only on
                        // distance to the right.
                        if (nDistanceY == 0)
                        {
                            minDistancePositiveY = 0;
                            nDistanceX = x - element.Bounds.X;
                            if (nDistanceX > 0 && nDistanceX < minDistancePositiveX || nDistanceX > 0 && minDistancePositiveX < 0)
                            {
                                minDistancePositiveX = nDistanceX;
                                nNearestIndex = i;
                            }
                        }
                    }
                }
                // Only rows below were found, so the leftmost element of the nearest such row is
                // used.
                if (minDistancePositiveY > 0)
                {
                    if (minLocationY > 0)
                    {
                        nInsertIndex = nNearestBelowLeftIndex;
                    }
                    else
                    {
                        nInsertIndex = nNearestIndex;
                    }
                }
                else if (minDistancePositiveY == 0)
                {
                    // Example: new element at (6, 23), items at (0, 30) and (20, 23): the second
                    // is on the same row to the right, so the new element is inserted before it.
                    if (minDistancePositiveX > 0)
                    {
                        nInsertIndex = nNearestIndex;
                    }
                    else if (minLocationY > 0)
                    {
                        nInsertIndex = nNearestBelowLeftIndex;
                    }
                    else
                    {
                        nInsertIndex = -1;
                    }
                }
                else
                {
                    nInsertIndex = -1;
                }
            }

            if (nInsertIndex == -1)
            {
                if (nPageOwnerId == -1L)
                {
                    nInsertIndex = _impl.Items.Count;
                }
                else
                {
                    // Starts after the page item and stops at the next page item or the list end,
                    // which places the element last among its page's items.
                    nInsertIndex = _impl.Items.IndexOf(nPageOwnerId) + 1;
                    while (nInsertIndex < _impl.Items.Count)
                    {
                        if (_impl.Items[nInsertIndex] is ICFCPage)
                        {
                            break;
                        }
                        ++nInsertIndex;
                    }
                }
            }

            Debug.Assert(nInsertIndex >= 0);
            _impl.Items.Insert(nInsertIndex, element);
        }

        /// <summary>
        /// Inserts the pin at nIndex when that lies within the pins; otherwise nIndex is clamped to
        /// the pin count and the pin is appended. The text always goes to nIndex plus the offset,
        /// and the clamped value returns to the caller. Example: 2 pins, nIndex 5 gives nIndex 2,
        /// the pin appended, and the text inserted at 2 + offset.
        /// </summary>
        private void AddVariable(ICFCItemList pins, ICFCItemList texts, ICFCPin pin, ICFCText text, ref int nIndex, int nOutputOffset)
        {
            if (nIndex < pins.Count)
            {
                pins.Insert(nIndex, pin);
                texts.Insert(nIndex + nOutputOffset, text);
            }
            else
            {
                if (nIndex > pins.Count)
                {
                    nIndex = pins.Count;
                }

                pins.Add(pin);
                texts.Insert(nIndex + nOutputOffset, text);
            }
        }
    }
}
