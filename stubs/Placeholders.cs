// Stand-in for host IDE namespaces that the plug-in only imports (no type of them is used), and
// for System.Runtime.Remoting.Messaging, which .NET 10 lacks: one empty type each, so that the
// using directives compile.
namespace PELTELOR.ElreVia.Core.Messages { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Core.UndoRedo { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Core.Commands { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Core.PLCopenXmlSupport { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Core.Resources { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Core.Order { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Core.IOMapping { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Core.Compilation { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.ActionObject { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.VarDeclObject { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.Compiler { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.CompilerControlData { public static class NamespacePlaceholder { } }
namespace PELTELOR.ElreVia.PLCopenXml { public static class NamespacePlaceholder { } }
namespace Declarations { public static class NamespacePlaceholder { } }
namespace Expressions { public static class NamespacePlaceholder { } }
namespace LanguageModel { public static class NamespacePlaceholder { } }
namespace System.Runtime.Remoting.Messaging { public static class NamespacePlaceholder { } }
