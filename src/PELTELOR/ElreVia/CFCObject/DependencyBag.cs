/*
 * Collects the services and factories the plug-in reaches through Host or builds itself, each as a
 * property set up once per bag. A Lazy property runs its Host call the first time Value is read
 * and hands back that one result afterwards. A Provider runs its delegate on every Create and
 * caches nothing. Both forms wait until first use to touch Host, so creating the bag does not call
 * Host. The PLCopen add-data properties yield empty sequences.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.ProjectLocalization;
using PELTELOR.ElreVia.Refactoring;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// The services and objects behind APEnvironment. A Value provider gives one shared instance,
	/// a Create provider a new one on each call. Host services come from the host's entry point
	/// (Host), the plug-in's own objects from their constructors.
	/// </summary>
	internal class DependencyBag
	{
		/// <summary>
		/// Makes a new object on each call.
		/// </summary>
		internal class Provider<T>
		{
			/// <summary>
			/// Stored as given and run on every Create.
			/// </summary>
			private readonly Func<T> _create;

			internal Provider(Func<T> create)
			{
				this._create = create;
			}

			/// <summary>
			/// Runs the delegate again on each call with no caching, so whether callers share an
			/// object depends only on the delegate.
			/// </summary>
			internal T Create()
			{
				return this._create();
			}
		}

		/// <summary>
		/// Makes a new object for an argument on each call.
		/// </summary>
		internal class Provider<TArg, T>
		{
			private readonly Func<TArg, T> _create;

			internal Provider(Func<TArg, T> create)
			{
				this._create = create;
			}

			/// <summary>
			/// The argument is passed to the delegate unchanged.
			/// </summary>
			internal T Create(TArg arg)
			{
				return this._create(arg);
			}
		}

		#region Host services

		/// <summary>
		/// With Lazy's default thread-safe mode, Host.Engine is read at most once. Later reads
		/// return that reference even if Host.Engine changes, and an exception from the first read
		/// is cached and rethrown on every later read. The other Lazy host services below behave
		/// the same way.
		/// </summary>
		internal Lazy<IEngine3> EngineProvider { get; } = new Lazy<IEngine3>(() => Host.Engine);

		internal Lazy<IObjectManager8> ObjectMgrProvider { get; } = new Lazy<IObjectManager8>(() => Host.ObjectManager);

		internal Lazy<ICompilerVersionManager6> CompilerVersionMgrProvider { get; } = new Lazy<ICompilerVersionManager6>(() => Host.CompilerVersionManager);

		internal Lazy<IOnlineManager> OnlineMgrProvider { get; } = new Lazy<IOnlineManager>(() => Host.OnlineManager);

		internal Lazy<IOptionStorage> OptionStorageProvider { get; } = new Lazy<IOptionStorage>(() => Host.OptionStorage);

		internal Lazy<ILanguageModelManager17> LanguageModelMgrProvider { get; } = new Lazy<ILanguageModelManager17>(() => Host.LanguageModelManager);

		internal Lazy<IRefactoringService> RefactoringServiceProvider { get; } = new Lazy<IRefactoringService>(() => Host.RefactoringService);

		internal Lazy<ICrossReferenceService2> CrossReferenceServiceProvider { get; } = new Lazy<ICrossReferenceService2>(() => Host.CrossReferenceService);

		internal Lazy<ILanguageModelUtilities> LanguageModelUtilitiesProvider { get; } = new Lazy<ILanguageModelUtilities>(() => Host.LanguageModelUtilities);

		internal Lazy<ILocalizationManager> LocalizationManagerProvider { get; } = new Lazy<ILocalizationManager>(() => Host.LocalizationManager);

		/// <summary>
		/// Unlike the Lazy services, Host.CreateDiffEngine is called on every Create, so each
		/// caller gets the result of its own call.
		/// </summary>
		internal Provider<IDiffEngine3> DiffEngineProvider { get; } = new Provider<IDiffEngine3>(() => Host.CreateDiffEngine());

		internal Provider<IArchiveWriter> BinaryArchiveWriterProvider { get; } = new Provider<IArchiveWriter>(() => Host.CreateBinaryArchiveWriter());

		#endregion

		#region Input assistant categories

		/// <summary>
		/// Each Create calls the Host factory again, so categories gathered from several calls come
		/// from separate calls.
		/// </summary>
		internal Provider<IStructuredTypesInputAssistantCategory> StructuredTypesInputAssistantCategoryProvider { get; } =
			new Provider<IStructuredTypesInputAssistantCategory>(() => Host.CreateStructuredTypesInputAssistantCategory());

		internal Provider<IPOUsInputAssistantCategory> POUsInputAssistantCategoryProvider { get; } =
			new Provider<IPOUsInputAssistantCategory>(() => Host.CreatePOUsInputAssistantCategory());

		internal Provider<IVariablesInputAssistantCategory> VariablesInputAssistantCategoryProvider { get; } =
			new Provider<IVariablesInputAssistantCategory>(() => Host.CreateVariablesInputAssistantCategory());

		internal Provider<IInstanceCallsInputAssistantCategory> InstanceCallsInputAssistantCategoryProvider { get; } =
			new Provider<IInstanceCallsInputAssistantCategory>(() => Host.CreateInstanceCallsInputAssistantCategory());

		internal Provider<IFBDImplementationKeywordsInputAssistantCategory> FBDImplementationKeywordsInputAssistantCategoryProvider { get; } =
			new Provider<IFBDImplementationKeywordsInputAssistantCategory>(() => Host.CreateFBDImplementationKeywordsInputAssistantCategory());

		internal Provider<IConversionOperatorsInputAssistantCategory> ConversionOperatorsInputAssistantCategoryProvider { get; } =
			new Provider<IConversionOperatorsInputAssistantCategory>(() => Host.CreateConversionOperatorsInputAssistantCategory());

		internal Provider<ILabelsInputAssistantCategory> LabelsInputAssistantCategoryProvider { get; } =
			new Provider<ILabelsInputAssistantCategory>(() => Host.CreateLabelsInputAssistantCategory());

		#endregion

		#region Own objects

		/// <summary>
		/// The list is built with no Owner; whoever takes it must set Owner, as the element
		/// constructors do for their own lists.
		/// </summary>
		internal Provider<ICFCItemList> CFCItemListProvider { get; } = new Provider<ICFCItemList>(() => new CFCItemList());

		/// <summary>
		/// Each Create runs the parameterless CFCParameter constructor.
		/// </summary>
		internal Provider<ICFCParameter2> CFCParameterProvider { get; } = new Provider<ICFCParameter2>(() => new CFCParameter());

		/// <summary>
		/// The argument is the type guid of the implementation object; both types share one
		/// configuration class.
		/// </summary>
		internal Provider<Guid, ICFCEditorConfiguration> AnyCFCEditorConfiguration { get; } =
			new Provider<Guid, ICFCEditorConfiguration>(typeGuid => new CFCEditorConfiguration());

		/// <summary>
		/// No other plug-in adds data to the PLCopen XML of charts.
		/// </summary>
		internal Lazy<IEnumerable<IPLCopenXMLAddDataProviderCFC>> AddDataProvidersProvider { get; } =
			new Lazy<IEnumerable<IPLCopenXMLAddDataProviderCFC>>(() => new IPLCopenXMLAddDataProviderCFC[0]);

		/// <summary>
		/// Returns the same empty array on every read, so enumerating the readers yields nothing.
		/// </summary>
		internal Lazy<IEnumerable<IPLCopenXMLAddDataReaderCFC>> AddDataReadersProvider { get; } =
			new Lazy<IEnumerable<IPLCopenXMLAddDataReaderCFC>>(() => new IPLCopenXMLAddDataReaderCFC[0]);

		#endregion
	}
}
