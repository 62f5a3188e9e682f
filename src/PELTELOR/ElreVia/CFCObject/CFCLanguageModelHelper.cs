using System;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CFCObject
{
    /// <summary>
    /// Provides operation supporting systematic editing of languagemodels in cfc resource files.
    /// </summary>
    [TypeGuid("{65BD9C19-8DB2-443F-9D86-B2E4033F8823}")]
    class CFCLanguageModelHelper : ICFCLanguageModelHelper
    {
        /// <summary>
        /// Returns an expression for a value defined by a structure element such as VAR_INPUT.IN1 where
        /// the given inputExpression replaces VAR_INPUT as the first part of the qualified identifier.
        /// Usually the resulting expression is used as the inputExpression of an ICFCConnection. This
        /// method takes care of adding parentheses around expression that have a lower precedence than
        /// the qualified identifier, e.g. "InputExpression := (1 + 2).REAL1" instead of "1 + 2.REAL1".
        /// </summary>
        /// <param name="stDefinedValue">The value currently defined by the connected variable, e.g VAR_INPUT.IN1.</param>
        /// <param name="stInputExpression">The new expression that, which will be used as the definition of VAR_INPUT.</param>
        /// <returns>The new expression that defines VAR_INPUT.IN1 or null if the arguments are not valid.</returns>
        public IExpression GetDefinedInputValueExpression(string stDefinedValue, string stInputExpression)
        {
            // Any exception from parsing or building is swallowed, so callers only ever see null
            // for invalid input.
            try
            {
                // An empty or null expression gives null without creating a builder.
                if (String.IsNullOrEmpty(stInputExpression))
                    return null;

                // Only the ILanguageModelBuilder5 interface offers what is needed here; an older
                // builder yields null instead of a partial result.
                ILanguageModelBuilder5 builder = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5;

                if (builder != null)
                {
                    CFCLanguageModelBuilder clmBuilder = new CFCLanguageModelBuilder(builder);

                    // The structure path comes from the string stDefinedValue here, unlike the
                    // overload that derives it from a pin.
                    return clmBuilder.GetStructureValueInputExpression(stDefinedValue, clmBuilder.CreateExpression(stInputExpression));
                }

                return null;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns an expression for a value defined by a structure element such as VAR_INPUT.In1 where
        /// the given inputExpression replaces VAR_INPUT as the first part of the qualified identifier.
        /// Usually the resulting expression is used as the inputExpression of an ICFCConnection. This
        /// method takes care of adding parentheses around expression that have a lower precedence than
        /// the qualified identifier, e.g. "InputExpression := (1 + 2).REAL1" instead of "1 + 2.REAL1".
        /// </summary>
        /// <param name="inputPin">The pin currently defining the value of VAR_INPUT.In1.</param>
        /// <param name="stInputExpression">The new expression that, which will be used as the definition of VAR_INPUT.</param>
        /// <returns>The new expression that defines VAR_INPUT.IN1 or null if the arguments are not valid.</returns>
        public IExpression GetDefinedInputValueExpression(ICFCPin inputPin, string stInputExpression)
        {
            // Same null-on-failure rule as the string overload: every exception is swallowed.
            try
            {
                if (String.IsNullOrEmpty(stInputExpression))
                    return null;

                ILanguageModelBuilder5 builder = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5;

                if (builder != null)
                {
                    CFCLanguageModelBuilder clmBuilder = new CFCLanguageModelBuilder(builder);
                    // The access kind reported by the builder is not needed by callers and is
                    // dropped.
                    ProcessValueAccess access;

                    // The path is resolved from the pin itself instead of from a given string.
                    return clmBuilder.GetStructureValueInputExpression(inputPin, clmBuilder.CreateExpression(stInputExpression), out access);
                }

                return null;
            }
            catch
            {
            }

            return null;
        }
    }
}
