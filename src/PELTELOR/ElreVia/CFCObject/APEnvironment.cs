/*
 * Gives the CFC object code static access to shared services and factories, all reached through
 * one DependencyBag that is built on first use of any member. Properties return a provider's
 * Value, so repeated reads go to the same provider entry. Create methods call the provider's
 * Create on every call and pass its result along unchanged. No member caches anything itself;
 * every access goes through the lazily built bag.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.CFCObject
{
	internal static class APEnvironment
	{
		/// <summary>
		/// Each Create method here forwards to the matching provider in the bag and returns its
		/// product as is.
		/// </summary>
		public static IStructuredTypesInputAssistantCategory CreateStructuredTypesInputAssistantCategory()
		{
			return s_bag.Value.StructuredTypesInputAssistantCategoryProvider.Create();
		}

		public static IPOUsInputAssistantCategory CreatePOUsInputAssistantCategory()
		{
			return s_bag.Value.POUsInputAssistantCategoryProvider.Create();
		}

		public static IVariablesInputAssistantCategory CreateVariablesInputAssistantCategory()
		{
			return s_bag.Value.VariablesInputAssistantCategoryProvider.Create();
		}

		public static IInstanceCallsInputAssistantCategory CreateInstanceCallsInputAssistantCategory()
		{
			return s_bag.Value.InstanceCallsInputAssistantCategoryProvider.Create();
		}

		public static IFBDImplementationKeywordsInputAssistantCategory CreateFBDImplementationKeywordsInputAssistantCategory()
		{
			return s_bag.Value.FBDImplementationKeywordsInputAssistantCategoryProvider.Create();
		}

		public static IConversionOperatorsInputAssistantCategory CreateConversionOperatorsInputAssistantCategory()
		{
			return s_bag.Value.ConversionOperatorsInputAssistantCategoryProvider.Create();
		}

		public static ILabelsInputAssistantCategory CreateLabelsInputAssistantCategory()
        {
			return s_bag.Value.LabelsInputAssistantCategoryProvider.Create();
        }

		public static PELTELOR.ElreVia.Core.Objects.IArchiveWriter CreateBinaryArchiveWriter()
        {
			return s_bag.Value.BinaryArchiveWriterProvider.Create();
        }

		/// <summary>
		/// Service properties read the provider's Value on every get, so they hand out whatever
		/// instance the provider holds rather than building one per call.
		/// </summary>
		public static PELTELOR.ElreVia.Refactoring.IRefactoringService RefactoringService
		{
			get
			{
				return s_bag.Value.RefactoringServiceProvider.Value;
			}
		}

		public static PELTELOR.ElreVia.Core.IEngine3 Engine
		{
			get
			{
				return s_bag.Value.EngineProvider.Value;
			}
		}

		public static PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager6 CompilerVersionMgr
		{
			get
			{
				return s_bag.Value.CompilerVersionMgrProvider.Value;
			}
		}

		public static IObjectManager8 ObjectMgr
		{
			get
			{
				return s_bag.Value.ObjectMgrProvider.Value;
			}
		}

		public static PELTELOR.ElreVia.Core.Online.IOnlineManager OnlineMgr
		{
			get
			{
				return s_bag.Value.OnlineMgrProvider.Value;
			}
		}

		public static ILanguageModelManager17 LanguageModelMgr
		{
			get
			{
				return s_bag.Value.LanguageModelMgrProvider.Value;
			}
		}

		public static PELTELOR.ElreVia.LanguageModelUtilities.ICrossReferenceService2 CrossReferenceService
		{
			get
			{
				return s_bag.Value.CrossReferenceServiceProvider.Value;
			}
		}

		public static PELTELOR.ElreVia.LanguageModelUtilities.ILanguageModelUtilities LanguageModelUtilities
		{
			get
			{
				return s_bag.Value.LanguageModelUtilitiesProvider.Value;
			}
		}

		/// <summary>
		/// No null check or fallback is done here; the provider's value is passed through as it is,
		/// so callers receive null whenever the provider holds null.
		/// </summary>
		public static ProjectLocalization.ILocalizationManager LocalizationManagerOrNull
		{
			get
			{
				return s_bag.Value.LocalizationManagerProvider.Value;
			}
		}

		public static PELTELOR.ElreVia.Core.Options.IOptionStorage OptionStorage
		{
			get
			{
				return s_bag.Value.OptionStorageProvider.Value;
			}
		}

		public static IDiffEngine3 CreateDiffEngine()
		{
			return s_bag.Value.DiffEngineProvider.Create();
		}

		public static ICFCParameter2 CreateCFCParameter()
		{
			return s_bag.Value.CFCParameterProvider.Create();
		}

		public static ICFCItemList CreateCFCItemList()
		{
			return s_bag.Value.CFCItemListProvider.Create();
		}

		/// <summary>
		/// The sequence comes straight from the provider and is neither copied nor filtered here.
		/// </summary>
		public static IEnumerable<IPLCopenXMLAddDataProviderCFC> AddDataProviders
		{
			get { return s_bag.Value.AddDataProvidersProvider.Value; }
		}

		public static IEnumerable<IPLCopenXMLAddDataReaderCFC> AddDataReaders
		{
			get { return s_bag.Value.AddDataReadersProvider.Value; }
		}

		/// <summary>
		/// typeGuid is the only input and is passed unchanged to the bag's editor configuration
		/// factory.
		/// </summary>
		public static ICFCEditorConfiguration CreateCFCEditorConfiguration(Guid typeGuid)
		{
			return s_bag.Value.AnyCFCEditorConfiguration.Create(typeGuid);
		}

		/// <summary>
		/// Lazy&lt;T&gt; built with only a factory uses its thread-safe default, so the bag is
		/// constructed once even under concurrent first access; if the constructor throws, that
		/// exception is cached and rethrown on every later access.
		/// </summary>
		static Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());
	}
}
