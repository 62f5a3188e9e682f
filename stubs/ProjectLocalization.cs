// Stand-in for the host IDE's project localization and build commands
// (PELTELOR.ElreVia.ProjectLocalization, PELTELOR.ElreVia.BuildCommands): the contracts of the
// optional localization manager and of a build clean-up extension the plug-in implements.
using System;

namespace PELTELOR.ElreVia.ProjectLocalization
{
	public interface ILocalizationHelper
	{
	}

	public interface ILocalizationManager
	{
		ILocalizationHelper Helper { get; }

		/// <summary>The original text of a localized text stText, if there is one.</summary>
		bool TryGetLocalization(string stText, out string stLocalized);
	}
}

namespace PELTELOR.ElreVia.BuildCommands
{
	/// <summary>Called by the IDE's clean commands.</summary>
	public interface IBuildCleanupProvider
	{
		void Clean(Guid applicationGuid);
	}
}
