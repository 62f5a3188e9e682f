/*
 * Applies a reorder-variables refactoring to CFC elements that have an entry in the
 * cross-reference dictionary held by the base visitor. For each element, DoAction maps the new
 * variable order onto pin slots. It builds (old index, new index) pairs for inputs and outputs and
 * saves the bounds of the elements currently wired to the target slots. Only then does it
 * rearrange pins, the wired elements and the texts to match. Finally it drops stored routing for
 * the element's connections and marks the implementation as modified. For boxes with EN/ENO, null
 * placeholders are added to the order so that EN and ENO keep slot 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.CompilerControlData;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.Utilities;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace PELTELOR.ElreVia.CFCObject
{
    internal class RefactoringReorderVariablesVisitor : AbstractRefactoringVisitor
    {
        #region Constructor
        public RefactoringReorderVariablesVisitor(IDictionary<long, ICrossRefCollection> dict, ICFCImplementationObject impl)
            : base(dict, impl)
        {
        }
        #endregion

        #region Methods
        protected override void DoAction(ICFCElement item)
        {
            // Elements with no entry in the dictionary are left unchanged.
            _dict.TryGetValue(item.Id, out _crossRefsInUse);
            if (_crossRefsInUse != null)
            {
                var element = item as AbstractCFCElement;
                foreach (var node in _crossRefsInUse)
                {
                    var refactoring = _crossRefsInUse[node] as IRefactoringReorderVariablesOperation;
                    var indicesInputs = new LList<Tuple<int, int>>();
                    var indicesOutputs = new LList<Tuple<int, int>>();
                    int nNewInputIndex = 0;
                    int nNewOutputIndex = 0;
                    // Variable names are found by exact text match against this snapshot of the
                    // element's texts.
                    var texts = element.Texts.OfType<ICFCText>().Select(p => p.Text).ToArray();
                    var inputsBounds = new LDictionary<int, Rectangle>();
                    var outputsBounds = new LDictionary<int, Rectangle>();

                    // Copies the new order so that inserting placeholders leaves
                    // refactoring.NewOrder untouched.
                    IList<IVariable> newOrderVariablesWithDummies = refactoring.NewOrder.ToList();
                    int fbenOffset = -1;

                    var box = item as CFCBoxElement;
                    if (box != null && box.EnEno == true)
                    {
                        // This is the input count including EN. It is the index where the ENO
                        // placeholder goes.
                        fbenOffset = box.Inputs.Count;
                        if (newOrderVariablesWithDummies.Count > 0)
                        {
                            newOrderVariablesWithDummies.Insert(0, null);
                        }
                        else
                        {
                            newOrderVariablesWithDummies.Add(null);
                        }

                        if (newOrderVariablesWithDummies.Count > fbenOffset)
                        {
                            newOrderVariablesWithDummies.Insert(fbenOffset, null);
                        }
                        else
                        {
                            newOrderVariablesWithDummies.Add(null);
                        }
                    }
                    foreach (var variable in newOrderVariablesWithDummies)
                    {
                        // The first null maps the EN input to position 0. The second null maps ENO
                        // to output slot 0, from old output 0. A third null means the
                        // new order does not fit this element.
                        if (variable == null)
                        {
                            if (nNewInputIndex == 0)
                            {
                                indicesInputs.Add(new Tuple<int, int>(0, 0));
                                nNewInputIndex++;
                            }
                            else if (nNewOutputIndex == 0)
                            {
                                indicesOutputs.Add(new Tuple<int, int>(0, 0));
                                nNewOutputIndex++;
                            }
                            else
                            {
                                throw new InvalidOperationException("Invalid variable in reorder refactoring operation");
                            }
                            continue;
                        }

                        // Inout variables are placed among the inputs, plain outputs among the
                        // outputs, and variables with neither flag are skipped.
                        if (variable.HasFlag(VARFLAG_INPUTS))
                        {
                            // Saves the bounds of the element wired to the target slot before any
                            // pins move, so that RearrangeBuddies can put the element arriving in
                            // that slot at the same place.
                            ICFCElement potentialInput = GetInputElement(element, nNewInputIndex);
                            if (potentialInput is CFCInputElement)
                            {
                                inputsBounds[nNewInputIndex] = potentialInput.Bounds;
                            }
                            CalculateIndices(variable.OrgName, texts, indicesInputs, nNewInputIndex, 0);
                            nNewInputIndex++;
                        }
                        else if (variable.HasFlag(VARFLAG_OUTPUTS))
                        {
                            ICFCElement potentialOutput = GetOutputElement(element, nNewOutputIndex);
                            if (potentialOutput is CFCOutputElement)
                            {
                                outputsBounds[nNewOutputIndex] = potentialOutput.Bounds;
                            }

                            // Output texts follow the input texts, so the old input count is
                            // subtracted; with texts ["a", "b", "q", ...] the output q gets
                            // position 2 - 2 = 0.
                            CalculateIndices(variable.OrgName, texts, indicesOutputs, nNewOutputIndex, element.Inputs.Count);
                            nNewOutputIndex++;
                        }
                    }
                    // Pins must be reordered before RearrangeBuddies, which looks up wired
                    // elements through the new pin order; texts follow so they line up with their
                    // pins.
                    ReorderPins(element.Inputs, indicesInputs);
                    ReorderPins(element.Outputs, indicesOutputs);
                    RearrangeBuddies(element, indicesInputs, indicesOutputs, inputsBounds, outputsBounds);
                    ReorderTexts(element.Texts, indicesInputs, indicesOutputs);
                    // Stored routing paths for this element's connections are removed because the
                    // pin positions have changed.
                    DeleteRoutingInformation(element);
                    _bModified = true;
                }
            }
        }

        /// <summary>
        /// Has an effect only on routing implementations; each path is identified for removal by a
        /// probe connection carrying the connection id and the element's page.
        /// </summary>
        private void DeleteRoutingInformation(AbstractCFCElement element)
        {
            if (_impl is ICFCRoutingImplementationObject)
            {
                var connections = Common.GetAssociatedConnections(_impl, element);
                foreach (ICFCConnection connection in connections)
                {
                    CFCRoutingConnection testConnection = new CFCRoutingConnection();
                    testConnection.ConnectionId = connection.Id;
                    testConnection.CorrespondingPageId = element.OwningPageId;
                    ((ICFCRoutingImplementationObject)_impl).RoutingPaths.RemoveConnection(testConnection);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from a clone: each pair's Item1 picks an old pin and the order of the
        /// pairs gives its new position, so pins named in no pair are dropped.
        /// </summary>
        private void ReorderPins(ICFCItemList pinList, LList<Tuple<int, int>> indices)
        {
            ICFCItemList clonedList = pinList.Clone() as ICFCItemList;
            pinList.Clear();
            foreach (var index in indices)
            {
                ICFCItem item = clonedList[index.Item1];
                item.OwningList = null;
                pinList.Add(item);
            }
        }

        /// <summary>
        /// An element now wired to slot Item2 gets the saved bounds of the element previously at
        /// that slot; otherwise it keeps its X and moves to the element's top + 2 + slot, for
        /// example Y 10 and slot 3 give Y 15.
        /// </summary>
        private void RearrangeBuddies(AbstractCFCElement element, IList<Tuple<int, int>> indicesInputs, IList<Tuple<int, int>> indicesOutputs, IDictionary<int, Rectangle> boundsInputs, IDictionary<int, Rectangle> boundsOutputs)
        {
            foreach (var index in indicesInputs)
            {
                ICFCElement potentialInput = GetInputElement(element, index.Item2);
                Rectangle oldBounds = Rectangle.Empty;
                if (potentialInput is CFCInputElement)
                {
                    if (boundsInputs.TryGetValue(index.Item2, out oldBounds))
                    {
                        potentialInput.Bounds = oldBounds;
                    }
                    else
                    {
                        potentialInput.Bounds = new Rectangle(new Point(potentialInput.Bounds.X, element.Bounds.Y + 2 + index.Item2), potentialInput.Bounds.Size);
                    }
                }
            }

            foreach (var index in indicesOutputs)
            {
                ICFCElement potentialOutput = GetOutputElement(element, index.Item2);
                Rectangle oldBounds = Rectangle.Empty;
                if (potentialOutput is CFCOutputElement)
                {
                    if( boundsOutputs.TryGetValue(index.Item2, out oldBounds))
                    {
                        potentialOutput.Bounds = oldBounds;
                    }
                    else
                    {
                        potentialOutput.Bounds = new Rectangle(new Point(potentialOutput.Bounds.X, element.Bounds.Y + 2 + index.Item2), potentialOutput.Bounds.Size);
                    }
                }
            }
        }

        private ICFCElement GetInputElement(AbstractCFCElement element, int nIndex)
        {
            var connection = element.GetInputConnection(nIndex);
            if (connection != null && connection.SourcePin != null && connection.SourcePin.OwningList != null)
            {
                return connection.SourcePin.OwningList.Owner as ICFCElement;
            }
            return null;
        }

        private ICFCElement GetOutputElement(AbstractCFCElement element, int nIndex)
        {
            // An output is treated as wired to a single element only when it has exactly one
            // connection, so fanned-out outputs are not moved.
            var outputConnections = element.GetOutputConnections(nIndex).ToList();
            if (outputConnections.Count() == 1)
            {
                var connection = outputConnections[0];
                if (connection != null && connection.DestinationPin != null && connection.DestinationPin.OwningList != null)
                {
                    return connection.DestinationPin.OwningList.Owner as ICFCElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Texts are laid out as input texts, then output texts, then two trailing texts; for 2
        /// inputs and 1 output, input pairs [(1,0),(0,1)] and output pair [(0,0)] turn [i0, i1, o0,
        /// t0, t1] into [i1, i0, o0, t0, t1].
        /// </summary>
        private void ReorderTexts(ICFCItemList textList, IList<Tuple<int, int>> indicesInputs, IList<Tuple<int, int>> indicesOutputs)
        {
            int nextOutputStartIndex = indicesInputs.Count;
            ICFCItemList clonedList = textList.Clone() as ICFCItemList;
            textList.Clear();
            ICFCItem item = null;
            foreach (var inputIndex in indicesInputs)
            {
                item = clonedList[inputIndex.Item1];
                item.OwningList = null;
                textList.Add(item);
            }
            foreach (var outputIndex in indicesOutputs)
            {
                item = clonedList[outputIndex.Item1 + nextOutputStartIndex];
                item.OwningList = null;
                textList.Add(item);
            }

            // The two texts after the pin texts are appended last, unchanged.
            item = clonedList[indicesInputs.Count + indicesOutputs.Count];
            item.OwningList = null;
            textList.Add(item);

            item = clonedList[indicesInputs.Count + indicesOutputs.Count + 1];
            item.OwningList = null;
            textList.Add(item);
        }

        private void CalculateIndices(string stCurrentVariable, string[] texts, IList<Tuple<int, int>> indicesList, int nIndex, int nPositionOffset)
        {
            // Uses the first case-sensitive exact match among the texts and pairs that position
            // with the new slot index.
            int nPosition = Array.IndexOf(texts, stCurrentVariable) - nPositionOffset;
            indicesList.Add(new Tuple<int, int>(nPosition, nIndex));
        }
        #endregion

        #region Fields
        private readonly VarFlag VARFLAG_INPUTS = VarFlag.Input | VarFlag.Inout;
        private readonly VarFlag VARFLAG_OUTPUTS = VarFlag.Output;
        #endregion
    }
}
