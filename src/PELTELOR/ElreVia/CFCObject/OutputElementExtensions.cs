/*
 * True only when the element has exactly one input and no connection feeds that input.
 */
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.CFCObject
{
    public static class OutputElementExtensions
    {
        public static bool NotConnected(this CFCOutputElement outputElement)
        {
            return outputElement.Inputs.Count == 1 && outputElement.GetInputConnection(0) == null;
        }
    }
}
