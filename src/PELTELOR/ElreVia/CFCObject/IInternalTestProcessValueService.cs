/*
 * Declares lookups of process values for a CFC implementation: a check by type string, and a pin's
 * variable paired with its signature.
 */
namespace PELTELOR.ElreVia.CFCObject
{
	public interface IInternalTestProcessValueService
	{
		bool HasProcessValue(PELTELOR.ElreVia.CFCObject.ICFCImplementationObject impl, string stType);

		System.Tuple<PELTELOR.ElreVia.Core.LanguageModel.IVariable, PELTELOR.ElreVia.Core.LanguageModel.ISignature> GetProcessVariable(PELTELOR.ElreVia.CFCObject.ICFCImplementationObject impl, PELTELOR.ElreVia.CFCObject.ICFCPin pin);
	}
}
