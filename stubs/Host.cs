// Stand-in for the host IDE itself: the one static entry point that holds the single instance of
// each host service, as the IDE's component manager would. The plug-in's DependencyBag reads
// them; the example and the tests drive them. Other stand-in files add their own partial part.
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.Core
{
	public static partial class Host
	{
		public static Engine Engine { get; } = new Engine();

		public static ObjectManager ObjectManager { get; } = new ObjectManager();

		public static CompilerVersionManager CompilerVersionManager { get; } = new CompilerVersionManager();

		public static OnlineManager OnlineManager { get; } = new OnlineManager();

		public static OptionStorage OptionStorage { get; } = new OptionStorage();

		/// <summary>The stand-in writes no archives; the plug-in never asks for a writer.</summary>
		public static IArchiveWriter CreateBinaryArchiveWriter()
		{
			throw new NotSupportedException("The host stand-in does not write archives.");
		}
	}
}
