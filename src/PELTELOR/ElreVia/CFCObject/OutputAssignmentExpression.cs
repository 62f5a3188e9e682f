/*
 * Pairs an assignment expression with a flag for negating it; both values are set only by the
 * internal constructor, since the setters are private.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
    internal class OutputAssignmentExpression : IOutputAssignmentExpression
    {
        public IAssignmentExpression AssignmentExpression { get; private set; }
        public bool Negate { get; private set; }

        internal OutputAssignmentExpression(IAssignmentExpression assignmentExpression, bool negate)
        {
            this.AssignmentExpression = assignmentExpression;
            this.Negate = negate;
        }
    }  
}
