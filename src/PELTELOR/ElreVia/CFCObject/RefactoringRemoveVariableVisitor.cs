/*
 * Removes a variable from a CFC implementation. While visiting, texts, elements and parameters
 * whose ids have cross references are examined. Box, composer and selector texts queue their pin,
 * text and connections for deletion. Input and output elements are either queued whole with their
 * connections or have the name replaced by ST_REFACTOR. For box elements, one text gets the
 * placeholder, and parameters of elements are queued. Nothing is removed during the visit;
 * DoActionFinal applies the queued deletions at the end.
 */
using System;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.Refactoring;

using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.ActionObject;

using System.Collections.Generic;
using Declarations;
using System.Diagnostics;


namespace PELTELOR.ElreVia.CFCObject
{
    //A visitor class for refactoring remove variables
    internal class RefactoringRemoveVariableVisitor : AbstractRefactoringVisitor
    {
        /// <summary>
        /// Connections and whole elements taken out of the implementation's item list in
        /// DoActionFinal.
        /// </summary>
        private LList<ICFCItem> _items2Delete = new LList<ICFCItem>();
        /// <summary>
        /// Owning element id and text index, both taken while visiting, before anything is removed.
        /// </summary>
        private LList<Tuple<long, int>> _textsToDelete = new LList<Tuple<long, int>>();
        /// <summary>
        /// Each parameter is later removed from its element's Parameters by its id.
        /// </summary>
        private LList<Tuple<long, long>> _parametersToDelete = new LList<Tuple<long, long>>(); //Tuple<elementId, paramId>
        /// <summary>
        /// Pins are queued with their list, so the text indexes taken while visiting still match
        /// the pins of the element.
        /// </summary>
        private LList<Tuple<ICFCItemList, ICFCItem>> _pinsToDelete = new LList<Tuple<ICFCItemList, ICFCItem>>();

        public RefactoringRemoveVariableVisitor(IDictionary<long, ICrossRefCollection> dict, ICFCImplementationObject impl) : base(dict, impl)
        {
        }

        /// <summary>
        /// Order matters: connections and elements go first, then texts by stored index, from the
        /// highest down, then pins and parameters. Ids no longer found are skipped.
        /// </summary>
        protected override void DoActionFinal(ICFCImplementationObject item)
        {
            foreach (ICFCItem itemToDelete in _items2Delete)
            {
                // Connections and elements go first; deleted elements then make Find return
                // nothing for their queued texts and parameters.
                _impl.Items.Remove(itemToDelete);
            }

            // Indexes were captured before any removal; taking the highest first keeps the
            // lower ones of the same element in place.
            _textsToDelete.Sort((left, right) => right.Item2.CompareTo(left.Item2));
            foreach (Tuple<long, int> textToDelete in _textsToDelete)
            {
                ICFCElement oElement = _impl.Find(textToDelete.Item1) as ICFCElement;
                if (oElement != null)
                {
                    oElement.Texts.RemoveAt(textToDelete.Item2);
                }
            }

            foreach (Tuple<ICFCItemList, ICFCItem> pinToDelete in _pinsToDelete)
            {
                // Pins are removed by reference from the list captured with them, so the order of
                // these removals does not matter.
                pinToDelete.Item1.Remove(pinToDelete.Item2);
            }

            foreach (Tuple<long, long> parameterToDelete in _parametersToDelete)
            {
                ICFCElement oElement = _impl.Find(parameterToDelete.Item1) as ICFCElement;
                if (oElement != null)
                {
                    oElement.Parameters.Remove(parameterToDelete.Item2);
                }
            }
        }

