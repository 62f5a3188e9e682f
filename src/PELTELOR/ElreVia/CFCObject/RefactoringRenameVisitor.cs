/*
 * Renames identifiers, signatures and replaced names in CFC texts and parameters. An element visit
 * resets the cached cross references and the set of rewritten ids. The next text or parameter
 * visit looks up cross references first for its owner, then for itself, and keeps the collection
 * found for later texts and parameters until the next element visit. For each rename node, the
 * text is rewritten at the node's offset, using the shadowed texts for shadowed nodes, and
 * rewritten ids are recorded so an item is not changed twice.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;

using PELTELOR.ElreVia.Refactoring;

using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.ActionObject;

using PELTELOR.ElreVia.Utilities;
using System.Diagnostics.CodeAnalysis;

namespace PELTELOR.ElreVia.CFCObject
{
    // A visitor class for refactoring rename/sig/replace
    internal class RefactoringRenameVisitor : AbstractRefactoringVisitor
    {
        public RefactoringRenameVisitor(IDictionary<long, ICrossRefCollection> dict, ICFCImplementationObject impl): base(dict, impl)
        {
        }      

        /// <summary>
        /// Splices the replacement into the identifier at the offset, like ReplaceText, but does
        /// not record the id; the caller adds it to _refactoredItems.
        /// </summary>
        private void ReplaceParameter(ICFCParameter parameter, string stReplacement, short nPositionOffset, int length)
        {
            if (parameter == null)
            {
                throw (new ArgumentNullException("parameter"));
            }
            parameter.Identifier = parameter.Identifier.Remove(nPositionOffset, length);
            parameter.Identifier = parameter.Identifier.Insert(nPositionOffset, stReplacement);
        }

        protected override void DoAction(ICFCElement item)
        {
            _dict.TryGetValue(item.Id, out _crossRefsInUse);
            _crossRefsInUse = null; // Do not use _crossRefsInUse for elements, only for texts and parameters!
            // A new element starts with no rewritten ids, so the texts and parameters that follow
            // can be changed again.
            _refactoredItems.Clear();
        }

        protected override void DoAction(ICFCParameter item)
        {
            ICrossRefCollection crossRefsOfParent = null;

            //if parameter is in function-block instance, then the Parameter is not refactored itself, but the Owner is refactored
            if (_crossRefsInUse == null && item.OwningList != null && item.OwningList.Owner != null && item.OwningList.Owner is ICFCItem && _dict.TryGetValue((item.OwningList.Owner as ICFCItem).Id, out crossRefsOfParent))
            {
                _refactoredItems.Clear();
                _crossRefsInUse = crossRefsOfParent;
            }
            // Looks up the parameter's own entry only when neither a cached collection nor an
            // owner entry was found.
            if (_crossRefsInUse == null && _dict.TryGetValue(item.Id, out crossRefsOfParent))
            {
                _refactoredItems.Clear();
                _crossRefsInUse = crossRefsOfParent;
            }

            if (_crossRefsInUse != null)
            {
                foreach (ICrossReferenceNode crossReference in _crossRefsInUse)  // go through cross references of an element of a FBD. CFC elements have 1 cross ref, with nodes of each text of the object (text, instance name)
                {
                    IRefactoringRenameOperation renameOperation = _crossRefsInUse[crossReference] as IRefactoringRenameOperation;
                    if (renameOperation != null)
                    {
                        // Once this parameter has been rewritten, the remaining nodes are not
                        // processed for it.
                        if (_refactoredItems.Contains(item.Id))
                        {
                            return;
                        }

                        Int64 nPositionId;
                        Int16 nPositionOffset;
                        // The offset taken from the node's position is where the identifier is
                        // rewritten.
                        PositionHelper.SplitPosition(crossReference.Position, out nPositionId, out nPositionOffset);

                        string stReplacement = renameOperation.NewName;
                        string stOldName = renameOperation.OldName;
                        // Declaration nodes do not change parameter identifiers.
                        if (crossReference.AccessInfo.Access != AccessFlag.Declaration)
                        {
                            ICrossReferenceNode2 nodeExp;
                            // Shadowed nodes use their shadowed old and new texts; other nodes
                            // need an exact text match flag and use the operation's old and new
                            // names.
                            if ((nodeExp = crossReference as ICrossReferenceNode2) != null && nodeExp.Shadowed)
                            {
                                String stShadowedNewName = nodeExp.ShadowedNewText;
                                if (!string.IsNullOrEmpty(stShadowedNewName) && CanChangeText(item.Identifier, nodeExp.ShadowedOldText, stShadowedNewName, nPositionOffset, crossReference.Length))
                                {
                                    ReplaceParameter(item, stShadowedNewName, nPositionOffset, crossReference.Length);
                                    _bModified = true;
                                    _refactoredItems.Add(item.Id);
                                }
                            }
                            else if (crossReference.MatchType.HasFlag(CrossReferenceMatchType.ExactTextMatch))
                            {
                                if (CanChangeText(item.Identifier, stOldName, stReplacement, nPositionOffset, crossReference.Length))
                                {
                                    ReplaceParameter(item, stReplacement, nPositionOffset, crossReference.Length);
                                    _bModified = true;
                                    _refactoredItems.Add(item.Id);
                                }
                            }
                        }
                    }
                }
            }
        }

        [SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Existing code with no test coverage.")]
        protected override void DoAction(ICFCText item)
        {
            ICFCItem owner = item.OwningList?.Owner as ICFCItem;

            // Same lookup order as for parameters: the owner's entry first, then the text's own,
            // each only when nothing is cached yet.
            if (_crossRefsInUse == null && owner != null && _dict.TryGetValue(owner.Id, out var crossRefs))
            {
                _refactoredItems.Clear();
                _crossRefsInUse = crossRefs;
            }

            if (_crossRefsInUse == null && _dict.TryGetValue(item.Id, out crossRefs))
            {
                _refactoredItems.Clear();
                _crossRefsInUse = crossRefs;
            }

            if (_crossRefsInUse == null)
            {
                return;
            }

            foreach (ICrossReferenceNode node in _crossRefsInUse)
            {
                IRefactoringRenameOperation renameOperation = _crossRefsInUse[node] as IRefactoringRenameOperation;

                // Three outcomes: true processes the node, false with canContinue true skips to
                // the next node, and false with canContinue false stops all processing for this
                // text.
                if (!CanRefactorRename(node, item, renameOperation, out bool canContinue))
                {
                    if (canContinue)
                    {
                        continue;
                    }
                    return;
                }

                string stReplacement = renameOperation.NewName;
                string stOldName = renameOperation.OldName;
                if (node is ICrossReferenceNode2 nodeExp && nodeExp.Shadowed) // is expression
                {
                    String stShadowedNewName = nodeExp.ShadowedNewText;
                    String stOldText = nodeExp.ShadowedOldText;
                    if (!string.IsNullOrEmpty(stShadowedNewName) && CanChangeText(item.Text, stOldText, stShadowedNewName, node.PositionOffset, node.Length))
                    {
                        // For a shadowed node, input and output texts receive the plain new name,
                        // and other texts receive the shadowed new text. ReplaceText records the
                        // id in either case.
                        if (Common.IsInputOrOutputText(owner as ICFCElement, item))
                        {
                            ReplaceText(item, stReplacement, node.PositionOffset, node.Length);
                        }
                        else
                        {
                            ReplaceText(item, stShadowedNewName, node.PositionOffset, node.Length);
                        }
                        _bModified = true;
                    }
                }
                else
                {
                    // For a signature rename on a selector, the selector's first text is rewritten
                    // instead of the visited one when it equals the old name, ignoring case.
                    CFCSelectorElement selector = owner as CFCSelectorElement;
                    if (selector != null && renameOperation.Signature != null)
                    {
                        CFCText selectorText = selector.Texts[0] as CFCText;
                        if (selectorText != null && selectorText.Text.Equals(stOldName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            item = selectorText;
                        }
                    }

                    if (node.MatchType.HasFlag(CrossReferenceMatchType.ExactTextMatch)) // normal text
                    {
                        if (CanChangeText(item.Text, stOldName, stReplacement, node.PositionOffset, node.Length))
                        {
                            ReplaceText(item, stReplacement, node.PositionOffset, node.Length);
                            _bModified = true;
                        }
                        else if (!item.Text.Equals(stReplacement, StringComparison.OrdinalIgnoreCase) && !Common.IsInstanceText(item))
                        {
                            String stNewText = item.Text;
                            Int32 nIndex = item.Text.IndexOf(stOldName, StringComparison.OrdinalIgnoreCase);

                            if (nIndex >= 0)
                            {
                                // Example: text "A.Old", old "Old", new "Neu": nIndex is 2 and the
                                // text becomes "A.Neu" when either condition holds.
                                if (Common.IsComponentText(item.Text, stOldName) || renameOperation is IRefactoringRenameSignatureOperation) // "[IO] for Instance Test" : exclude inputs/outputs without ObjectId attribute
                                {
                                    stNewText = stNewText.Remove(nIndex, stOldName.Length);
                                    stNewText = stNewText.Insert(nIndex, stReplacement);
                                    item.Text = stNewText;
                                    _bModified = true;
                                    _refactoredItems.Add(item.Id);
                                }
                            }
                        }
                    }
                }
            }
        }

        //Check preconditions for refactoring
        [SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Method serves a single purpose checking several special cases. Splitting it up any further would not increase readability.")]
        private bool CanRefactorRename(ICrossReferenceNode node, ICFCText item, IRefactoringRenameOperation renameOperation, out bool canContinue)
        {
            // Checks run in order, and only the first failing check decides the outcome. An
            // already rewritten text stops the loop for this text. Missing operations, texts that
            // cannot be modified, declarations, and a mismatch between a signature rename and a
            // type text skip the node. So do variable renames of instance texts without Input
            // access, and of input or output texts without a dot under Input access.
            canContinue = true;

            if (_refactoredItems.Contains(item.Id))
            {
                canContinue = false;
                return false;
            }

            if (renameOperation == null || !item.Modifiable)
            {
                return false;
            }

            if (node.AccessInfo.Access == AccessFlag.Declaration)
            {
                return false;
            }

            bool isSignatureOperation = renameOperation is IRefactoringRenameSignatureOperation;

            if (isSignatureOperation != Common.IsTypeText(item))
            {
                return false;
            }

            if (renameOperation is IRefactoringRenameVariableOperation && ((node.AccessInfo?.Access != AccessFlag.Input && Common.IsInstanceText(item)) || (node.AccessInfo?.Access == AccessFlag.Input && Common.IsInputOrOutputText(item) && !item.Text.Contains("."))))
            {
                return false;
            }

            if (isSignatureOperation)
            {
                var signature = renameOperation.Signature;

                // Signature rename: an input or output text equal to the signature's name is left
                // alone unless the POU is a program or a method.
                if (signature != null && Common.IsInputOrOutputText(item) && signature.OrgName.Equals(item.Text, StringComparison.OrdinalIgnoreCase)
                     && signature.POUType != LanguageModelIdentifiers.OPTYPE_PROGRAM && signature.POUType != LanguageModelIdentifiers.OPTYPE_METHOD)
                {
                    // Signature has been refactored and matches a text within this block 
                    canContinue = false;
                    return false;
                }
            }
            return true;
        }
    }
}
