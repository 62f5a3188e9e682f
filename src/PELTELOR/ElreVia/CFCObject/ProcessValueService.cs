#region Using Directives

using PELTELOR.ElreVia.Core.Objects;
using System;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Collections.Generic;

using ICFCPin           = PELTELOR.ElreVia.CFCObject.ICFCPin;
using ICFCConnection    = PELTELOR.ElreVia.CFCObject.ICFCConnection;
using ICFCItem          = PELTELOR.ElreVia.CFCObject.ICFCItem;
using ICFCLanguageModelBuilder = PELTELOR.ElreVia.CFCObject.ICFCLanguageModelBuilder;

#endregion

namespace PELTELOR.ElreVia.CFCObject {
    public static class ProcessValueService {  
        public static readonly string ST_ATTRIBUTE_PROCESS_VALUE = "ProcessValue";           
        public static IInternalTestProcessValueService _internalTestProcessValueService = null;

        internal static bool HasProcessValue(ICFCPin pin, out string processValue, out ISignature owningSignature){
            // Only pins of this type can carry a process value. Any other pin yields false, with
            // an empty name and a null signature.
            AbstractDefinedInputValuePin variablePin = pin as AbstractDefinedInputValuePin;
            processValue = String.Empty;
            owningSignature = null;
            if(variablePin != null) {
                processValue = variablePin.ProcessValueWithoutCache?.Item1;
                owningSignature = variablePin.ProcessValueWithoutCache?.Item2; 
                // The null-conditional accesses leave processValue null when no value is set. The
                // result is true only when a member name was found.
                return !String.IsNullOrEmpty(processValue);
            }
            return false;
        }
        /// <summary>
        /// dependency injection for testing
        /// </summary>
        internal static bool HasProcessValue(ICFCImplementationObject impl, string stType){
            // An injected test service replaces the whole lookup, including the null and empty
            // checks below.
            if(_internalTestProcessValueService != null) return _internalTestProcessValueService.HasProcessValue(impl, stType);                      
            if(impl == null || String.IsNullOrEmpty(stType)) return false;

            // Only the first signature that matches the type name is examined; other matches are
            // ignored.
            var signature = APEnvironment.LanguageModelMgr.FindSignaturesByName(
                impl.OwnerObject.MetaObject.ProjectHandle, 
                impl.OwnerObject.MetaObject.ObjectGuid, 
                stType)
                .FirstOrDefault();
            
            var processValueVariable = signature?.All.FirstOrDefault(variable => variable.HasAttribute(ST_ATTRIBUTE_PROCESS_VALUE));
            return processValueVariable != null;

        }
        /// <summary>
        /// dependency injection for testing
        /// </summary>
        internal static Tuple<IVariable, ISignature> GetProcessVariable(ICFCImplementationObject impl, ICFCPin pin){
            // An injected test service takes precedence over the real lookup.
            if(_internalTestProcessValueService != null) return _internalTestProcessValueService.GetProcessVariable(impl, pin);
            if(impl == null || pin == null) return null;         
            
            // Every failure during resolution is swallowed and reported as null, the same as "no
            // process variable".
            try {                
                var projectHandle       = impl.OwnerObject.MetaObject.ProjectHandle;
                var implementationGuid  = impl.OwnerObject.MetaObject.ObjectGuid;
                IPreCompileContext precompileContext = Common.GetPrecompileContext(projectHandle, implementationGuid);
                
                // Only the first connection associated with the pin is inspected.
                var connection = Common.GetAssociatedConnections(impl, pin).FirstOrDefault() as CFCConnection;
                if(connection != null && precompileContext != null) {
                    // The text at index 0 of the connection is treated as the source identifier to
                    // resolve.
                    var source = connection.GetTextAt(0, true);
                    if(!String.IsNullOrEmpty(source)) {
                        var identifierInfo = precompileContext.GetIdentifierInfo(implementationGuid, source);
                        if(identifierInfo != null && identifierInfo.Length > 0) {
                            var info = identifierInfo[0];
                            // Only user-defined types are looked up; elementary types never have a
                            // process value member.
                            if(info.Signature != null && info.Type != null && info.Type.Class == TypeClass.Userdef){
                                var signature = APEnvironment.LanguageModelMgr.FindSignaturesByName(projectHandle, implementationGuid, info.Type.ToString()).FirstOrDefault();
                                var variable = signature?.All.FirstOrDefault(x => x.HasAttribute(ST_ATTRIBUTE_PROCESS_VALUE));
                                if(variable != null) {
                                    // Item1 is the member marked with the ProcessValue attribute,
                                    // and Item2 is the signature of the structured type that
                                    // contains it.
                                    return new Tuple<IVariable, ISignature>(variable, signature);
                                }
                            }
                        }
                    }
                }
            }catch {}
            return null;
        }
        /// <summary>
        /// Checks incoming pin whether has process value.
        /// Returns the compare statement which defined as expression.        
        /// </summary>
        internal static IList<string> GetEarlyExpressions(ICFCPin pin, ICFCLanguageModelBuilder builder, ICFCConnection connection, IExpression rhs, IExpression lhs) {                       
            List<string> compareStatement = null;
            if(HasProcessValue(pin, out string processValue, out ISignature owningSignature)) {
                if(owningSignature != null) { 
                    //Here the STType variable is from a complete signature, since the output must be divided at top level 
                    //(i.e STType.XYZ expressions could not coexist with a simple variable in ST)
                    if((pin.Negated && !connection.SourcePin.Negated) || (connection.SourcePin.Negated && !pin.Negated)) {
                        // Every member of the owning type is copied separately, so each produces
                        // one assignment. Only the member whose name equals the process value,
                        // compared case-insensitively, is wrapped in a negation.
                        foreach(var subVariable in owningSignature.All) {
                            // A negated source already arrives as NOT(...), and a member cannot be
                            // accessed on that; the NOT is stripped here and re-applied only to
                            // the process value member.
                            string rhsString = connection.SourcePin.Negated ? RemoveNOTOperator(rhs) : rhs.ToString();                            
                            IExpression source = builder.CreateCompoAccessExpression(rhsString, subVariable.OrgName);                                                                                    
                            if(subVariable.OrgName.Equals(processValue, StringComparison.InvariantCultureIgnoreCase))
                                source = builder.CreateNegatedExpression(source);
                            var target       = builder.CreateCompoAccessExpression(lhs.ToString(), subVariable.OrgName);
                            if(compareStatement == null) compareStatement = new List<string>();
                            //The "LNarrow"-conversion is not setted for the expiration. This is relevant for compare statement.
                            compareStatement.Add(builder.CreateAssignmentExpression(target, source, false).ToString());
                        }
                        // The early return keeps the both-negated branch below from adding a
                        // second statement for the same connection.
                        return compareStatement;
                    }                               
                }               
                // This is also reached when the owning signature is null. In that case the
                // exclusive-negation split is skipped, and nothing is produced unless both ends
                // are negated.
                if(pin.Negated && connection.SourcePin.Negated) {                    
                    //REVAL-849: extra compare statement should be inserted (in this case already the input is negated and therefore the rhs is expressed as NOT(var1).)                    
                    string rhsString = RemoveNOTOperator(rhs);
                    if(compareStatement == null) compareStatement = new List<string>();
                    //The "LNarrow"-conversion is not setted for the expiration. This is relevant for compare statement.
                    compareStatement.Add(builder.CreateAssignmentExpression(lhs, builder.CreateVariableExpression(rhsString), false).ToString());                    
                } 
            }
            // Null, not an empty list, means that no extra statement is needed; callers have to
            // check for null.
            return compareStatement;                       
        }
        /// <summary>
        /// Checks incoming pin whether has process value.
        /// Returns the compare statement which defined as string.
        /// This method can be called from Global Code Generator, when the draft was not created.
        /// </summary>
        internal static IList<string> GetEarlyExpressions(ICFCPin pin, ICFCConnection connection, string rhs, string lhs) {
            // The builder is created here because this overload has no draft builder available.
            // CurrentItem is null when the pin has no owning list or its owner is not an item.
            CFCLanguageModelBuilder builder = new CFCLanguageModelBuilder(APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5) {
                CurrentItem = pin.OwningList?.Owner as ICFCItem
            };
            List<string> compareStatement = null;
            if(HasProcessValue(pin, out string processValue, out ISignature owningSignature)) {
                if(owningSignature != null) { 
                    if((pin.Negated && !connection.SourcePin.Negated) || (connection.SourcePin.Negated && !pin.Negated)) {                        
                        //Here the STType variable is from a complete signature, since the output must be divided at top level 
                        //(i.e STType.XYZ expressions could not coexist with a simple variable in ST)
                        foreach(var subVariable in owningSignature.All) {
                            // Here rhs is already a string, so the string overload strips the
                            // first textual NOT wherever it appears.
                            string rhsString = connection.SourcePin.Negated ? RemoveNOTOperator(rhs) : rhs.ToString();                            
                            IExpression source = builder.CreateCompoAccessExpression(rhsString, subVariable.OrgName);                                                                                    
                            if(subVariable.OrgName.Equals(processValue, StringComparison.InvariantCultureIgnoreCase))
                                source = builder.CreateNegatedExpression(source);
                            var target       = builder.CreateCompoAccessExpression(lhs.ToString(), subVariable.OrgName);
                            if(compareStatement == null) compareStatement = new List<string>();
                            //The "LNarrow"-conversion is not setted for the expiration. This is relevant for compare statement.
                            compareStatement.Add(builder.CreateAssignmentExpression(target, source, false).ToString());
                        }
                        return compareStatement;
                    }                               
                }
                if(pin.Negated && connection.SourcePin.Negated) {
                    //REVAL-849: extra compare statement should be inserted (in this case already the input is negated and therefore the rhs is expressed as NOT(var1).)                    
                    string rhsString = RemoveNOTOperator(rhs);
                    if(compareStatement == null) compareStatement = new List<string>();
                    //The "LNarrow"-conversion is not setted for the expiration. This is relevant for compare statement.
                    compareStatement.Add(builder.CreateAssignmentExpression(builder.CreateExpression(lhs), builder.CreateVariableExpression(rhsString), false).ToString());                    
                } 
            }
            return compareStatement;
        }                

        private static string RemoveNOTOperator(string exp) {
            if(String.IsNullOrEmpty(exp) || !exp.Contains("NOT"))
                return exp;
            int notIndex = exp.IndexOf("NOT");
            var sb = new StringBuilder(exp);
            // Only the first "NOT" is removed, as plain text; e.g. "NOT(var1)" becomes "(var1)". A
            // later NOT stays, and so does one inside a longer name, since matching ignores word
            // boundaries.
            sb.Replace("NOT", String.Empty, notIndex, "NOT".Length);
            return sb.ToString();
        }
        private static string RemoveNOTOperator(IExpression exp) {
            // The operator check means NOT is only stripped when the whole expression is a
            // negation; "a AND NOT b" is returned unchanged.
            if(exp is IOperatorExpression oper && oper.Code == ExpressionOperator.Not)
                return RemoveNOTOperator(exp.ToString());
            return exp != null ? exp.ToString() : string.Empty;
        }
    }   
}
