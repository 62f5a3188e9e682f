/*
 * Adds CFC hits to the cross-reference search. Localization searches match the name texts of
 * selector and composer elements. Implementation searches match unconnected pin texts and box
 * parameters. Both public overloads turn their search term into a predicate and pass it to the
 * private worker. The worker walks every object of the primary project, and CreateCrossRefNode
 * reads each object's CFC implementation and tests its texts. For pins and parameters, the
 * matching name must also be a variable of the signature named by the element's type text, which
 * GetSignature resolves.
 */
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{B38B5F0F-248A-4D83-9753-E1BA9093189C}")]
    public class CFCRefactoringSupport : IAdditionalCrossReferenceProvider
    {
        public CFCRefactoringSupport()
        {
        }

        /// <summary>
        /// Returns an empty list when there is no primary project, when the occurrence lacks
        /// Implementation or when the match type lacks Exact; results are only produced for
        /// Localization or Implementation searches.
        /// </summary>
        private IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(Predicate<string> matcher, Guid guidObject, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication)
        {
            LList<ICrossReferenceNode> nodes = new LList<ICrossReferenceNode>();
            IProject proj = APEnvironment.Engine.Projects.PrimaryProject;
            if (proj == null)
                return nodes;

            if (!occurence.HasFlag(CrossRefOccurence.Implementation))
                return nodes;

            if (!(matchType.HasFlag(CrossReferenceMatchType.Exact)))
                return nodes;

            if (searchType.HasFlag(CrossRefSearchType.Localization) || searchType.HasFlag(CrossRefSearchType.Implementation))
            {
                Guid[] allGuids = APEnvironment.ObjectMgr.GetAllObjects(proj.Handle);
                // Holds the guid of the last application object met while enumerating, and every
                // later object is reported with it; objects enumerated before any application get
                // Guid.Empty.
                Guid guidApp = Guid.Empty;
                foreach (Guid guid in allGuids)
                {
                    IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(proj.Handle, guid);

                    if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                        guidApp = guid;

                    CreateCrossRefNode(matcher, nodes, proj, guidApp, guid, guidObject, mos, searchType);
                }
            }

            return nodes;
        }

        private static void CreateCrossRefNode(Predicate<string> matcher, LList<ICrossReferenceNode> nodes, IProject proj, Guid guidApp, Guid guid, Guid guidObject, IMetaObjectStub mos, CrossRefSearchType searchType)
        {
            // The property is checked on the stub's type first, so only objects that expose
            // Implementation are loaded for reading.
            if (mos.ObjectType.GetProperty("Implementation") != null)
            {
                IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(proj.Handle, guid);
                // The property is looked up again on the loaded object's runtime type, and a value
                // that is not an ICFCImplementationObject is skipped.
                System.Reflection.PropertyInfo pi = metaObject.Object.GetType().GetProperty("Implementation");
                ICFCImplementationObject impl = null;
                if (pi != null)
                {
                    impl = pi.GetValue(metaObject.Object, null) as ICFCImplementationObject;
                    if (impl != null)
                    {
                        foreach (ICFCElement item in impl.Items.OfType<ICFCElement>())
                        {
                            if (searchType.HasFlag(CrossRefSearchType.Localization))
                            {
                                if (item is CFCSelectorElement || item is CFCComposerElement)
                                {
                                    // A selector keeps its name in text 0, and a composer keeps it
                                    // after its input texts, so a composer with 3 inputs reads
                                    // Texts[3].
                                    String stText = item is CFCSelectorElement ? (item.Texts[0] as ICFCText).Text : (item.Texts[item.Inputs.Count] as ICFCText).Text;
                                    if (matcher(stText))
                                    {
                                        // The source position points at the element's id with the
                                        // length of the matched text, and the hit is recorded as
                                        // an invocation.
                                        ISourcePosition sp = APEnvironment.CrossReferenceService.CreateSourcePosition(proj.Handle, guid, item.Id, null, (short)stText.Length);
                                        IAccessInfo2 ai = APEnvironment.CrossReferenceService.CreateAccessInfo(sp, AccessFlag.Invokation, guidApp, guid);
                                        nodes.Add(APEnvironment.CrossReferenceService.CreateNode(stText, ai, CrossRefSearchType.Localization, CrossRefOccurence.Implementation, CrossReferenceMatchType.Exact));
                                    }
                                }
                            }
                            if (searchType.HasFlag(CrossRefSearchType.Implementation))
                            {
                                // The continue skips the rest of the loop body, including the
                                // parameter check below, so boxes that are function calls yield no
                                // pin or parameter hits at all.
                                if (item is CFCBoxElement && (item as CFCBoxElement).KindOfCall == KindOfCall.FunctionCall)
                                    continue;

                                // nTypeTextIndex is the index of the text naming the called type or struct:
                                // it follows all pin texts for a box, and the input texts for a
                                // composer. For other elements it is 0.
                                Int32 nTypeTextIndex = 0;
                                if (item is CFCBoxElement)
                                {
                                    nTypeTextIndex = item.Inputs.Count + item.Outputs.Count;
                                }
                                else if (item is CFCComposerElement)
                                {
                                    nTypeTextIndex = item.Inputs.Count;
                                }

                                String stText = string.Empty;
                                // Text i belongs to input pin i, and only pins without an incoming
                                // connection are tested.
                                for (Int32 i = 0; i < item.Inputs.Count; i++)
                                {
                                    ICFCConnection conn = (item as AbstractCFCElement).GetInputConnection(i);
                                    ICFCText ct = item.Texts[i] as ICFCText;
                                    stText = ct.Text;
                                    if (conn == null && matcher(stText))
                                    {
                                        // Resolves the signature named by the type text, then
                                        // looks the pin name up case-insensitively among all its
                                        // variables; input hits are recorded as Write access.
                                        ISignature sig = GetSignature(proj.Handle, guid, (item.Texts[nTypeTextIndex] as ICFCText).Text);
                                        if (sig != null)
                                        {
                                            IVariable variable = sig.All.FirstOrDefault(p => p.OrgName.Equals(stText, StringComparison.InvariantCultureIgnoreCase));
                                            if (variable != null)
                                            {
                                                ISourcePosition sp = APEnvironment.CrossReferenceService.CreateSourcePosition(proj.Handle, guid, ct.Id, null, (short)stText.Length);
                                                IAccessInfo2 ai = APEnvironment.CrossReferenceService.CreateAccessInfo(sp, AccessFlag.Write, guidApp, guid);
                                                nodes.Add(APEnvironment.CrossReferenceService.CreateNode(stText, ai, variable, sig, CrossRefSearchType.Implementation, CrossRefOccurence.Implementation, CrossReferenceMatchType.Exact));
                                            }
                                        }
                                    }
                                }

                                for (Int32 i = 0; i < item.Outputs.Count; i++)
                                {
                                    IEnumerable<ICFCConnection> conns = (item as AbstractCFCElement).GetOutputConnections(i);
                                    // Output texts follow the input texts, so with 2 inputs the
                                    // text of output 0 is Texts[2].
                                    ICFCText ct = item.Texts[i + item.Inputs.Count] as ICFCText;
                                    stText = ct.Text;
                                    // An output may have several connections, and only outputs
                                    // with none are tested; output hits are recorded as Read
                                    // access.
                                    if (!conns.Any() && matcher(stText))
                                    {
                                        ISignature sig = GetSignature(proj.Handle, guid, (item.Texts[nTypeTextIndex] as ICFCText).Text);
                                        if (sig != null)
                                        {
                                            IVariable variable = sig.All.FirstOrDefault(p => p.OrgName.Equals(stText, StringComparison.InvariantCultureIgnoreCase));
                                            if (variable != null)
                                            {
                                                ISourcePosition sp = APEnvironment.CrossReferenceService.CreateSourcePosition(proj.Handle, guid, ct.Id, null, (short)stText.Length);
                                                IAccessInfo2 ai = APEnvironment.CrossReferenceService.CreateAccessInfo(sp, AccessFlag.Read, guidApp, guid);
                                                nodes.Add(APEnvironment.CrossReferenceService.CreateNode(stText, ai, variable, sig, CrossRefSearchType.Implementation, CrossRefOccurence.Implementation, CrossReferenceMatchType.Exact));
                                            }
                                        }
                                    }
                                }
                            }
                            // Parameters always take the type text at index Inputs.Count +
                            // Outputs.Count, whatever the element kind, and they are matched only
                            // against the signature's inputs as Write access.
                            if (item.Parameters != null && searchType.HasFlag(CrossRefSearchType.Implementation))
                            {
                                ISignature sig = GetSignature(proj.Handle, guid, (item.Texts[item.Inputs.Count + item.Outputs.Count] as ICFCText).Text);
                                if (sig != null)
                                {
                                    foreach (ICFCParameter para in item.Parameters)
                                    {
                                        if (matcher(para.Identifier))
                                        {
                                            IVariable variable = sig.AllInputs.FirstOrDefault(p => p.OrgName.Equals(para.Identifier, StringComparison.InvariantCultureIgnoreCase));
                                            if (variable != null)
                                            {
                                                ISourcePosition sp = APEnvironment.CrossReferenceService.CreateSourcePosition(proj.Handle, guid, para.Id, null, (short)para.Identifier.Length);
                                                IAccessInfo2 ai = APEnvironment.CrossReferenceService.CreateAccessInfo(sp, AccessFlag.Write, guidApp, guid);
                                                nodes.Add(APEnvironment.CrossReferenceService.CreateNode(para.Identifier, ai, variable, sig, CrossRefSearchType.Implementation, CrossRefOccurence.Implementation, CrossReferenceMatchType.Exact));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first signature found by name, or null when the lookup gives null or an
        /// empty array.
        /// </summary>
        private static ISignature GetSignature(int nProjectHandle, Guid guidObject, string stName)
        {
            ISignature signature = null;
            ISignature[] sigs = APEnvironment.LanguageModelMgr.FindSignaturesByName(nProjectHandle, guidObject, stName);
            if (sigs != null && sigs.Length > 0)
                signature = sigs.FirstOrDefault();

            return signature;
        }

        public IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(string stName, Guid guidObject, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication = default(Guid))
        {
            // Exact search, ignoring case with ordinal comparison.
            Predicate<String> equals = (s) => stName.Equals(s, StringComparison.OrdinalIgnoreCase);
            return GetAdditionalCrossReferences(equals, guidObject, searchType, occurence, matchType, guidApplication);
        }

        public IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(Regex regex, Guid guidObject, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication = default(Guid))
        {
            // The regex's IsMatch method serves directly as the predicate.
            return GetAdditionalCrossReferences(regex.IsMatch, guidObject, searchType, occurence, matchType, guidApplication);
        }
    }
}
