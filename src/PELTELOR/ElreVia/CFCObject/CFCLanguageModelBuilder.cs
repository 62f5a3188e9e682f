using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.CFCObject
{
   /// <summary>
   /// Implements all seven builder interfaces in one class. Each instance holds a mutable current
   /// item and position, and every build call made through that instance shares them.
   /// </summary>
   internal class CFCLanguageModelBuilder : ICFCLanguageModelBuilder7, ICFCLanguageModelBuilder6, ICFCLanguageModelBuilder5, ICFCLanguageModelBuilder4, ICFCLanguageModelBuilder3, ICFCLanguageModelBuilder2, ICFCLanguageModelBuilder
    {
        /// <summary>
        /// The builder must not be null. This check is what lets every other method call m_builder
        /// without testing it.
        /// </summary>
        internal CFCLanguageModelBuilder(ILanguageModelBuilder5 builder)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");
            m_builder = builder;
        }
        /// <summary>
        /// The position attached to created nodes. It is null whenever CurrentItem is null.
        /// </summary>
        IExprementPosition CurrentPosition
        {
            get
            {
                return _currentPosition;
            }
        }

        public ICFCItem CurrentItem
        {
            get
            {
                return _currentItem;
            }
            // The position is recomputed only when a different item reference is assigned, so
            // assigning the same item again keeps the existing position object. Assigning null
            // clears both the item and the position.
            set
            {
                if (value != _currentItem)
                {
                    _currentItem = value;
                    _currentPosition = _currentItem == null ? null : m_builder.CreateExprementPosition(_currentItem.Id);
                }
            }
        }

        /// <summary>
        /// Both snippet parsers forward to the wrapped builder with a fixed true flag and do not
        /// use the current position.
        /// </summary>
        public ISequenceStatement ParseInterfaceSnippet(string snippet)
        {
            return m_builder.ParseInterfaceSnippet(snippet, true);
        }
        public ISequenceStatement2 ParseSTSnippet(string snippet)
        {
            return m_builder.ParseSTSnippet(snippet, true);
        }
        /// <summary>
        /// Items that can describe themselves build their expression through this builder's own
        /// methods, under their own position. Other items supply text that is parsed directly,
        /// without a position prefix.
        /// </summary>
        public IExpression GetExpressionForItem(ICFCItem item, int index)
        {
            if (item == null)
                return null;
            if (item is ICanProvideStructuredLanguageModel)
            {
                // Saved so that the caller's current item is restored once the item has produced
                // its expression.
                var previousItem = _currentItem;
                CurrentItem = item;
                if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 5, 0))
                {
                    // current item is a connection, but a execution pin is requested
                    if (previousItem is ICFCConnection && item is ICFCElement && (index + ((ICFCElement)item).Inputs.Count <= ((ICFCElement)item).Texts.Count - 1))
                        CurrentItem = ((ICFCElement)item).Texts[index + ((ICFCElement)item).Inputs.Count];
                }
                var exp = ((ICanProvideStructuredLanguageModel)item).GetExpression(this, index);
                // Restores the caller's item so that later nodes built by the caller keep the
                // caller's position.
                CurrentItem = previousItem;
                return exp;
            }
            var expressionText = item.GetExpression(index);
            if (expressionText == null)
                return null;
            return m_builder.ParseExpression(expressionText, true);
        }

        public bool IsExpressionForItemAnImplicitVariable(ICFCItem item, int index)
        {
            if (item == null)
                return false;
            // Self-describing items decide this for themselves. Otherwise an expression text that
            // contains a double underscore counts as an implicit variable, and a null text does
            // not.
            if (item is ICanProvideStructuredLanguageModel)
            {
                return ((ICanProvideStructuredLanguageModel)item).IsExpressionAnImplicitVariable(this, index);
            }
            var expressionText = item.GetExpression(index);
            return expressionText != null && expressionText.Contains("__");
        }

        /// <summary>
        /// Prefixing "{p id}" embeds the current item's id in the text, so the parser stamps that
        /// position onto the result. For example, id 42 and "a+b" are parsed as "{p 42}a+b".
        /// Without a current item the text is parsed unprefixed.
        /// </summary>
        public IExpression CreateExpression(string text)
        {
            if (text == null)
                return null;
            if (CurrentItem != null)
            {
                text = String.Format("{{p {0}}}{1}", CurrentItem.Id, text);
            }
            if(APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3,5,3,80))
            {
                return m_builder.ParseExpression(null, text, true, true, out _);
            }
            return m_builder.ParseExpression(text, true);
        }
        /// <summary>
        /// Private variant for callers that know a position id but not an item. Unlike the public
        /// overload, it always adds the prefix and ignores the compiler version.
        /// </summary>
        private IExpression CreateExpression(string text, long nPosition)
        {
            if (text == null)
                return null;            
            text = String.Format("{{p {0}}}{1}", nPosition, text);
            return m_builder.ParseExpression(text, true);
        }

        public IExpression CreateVariableExpression(string text)
        {
            if (text == null)
                return null;
            return m_builder.CreateVariableExpression(CurrentPosition, text);
        }
        /// <summary>
        /// The name is parsed as a full expression without a position prefix. The member is trimmed
        /// and becomes a plain variable at the current position, so "inst" and " out1 " give an
        /// access of out1 on inst.
        /// </summary>
        public IExpression CreateCompoAccessExpression(string name, string member)
        {
            if (name == null || member == null)
                return null;
            IExpression nameExpr = m_builder.ParseExpression(name, true);
            IVariableExpression2 memberExpr = m_builder.CreateVariableExpression(CurrentPosition, member.Trim());
            return m_builder.CreateCompoAccessExpression(CurrentPosition, nameExpr, memberExpr);
        }

        public IOperatorExpression CreateNegatedExpression(IExpression expression)
        {
            if (expression == null)
                return null;
            return m_builder.CreateOperatorExpression(CurrentPosition, Operator.UNot, expression);
        }
        /// <summary>
        /// Overload used when the position comes from another expression's id rather than from the
        /// current item.
        /// </summary>
        public IOperatorExpression CreateNegatedExpression(IExpression expression, long nPosition)
        {
            if (expression == null)
                return null;
            return m_builder.CreateOperatorExpression(m_builder.CreateExprementPosition(nPosition), Operator.UNot, expression);
        }
        /// <summary>
        /// outputAssignment selects Operator.OutputAssignment instead of Operator.Assignment. Both
        /// are placed at the current position.
        /// </summary>
        public IAssignmentExpression CreateAssignmentExpression(IExpression lhs, IExpression rhs, bool outputAssignment)
        {
            var op = outputAssignment ? Operator.OutputAssignment : Operator.Assignment;
            return m_builder.CreateAssignmentExpression(CurrentPosition, lhs, rhs, op);
        }

        public IStatement CreateErrorStatement(string pattern, params object[] args)
        {
            var errorText = String.Format(pattern, args);
            errorText = errorText.Replace("'", "$'");
            var text = String.Format("error '{0}'", errorText);
            return m_builder.CreatePragmaStatement2(CurrentPosition, text);
        }

        /// <summary>
        /// Maps the set, reset or ref choice onto the matching assignment operator. Any other value
        /// gives a plain assignment.
        /// </summary>
        public IStatement CreateAssignmentStatement(IExpression lhs, IExpression rhs, SetResetRef setResetRef, bool noBp)
        {
            Operator op;
            switch (setResetRef)
            {
                case SetResetRef.Set:
                    op = Operator.AssignmentSet;
                    break;
                case SetResetRef.Reset:
                    op = Operator.AssignmentReset;
                    break;
                case SetResetRef.Ref:
                    op = Operator.AssignmentRef;
                    break;
                default:
                    op = Operator.Assignment;
                    break;
            }
            var assignment = m_builder.CreateAssignmentExpression(CurrentPosition, lhs, rhs, op);
            var statement = m_builder.CreateExpressionStatement(assignment);
            if (noBp)
            {

                var nobp = m_builder.CreatePragmaStatement2(CurrentPosition, "nobp");
                var bp = m_builder.CreatePragmaStatement2(CurrentPosition, "bp");
                var sequence = m_builder.CreateSequenceStatement(CurrentPosition);
                sequence.AddStatement(nobp);
                sequence.AddStatement(statement);
                sequence.AddStatement(bp);
                return sequence;
            }
            return statement;
        }

        /// <summary>
        /// Labels are trimmed here and in CreateLabelStatement, so surrounding spaces cannot make a
        /// jump and its label differ. A null label passes through unchanged.
        /// </summary>
        public IJumpStatement CreateJumpStatement(string label)
        {
            if (label != null)
                label = label.Trim();
            return m_builder.CreateJumpStatement(CurrentPosition, null, label);
        }

        public ILabelStatement CreateLabelStatement(string label)
        {
            if (label != null)
                label = label.Trim();
            return m_builder.CreateLabelStatement(CurrentPosition, label);
        }

        public IReturnStatement CreateReturnStatement()
        {
            return m_builder.CreateReturnStatement(CurrentPosition, null);
        }

        public IIfStatement CreateIfStatement(IExpression condition, IStatement thenBlock)
        {
            var statement = m_builder.CreateSequenceStatement(CurrentPosition);
            var pragma = m_builder.CreatePragmaStatement2(CurrentPosition, "cfc_conditional_statement");
            statement.AddStatement(pragma);
            var nobp = m_builder.CreatePragmaStatement2(CurrentPosition, "nobp");
            statement.AddStatement(nobp);
            statement.AddStatement(thenBlock);
            var bp = m_builder.CreatePragmaStatement2(CurrentPosition, "bp");
            statement.AddStatement(bp);
            return m_builder.CreateIfStatement(CurrentPosition, condition, statement);
        }

        /// <summary>
        /// Declares each name as a hidden temporary variable of one shared type. If the type text
        /// is null or does not parse, the type parsed from "__LAZY" is used instead. All entries
        /// share the current position.
        /// </summary>
        public IVariableDeclarationListStatement CreateImplicitVariableDeclarations(IEnumerable<string> variableNames, string type, string action)
        {
            var sequence = m_builder.CreateSequenceStatement(CurrentPosition);
            ICompiledType targetType;
            if (type != null)
            {
                targetType = m_builder.ParseType(type, false);
                if (targetType == null)
                    targetType = m_builder.ParseType("__LAZY", false);
            }
            else
                targetType = m_builder.ParseType("__LAZY", false);

            string textAction = null;
            if (action != null)
            {
                textAction = String.Format("attribute 'action':='{0}'", action);
            }

            // For each variable, the optional action attribute comes first, then the hide
            // attribute, then the declaration itself.
            foreach (var variableName in variableNames)
            {
                if (textAction != null)
                {
                    var actionPragma = m_builder.CreatePragmaStatement2(CurrentPosition, textAction);
                    sequence.AddStatement(actionPragma);
                }
                var hideAttribute = m_builder.CreatePragmaStatement2(CurrentPosition, "attribute 'hide'");
                sequence.AddStatement(hideAttribute);
                var statement = m_builder.CreateVariableDeclarationStatement(CurrentPosition, variableName, targetType, null, null);
                sequence.AddStatement(statement);                
            }
            return m_builder.CreateVariableDeclarationListStatement(CurrentPosition, VarFlag.VarTemp, sequence);
        }
        public ISequenceStatement CreateSequenceStatement()
        {
            return m_builder.CreateSequenceStatement(CurrentPosition);
        }

        /// <summary>
        /// Forwards to the full overload with bPrefix false, so all inputs stay inside the call
        /// expression.
        /// </summary>
        public IStatement CreateCallStatement(IExpression target, bool negate, string callee, List<IAssignmentExpression> inputAssignments, List<IOutputAssignmentExpression> outputAssignments)
        {
            return this.CreateCallStatement(target, negate, callee, inputAssignments, outputAssignments, false);
        }

        /// <summary>
        /// Asserts that instance has the type named by name. For a qualified action name, the part
        /// after the last dot is dropped, so "FB_Ctrl.Start" is checked against "FB_Ctrl". A name
        /// without a dot is used whole.
        /// </summary>
        public IStatement CreateTypeAssertionStatement(string instance, string name, bool qualifiedActionName)
        {
            string errorText;
            IExpression expression;
            ICompiledType compiledType;
            string actionType;
            if (qualifiedActionName)
            {
                var lastIndexOf = name.LastIndexOf('.');
                if (lastIndexOf >= 0)
                    actionType = name.Substring(0, lastIndexOf);
                else
                    actionType = name;
            }
            else
            {
                actionType = name;
            }
            errorText = String.Format(CFCObject.Strings.NotAnInstanceOf, instance, actionType);
            // The message is built from a resource string, and any $' in the result is turned back
            // into a plain quote.
            errorText = errorText.Replace("$'", "'");
            expression = m_builder.ParseExpression(instance, true);
            compiledType = m_builder.ParseType(actionType, false);
            // If the type text does not parse, an empty statement is returned, so the caller still
            // receives a statement.
            if (compiledType != null)
            {
                var reference = m_builder.CreateVariableReference(CurrentPosition, expression);
                var hasType = m_builder.CreateHasTypeExpression(CurrentPosition, reference, compiledType);
                return m_builder.CreatePragmaAssertion(CurrentPosition, hasType, errorText);
            }
            return m_builder.CreateEmptyStatement(CurrentPosition);
        }

        /// <summary>
        /// Asserts that the named type is not an enumeration and uses error as the assertion
        /// message. An unparseable type name gives an empty statement instead.
        /// </summary>
        public IStatement CreateNotIsEnumTypeAssertionStatement(string name, string error)
        {
            var compiledType = m_builder.ParseType(name, false);
            if (compiledType != null)
            {
                var isEnumTypeExpression = m_builder.CreateIsEnumTypeExpression(CurrentPosition, compiledType);
                var operatorExpression = m_builder.CreatePragmaOperatorExpression(CurrentPosition, Operator.UNot, isEnumTypeExpression, null);
                return m_builder.CreatePragmaAssertion(CurrentPosition, operatorExpression, error);
            }
            return m_builder.CreateEmptyStatement(CurrentPosition);
        }

        /// <summary>
        /// Pairs an assignment with a negate flag. The call builders read this flag to add a
        /// negating write-back after the call.
        /// </summary>
        public IOutputAssignmentExpression CreateOutputAssignmentExpression(IAssignmentExpression assignmentExpression, bool negate)
        {
            return new OutputAssignmentExpression(assignmentExpression, negate);
        }
        /// <summary>
        /// Returns true only for non-null text that the wrapped builder parses as a type.
        /// </summary>
        public bool IsValidTypeSpecification(string name)
        {
            return name != null && m_builder.ParseType(name, false) != null;
        }
        public IStatement CreateWarningStatement(string pattern, params object[] args)
        {
            var errorText = String.Format(pattern, args);
            errorText = errorText.Replace("'", "$'");
            var text = String.Format("warning '{0}'", errorText);
            return m_builder.CreatePragmaStatement2(CurrentPosition, text);
        }
        /// <summary>
        /// Makes the text the current item while building, so the variable carries the text's own
        /// position, and then restores the previous item.
        /// </summary>
        public IExpression CreateVariableExpression(ICFCText name)
        {
            if (name == null)
                return null;
            var previousItem = _currentItem;
            CurrentItem = name;
            var expression = m_builder.CreateVariableExpression(CurrentPosition, name.Text);
            CurrentItem = previousItem;
            return expression;
        }
        /// <summary>
        /// Declares one hidden temporary variable initialised by calling stMethod; "Init" becomes
        /// the initialiser "Init()". The type falls back to "__LAZY" in the same way as for
        /// implicit declarations.
        /// </summary>
        public IStatement CreateParameterInitializationStatement(string stVariable, string stVariableType, string stMethod)
        {
            var sequence = m_builder.CreateSequenceStatement(CurrentPosition);
            ICompiledType targetType;
            if (stVariableType != null)
            {
                targetType = m_builder.ParseType(stVariableType, false);
                if (targetType == null)
                    targetType = m_builder.ParseType("__LAZY", false);
            }
            else
                targetType = m_builder.ParseType("__LAZY", false);

            var hideAttribute = m_builder.CreatePragmaStatement2(CurrentPosition, "attribute 'hide'");
            sequence.AddStatement(hideAttribute);
            var initializeExpression = m_builder.ParseInitialisation(String.Format("{0}()", stMethod));
            var declaration = m_builder.CreateVariableDeclarationStatement(null, stVariable, targetType, initializeExpression, null);
            sequence.AddStatement(declaration);
            return m_builder.CreateVariableDeclarationListStatement(CurrentPosition, VarFlag.VarTemp, sequence);
        }
        public IVariableDeclarationListStatement CreateImplicitVariableDeclarations(IDictionary<long, string> variableNames, string type, string action)
        {
            var sequence = m_builder.CreateSequenceStatement(CurrentPosition);
            ICompiledType targetType;
            if (type != null)
            {
                targetType = m_builder.ParseType(type, false);
                if (targetType == null)
                    targetType = m_builder.ParseType("__LAZY", false);
            }
            else
                targetType = m_builder.ParseType("__LAZY", false);

            string textAction = null;
            if (action != null)
            {
                textAction = String.Format("attribute 'action':='{0}'", action);
            }
                        
            foreach (var variableName in variableNames)
            {
                var pos = m_builder.CreateExprementPosition(variableName.Key);
                if (textAction != null)
                {
                    var actionPragma = m_builder.CreatePragmaStatement2(pos, textAction);
                    sequence.AddStatement(actionPragma);
                }
                var hideAttribute = m_builder.CreatePragmaStatement2(pos, "attribute 'hide'");
                sequence.AddStatement(hideAttribute);
                var statement = m_builder.CreateVariableDeclarationStatement(pos, variableName.Value, targetType, null, null);
                sequence.AddStatement(statement);                
            }
            return m_builder.CreateVariableDeclarationListStatement(CurrentPosition, VarFlag.VarTemp, sequence);
        }

        /// <summary>
        /// Positional counterpart of CreateCallStatement: the call takes its input arguments in
        /// order instead of as named assignments. A null argument list is treated as empty.
        /// </summary>
        public IStatement CreateNonFormalCallStatement(IExpression target, bool negate, string callee, IList<IExpression> inputarguments, IList<IOutputAssignmentExpression> outputAssignments)
        {
            if (inputarguments == null)
                inputarguments = new List<IExpression>();
            var outputAssignmentExpressions = new List<IAssignmentExpression>();
            var expressionsToSetBack = new List<IExpression>();
            if (outputAssignments != null)
            {
                // Output assignments are unwrapped. For negated ones the RValue is remembered and
                // overwritten with its own negation after the call, so an output bound to x with
                // negate gives the call followed by x := NOT x.
                foreach (var assign in outputAssignments)
                {
                    outputAssignmentExpressions.Add(assign.AssignmentExpression);
                    if (assign.Negate)
                        expressionsToSetBack.Add(assign.AssignmentExpression.RValue);
                }
            }
            var calleeExpr = m_builder.ParseExpression(callee, true);
            IExpression call = m_builder.CreateNonFormalCallExpression(CurrentPosition, calleeExpr, null, null, inputarguments, outputAssignmentExpressions);
            // With a target, the sequence and the assignment of the call result take the target's
            // position. Without one, the call becomes a standalone expression statement.
            var sequence = m_builder.CreateSequenceStatement(target == null ? CurrentPosition : m_builder.CreateExprementPosition(target.Position.Position));
            if (target != null)
            {
                // negate inverts only the call result that is assigned to the target, and it has
                // no effect when there is no target.
                if (negate)
                    call = m_builder.CreateOperatorExpression(CurrentPosition, Operator.UNot, call);
                var stm = m_builder.CreateAssignmentStatement(m_builder.CreateExprementPosition(target.Position.Position), target, call);
                sequence.AddStatement(stm);
            }
            else
            {
                var stm = m_builder.CreateExpressionStatement(call);
                sequence.AddStatement(stm);
            }

            foreach (var es in expressionsToSetBack)
            {
                var nex = CreateNegatedExpression(es);
                var stm = m_builder.CreateAssignmentStatement(CurrentPosition, es, nex);
                sequence.AddStatement(stm);

            }
            return sequence;
        }

        /// <summary>
        /// Formal call builder. It collects negated outputs for a write-back, optionally moves the
        /// inputs out of the call, then emits either the call or an assignment of its result, and
        /// finally the write-backs.
        /// </summary>
        public IStatement CreateCallStatement(IExpression target, bool negate, string callee, List<IAssignmentExpression> inputAssignments, List<IOutputAssignmentExpression> outputAssignments, bool bPrefix, List<IAssignmentExpression> inoutAssignments = null)
        {
            if (inputAssignments == null)
                inputAssignments = new List<IAssignmentExpression>();
            var outputAssignmentExpressions = new List<IAssignmentExpression>();
            var expressionsToSetBack = new List<IExpression>();
            if (outputAssignments != null)
            {
                foreach (var assign in outputAssignments)
                {
                    outputAssignmentExpressions.Add(assign.AssignmentExpression);
                    if (assign.Negate)                    
                        expressionsToSetBack.Add(assign.AssignmentExpression.RValue);                    
                }
            }
            var calleeExpr = m_builder.ParseExpression(callee, true);
            var sequence = m_builder.CreateSequenceStatement(target == null ? CurrentPosition : m_builder.CreateExprementPosition(target.Position.Position));

            if(bPrefix && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3,5,11,0))
            {
                foreach (var input in inputAssignments)
                {
                    // The left side is rebuilt as text and parsed through CreateExpression, so it
                    // carries the current item's position prefix.
                    var lhsExpression = CreateExpression(calleeExpr.ToString() + "." + input.LValue.ToString());
                    var statement = this.CreateAssignmentStatement(lhsExpression, input.RValue, SetResetRef.None, true);
                    sequence.AddStatement(statement);
                }
                inputAssignments.Clear();

                if(inoutAssignments != null)
                    inputAssignments.AddRange(inoutAssignments);
            }

            IExpression call = m_builder.CreateCallExpression(CurrentPosition, calleeExpr, null, null, inputAssignments, outputAssignmentExpressions);
            if (target != null)
            {
                if(negate)
                    call = m_builder.CreateOperatorExpression(CurrentPosition, Operator.UNot, call);
                var stm = m_builder.CreateAssignmentStatement(m_builder.CreateExprementPosition(target.Position.Position), target, call);
                sequence.AddStatement(stm);
            }
            else
            {
                var stm = m_builder.CreateExpressionStatement(call);
                sequence.AddStatement(stm);
            }

            foreach (var es in expressionsToSetBack)
            {
                var nex = CreateNegatedExpression(es);
                var stm = m_builder.CreateAssignmentStatement(CurrentPosition, es, nex);
                sequence.AddStatement(stm);

            }
            return sequence;
        }

        /// <summary>
        /// Access defaults to Read. Only a pin that has a defined input value changes the access
        /// and rewrites the expression.
        /// </summary>
        public IExpression GetStructureValueInputExpression(ICFCPin inputPin, IExpression inputExpression, out ProcessValueAccess access)
        {
            access = ProcessValueAccess.Read;
            var defPin = inputPin as ICFCDefinedInputValuePin;
            if(defPin != null && defPin.HasDefinedInputValue)
            {
                access = defPin.Access;
                return GetStructureValueInputExpression(defPin.DefinedInputValue, inputExpression);
            }
            return inputExpression;
        }
        public IExpression GetStructureValueInputExpression(string stDefinedValue, IExpression inputExpression)
        {
            if (APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 13, 0) && !string.IsNullOrEmpty(stDefinedValue) && inputExpression != null)
            {
                IExpression expStructAccess = null;
                bool negated = false;
                string stInputExpression = inputExpression.ToString();
                if (inputExpression is IOperatorExpression)
                {
                    if ((inputExpression as IOperatorExpression).Code == Operator.UNot)
                    {
                        stInputExpression = (inputExpression as IOperatorExpression).Operands[0].ToString();
                        negated = true;
                    }
                }
                expStructAccess = CreateExpression(stInputExpression + "." + stDefinedValue, inputExpression.Position.Position);
                if (negated)
                {
                    expStructAccess = CreateNegatedExpression(expStructAccess, inputExpression.Position.Position);
                }
                return expStructAccess;
            }
            else
                return inputExpression;
        }

        private readonly ILanguageModelBuilder5 m_builder;
        /// <summary>
        /// Both fields are written only by the CurrentItem setter, so the position always matches
        /// the current item.
        /// </summary>
        private ICFCItem _currentItem;
        private IExprementPosition _currentPosition;
    }
}
