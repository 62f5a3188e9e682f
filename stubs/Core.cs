// Stand-in for the host IDE's engine (PELTELOR.ElreVia.Core): the project manager with the
// primary project and its switch events, the OEM customization values (empty until the host sets
// some), the resource manager that loads icons embedded in an assembly, the record of requested
// language-model updates, and the compiler version manager with one settable version.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core
{
	public interface IEngine3
	{
		ProjectManager Projects { get; }

		OemCustomization OEMCustomization { get; }

		ResourceManager ResourceManager { get; }

		/// <summary>Asks for the language model of an object to be built again.</summary>
		void UpdateLanguageModel(int nProjectHandle, Guid objectGuid);
	}

	public class Engine : IEngine3
	{
		public ProjectManager Projects { get; } = new ProjectManager();

		public OemCustomization OEMCustomization { get; } = new OemCustomization();

		public ResourceManager ResourceManager { get; } = new ResourceManager();

		/// <summary>Each UpdateLanguageModel request, in order.</summary>
		public List<(int ProjectHandle, Guid ObjectGuid)> LanguageModelUpdates { get; } = new List<(int, Guid)>();

		public void UpdateLanguageModel(int nProjectHandle, Guid objectGuid)
		{
			this.LanguageModelUpdates.Add((nProjectHandle, objectGuid));
		}
	}

	public class ProjectManager
	{
		IProject _primary;

		public event PrimaryProjectSwitchedEventHandler BeforePrimaryProjectSwitched;

		public event PrimaryProjectSwitchedEventHandler PrimaryProjectSwitched;

		public event PrimaryProjectSwitchedEventHandler AfterPrimaryProjectSwitched;

		/// <summary>Setting a project raises Before..., PrimaryProjectSwitched and After... in that order.</summary>
		public IProject PrimaryProject
		{
			get { return _primary; }
			set
			{
				IProject old = _primary;
				this.BeforePrimaryProjectSwitched?.Invoke(old, value);
				_primary = value;
				this.PrimaryProjectSwitched?.Invoke(old, value);
				this.AfterPrimaryProjectSwitched?.Invoke(old, value);
			}
		}
	}

	/// <summary>Values by section and key that an OEM sets to customize the IDE.</summary>
	public class OemCustomization
	{
		readonly Dictionary<(string, string), object> _values = new Dictionary<(string, string), object>();

		public void SetValue(string stSection, string stKey, object value)
		{
			_values[(stSection, stKey)] = value;
		}

		public bool HasValue(string stSection, string stKey)
		{
			return _values.ContainsKey((stSection, stKey));
		}

		/// <summary>The value as bool (true, or a text such as "True"); false if there is none.</summary>
		public bool GetBoolValue(string stSection, string stKey)
		{
			return _values.TryGetValue((stSection, stKey), out object value) && Convert.ToBoolean(value);
		}

		/// <summary>The value as text, or null if there is none.</summary>
		public string GetStringValue(string stSection, string stKey)
		{
			return _values.TryGetValue((stSection, stKey), out object value) ? Convert.ToString(value) : null;
		}
	}

	public class ResourceManager
	{
		/// <summary>
		/// The icon embedded in the assembly of type under stResourceName; null if there is no such
		/// resource, or where System.Drawing cannot make icons.
		/// </summary>
		public Icon GetIcon(Type type, string stResourceName)
		{
			if (!OperatingSystem.IsWindowsVersionAtLeast(6, 1))
				return null;
			using (Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
				return stream == null ? null : new Icon(stream);
		}
	}

	/// <summary>The compiler version of the primary project.</summary>
	public class CompilerVersionManager : ICompilerVersionManager6
	{
		Version _version = new Version(3, 5, 17, 0);

		public event EventHandler<CompilerVersionChangedEventArgs> CompilerVersionChanged;

		/// <summary>
		/// Defaults to 3.5.17.0, the newest version the plug-in tests for. Setting another version
		/// raises CompilerVersionChanged.
		/// </summary>
		public Version Version
		{
			get { return _version; }
			set
			{
				if (value == _version)
					return;
				_version = value;
				this.CompilerVersionChanged?.Invoke(this, new CompilerVersionChangedEventArgs(value));
			}
		}

		public bool CompilerVersionGreaterEq(int nMajor, int nMinor, int nBuild, int nRevision)
		{
			return _version >= new Version(nMajor, nMinor, nBuild, nRevision);
		}
	}
}
