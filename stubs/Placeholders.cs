// Stand-in for host IDE namespaces that the plug-in only imports (no type of them is used): one
// empty type each, so that the using directives compile.
namespace PELTELOR.ElreVia.Core.Messages { class P { } }
namespace PELTELOR.ElreVia.Core.UndoRedo { class P { } }
namespace PELTELOR.ElreVia.Core.Commands { class P { } }
namespace PELTELOR.ElreVia.Core.PLCopenXmlSupport { class P { } }
namespace PELTELOR.ElreVia.Core.Resources { class P { } }
namespace PELTELOR.ElreVia.Core.Order { class P { } }
namespace PELTELOR.ElreVia.Core.IOMapping { class P { } }
namespace PELTELOR.ElreVia.Core.Compilation { class P { } }
namespace PELTELOR.ElreVia.ActionObject { class P { } }
namespace PELTELOR.ElreVia.VarDeclObject { class P { } }
namespace PELTELOR.ElreVia.Compiler { class P { } }
namespace PELTELOR.ElreVia.CompilerControlData { class P { } }
namespace PELTELOR.ElreVia.PLCopenXml { class P { } }
namespace Declarations { class P { } }
namespace Expressions { class P { } }
namespace LanguageModel { class P { } }
