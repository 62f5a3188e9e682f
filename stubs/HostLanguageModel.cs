// Stand-in for the host IDE's service registry, language-model part: the entry points through which the
// plug-in's DependencyBag reaches the language-model manager, refactoring and cross-reference services,
// language-model utilities, localization manager (none here), diff engine and input-assistant categories.
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;

namespace PELTELOR.ElreVia.Core
{
	public static partial class Host
	{
		public static LanguageModelManager LanguageModelManager { get; } = new LanguageModelManager();

		public static RefactoringService RefactoringService { get; } = new RefactoringService();

		public static CrossReferenceService CrossReferenceService { get; } = new CrossReferenceService();

		public static LanguageModelUtilityService LanguageModelUtilities { get; } = new LanguageModelUtilityService();

		/// <summary>The host has no localization manager: always null.</summary>
		public static ILocalizationManager LocalizationManager => null;

		public static DiffEngine CreateDiffEngine() => new DiffEngine();

		public static StructuredTypesInputAssistantCategory CreateStructuredTypesInputAssistantCategory() => new StructuredTypesInputAssistantCategory();

		public static POUsInputAssistantCategory CreatePOUsInputAssistantCategory() => new POUsInputAssistantCategory();

		public static VariablesInputAssistantCategory CreateVariablesInputAssistantCategory() => new VariablesInputAssistantCategory();

		public static InstanceCallsInputAssistantCategory CreateInstanceCallsInputAssistantCategory() => new InstanceCallsInputAssistantCategory();

		public static FBDImplementationKeywordsInputAssistantCategory CreateFBDImplementationKeywordsInputAssistantCategory() => new FBDImplementationKeywordsInputAssistantCategory();

		public static ConversionOperatorsInputAssistantCategory CreateConversionOperatorsInputAssistantCategory() => new ConversionOperatorsInputAssistantCategory();

		public static LabelsInputAssistantCategory CreateLabelsInputAssistantCategory() => new LabelsInputAssistantCategory();
	}
}