        protected override void DoAction(ICFCText item)
        {
            // TryGetValue sets the out value to null on a miss, so no collection is carried over
            // from an earlier item.
            _dict.TryGetValue(item.Id, out _crossRefsInUse);
            if (_crossRefsInUse != null)
            {
                foreach (ICrossReferenceNode crossReference in _crossRefsInUse)  // go through cross references of an element of a FBD. CFC elements have 1 cross ref, with nodes of each text of the object (text, instance name)
                {
                    IRefactoringRemoveVariableOperation removeVariableOperation = _crossRefsInUse[crossReference] as IRefactoringRemoveVariableOperation;

                    Debug.Assert(_crossRefsInUse.Count == 1);

                    ICFCItem owningItem = null;
                    if (item != null && item.OwningList != null && item.OwningList.Owner is ICFCItem)
                    {
                        owningItem = item.OwningList.Owner as ICFCItem;
                    }

                    AbstractCFCElement element = owningItem as AbstractCFCElement;
                    if (element != null)
                    {
                        // The text's position in its element decides which pin it belongs to in
                        // the handlers below.
                        int nIndexText = element.Texts.IndexOf(item);

                        if (element is CFCBoxElement)
                        {
                            HandleBox(element, nIndexText);
                        }
                        else if (element is CFCComposerElement)
                        {
                            HandleComposer(element, nIndexText);
                        }
                        else if (element is CFCSelectorElement)
                        {
                            HandleSelector(element, nIndexText);
                        }
                        else if (element is CFCInputElement || element is CFCOutputElement)
                        {
                            HandleInputOrOutput(element, crossReference, removeVariableOperation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The name is not deleted from the text; the span at the node's offset is replaced by
        /// ST_REFACTOR, and only when CanChangeText accepts it.
        /// </summary>
        private void HandleText(ICFCText item, ICrossReferenceNode node, IRefactoringRemoveVariableOperation removeVariableOperation)
        {
            if (CanChangeText(item.Text, removeVariableOperation.Name, ST_REFACTOR, node.PositionOffset, node.Length))
            {
                ReplaceText(item, ST_REFACTOR, node.PositionOffset, node.Length);
                _bModified = true;
            }
        }

        /// <summary>
        /// Box texts list inputs first, then outputs. A text index below the input count is that
        /// input; otherwise the output index is the text index minus the input count. Example: 3
        /// inputs, text index 4 gives output 1. An input has at most one connection; an output can
        /// have several.
        /// </summary>
        private void HandleBox(AbstractCFCElement element, int nIndexText)
        {
            _bModified = true;

            if (nIndexText <= element.Inputs.Count - 1)
            {
                ICFCConnection oInputConnection = element.GetInputConnection(nIndexText);
                if (oInputConnection != null)
                {
                    _items2Delete.Add(oInputConnection);
                }

                _textsToDelete.Add(new Tuple<long, int>(element.Id, nIndexText));
                _pinsToDelete.Add(new Tuple<ICFCItemList, ICFCItem>(element.Inputs, element.Inputs[nIndexText]));
            }
            else
            {
                foreach (ICFCConnection oOutputConnection in element.GetOutputConnections(nIndexText - element.Inputs.Count))
                {
                    _items2Delete.Add(oOutputConnection);
                }

                _textsToDelete.Add(new Tuple<long, int>(element.Id, nIndexText));
                _pinsToDelete.Add(new Tuple<ICFCItemList, ICFCItem>(element.Outputs, element.Outputs[nIndexText - (element.Inputs.Count)]));
            }
        }

        /// <summary>
        /// Selector texts run one ahead of the outputs, so text index 2 maps to output 1 and its
        /// connections.
        /// </summary>
        private void HandleSelector(AbstractCFCElement element, int nIndexText)
        {
            _bModified = true;
            foreach (ICFCConnection oOutputConnection in element.GetOutputConnections(nIndexText - 1))
            {
                _items2Delete.Add(oOutputConnection);
            }

            _textsToDelete.Add(new Tuple<long, int>(element.Id, nIndexText));
            _pinsToDelete.Add(new Tuple<ICFCItemList, ICFCItem>(element.Outputs, element.Outputs[nIndexText - 1]));
        }

        /// <summary>
        /// Composer texts match inputs one to one; the input connection, text and pin of that index
        /// are queued.
        /// </summary>
        private void HandleComposer(AbstractCFCElement element, int nIndexText)
        {
            _bModified = true;

            ICFCConnection oInputConnection = element.GetInputConnection(nIndexText);
            Debug.Assert(oInputConnection != null);
            _items2Delete.Add(oInputConnection);

            _textsToDelete.Add(new Tuple<long, int>(element.Id, nIndexText));
            _pinsToDelete.Add(new Tuple<ICFCItemList, ICFCItem>(element.Inputs, element.Inputs[nIndexText]));
        }

        protected override void DoAction(ICFCElement item)
        {
            _dict.TryGetValue(item.Id, out _crossRefsInUse);
            if (_crossRefsInUse != null)
            {
                AbstractCFCElement element = item as AbstractCFCElement;

                foreach (ICrossReferenceNode crossReference in _crossRefsInUse)
                {
                    IRefactoringRemoveVariableOperation removeVariableOperation = _crossRefsInUse[crossReference] as IRefactoringRemoveVariableOperation;
                    // The flag is set for every node in the collection, before the element kind is
                    // checked.
                    _bModified = true;

                    if (element is CFCComposerElement)
                    {
                        // Every composer text equal to the removed name loses its input and text;
                        // the loop index is not adjusted, since pins and texts are only queued.
                        for (int i = 0; i < element.Texts.Count; i++)
                        {
                            if ((element.Texts[i] as ICFCText).Text.Equals(removeVariableOperation.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                HandleComposer(element, i);
                            }
                        }
                    }
                    else if (element is CFCInputElement || element is CFCOutputElement)
                    {
                        HandleInputOrOutput(element, crossReference, removeVariableOperation);
                    }
                    else if (element is CFCBoxElement)
                    {
                        // Only the text after all pin texts plus one is handled: with 2 inputs and
                        // 1 output, that is text 4.
                        HandleText(element.Texts[element.Inputs.Count + element.Outputs.Count + 1] as ICFCText, crossReference, removeVariableOperation);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the expression at the cross-reference position. When it is an assignment whose
        /// right side has side effects, or the element is an input, the element stays and the name
        /// in its first text becomes ST_REFACTOR. Otherwise, the output element is queued for
        /// deletion together with its input connection.
        /// </summary>
        private void HandleInputOrOutput(AbstractCFCElement element, ICrossReferenceNode node, IRefactoringRemoveVariableOperation removeVariableOperation)
        {
            IPreCompileContext oPreCompileContext;
            IAssignmentExpression assignmentExpression =  APEnvironment.LanguageModelMgr.FindExpressionAtSourcePosition(node.AccessInfo.Position, WhatToFind.Expression, out oPreCompileContext) as IAssignmentExpression;

            if (assignmentExpression != null)
            {
                ISignature4 oSignature = (ISignature4)oPreCompileContext.GetSignature(node.AccessInfo.Position.ObjectGuid);

                if (Common.PreCompileUtilities7.ExpressionHasSideEffects(assignmentExpression.RValue, oSignature, oPreCompileContext as IPreCompileContext9) || element is CFCInputElement)
                {
                    HandleText(element.Texts[0] as ICFCText, node, removeVariableOperation);

                    return;
                }

                if (element is CFCInputElement)
                {
                    foreach (ICFCConnection oOutputConnection in element.GetOutputConnections(0))
                    {
                        _items2Delete.Add(oOutputConnection);
                    }
                }
                else
                {
                    ICFCConnection oInputConnection = element.GetInputConnection(0);
                    _items2Delete.Add(oInputConnection);
                }
                _items2Delete.Add(element);
                _bModified = true;
            }
            else
            {
                // Not an assignment: the element is kept and only its text gets the placeholder.
                HandleText(element.Texts[0] as ICFCText, node, removeVariableOperation);
            }
        }

        /// <summary>
        /// A parameter with cross references is queued for deletion only when its owning list
        /// belongs to an element.
        /// </summary>
        protected override void DoAction(ICFCParameter item)
        {
            _dict.TryGetValue(item.Id, out _crossRefsInUse);

            if (_crossRefsInUse != null)
            {
                ICFCItem itemOwner = null;
                if (item != null && item.OwningList != null && item.OwningList.Owner is ICFCItem)
                {
                    itemOwner = item.OwningList.Owner as ICFCItem;
                }

                if (itemOwner is ICFCElement)
                {
                    _bModified = true;
                    _parametersToDelete.Add(new Tuple<long, long>(itemOwner.Id, item.Id));
                }
            }
        }
    }
}
