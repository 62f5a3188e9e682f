/*
 * True only when the element has exactly one output and that output carries no connections.
 */
using System.Linq;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.CFCObject
{
    public static class InputElementExtensions
    {
        public static bool NotConnected(this CFCInputElement inputElement)
        {
            return inputElement.Outputs.Count == 1 && !inputElement.GetOutputConnections(0).Any();
        }
    }
}
