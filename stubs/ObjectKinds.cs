// Stand-in for the host IDE's object plug-ins (implementation objects, POUs, actions, methods,
// property accessors, transitions, applications, devices, global variable lists): the contracts
// the plug-in implements or tests types against, and plain POUs, applications and GVLs that the
// host adds to a project with ObjectManager.AddObject; a POU gives the compiler its language model
// (its declaration, then what its implementation contributes).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ImplementationObject
{
	/// <summary>The body of a POU in some implementation language.</summary>
	public interface IImplementationObject : IEmbeddedObject
	{
	}

	/// <summary>Creates a new body; offered by the add-object dialog when available.</summary>
	public interface IImplementationObjectFactory3
	{
		string Name { get; }

		string Description { get; }

		bool IsAvailable { get; }

		IImplementationObject Create();

		/// <summary>Called once the new object is stored in the project.</summary>
		void ObjectCreated(int nProjectHandle, Guid objectGuid);
	}
}

namespace PELTELOR.ElreVia.POUObject
{
	using PELTELOR.ElreVia.ImplementationObject;

	public interface IPOUObject
	{
		IImplementationObject Implementation { get; }

		PouDeclaration Interface { get; }
	}

	public interface IActionObject
	{
	}

	/// <summary>The declaration part of a POU.</summary>
	public class PouDeclaration
	{
		public string Text { get; set; } = string.Empty;

		public string GetDeclarationSnippet()
		{
			return this.Text;
		}
	}

	/// <summary>A POU: declaration text and an implementation, whose owner it becomes.</summary>
	public class HostPou : HostObject, IPOUObject, ILanguageModelProvider
	{
		IImplementationObject _implementation;

		public PouDeclaration Interface { get; private set; } = new PouDeclaration();

		public IImplementationObject Implementation
		{
			get { return _implementation; }
			set
			{
				_implementation = value;
				if (value != null)
					value.OwnerObject = this;
			}
		}

		public override IEmbeddedObject[] EmbeddedObjects => _implementation == null ? Array.Empty<IEmbeddedObject>() : new IEmbeddedObject[] { _implementation };

		/// <summary>The declaration, parsed; then what the implementation contributes.</summary>
		public void GetLanguageModel(ILanguageModelBuilder builder, out ISequenceStatement declarations, out ISequenceStatement statements)
		{
			declarations = ((ILanguageModelBuilder5)builder).ParseInterfaceSnippet(this.Interface.GetDeclarationSnippet(), true);
			statements = ((ILanguageModelBuilder5)builder).CreateSequenceStatement(null);
			(_implementation as ILanguageModelContributor)?.ContributeToLanguageModel(builder, declarations, statements);
		}

		public override object Clone()
		{
			HostPou clone = (HostPou)base.Clone();
			clone.Interface = new PouDeclaration { Text = this.Interface.Text };
			clone.Implementation = GenericObject2.DeepCopy(_implementation);
			return clone;
		}
	}
}

namespace PELTELOR.ElreVia.MethodObject
{
	public interface IPOUMethodObject
	{
	}
}

namespace PELTELOR.ElreVia.PropertyObject
{
	public interface IPropertyAccessorObject
	{
	}
}

namespace PELTELOR.ElreVia.TransitionObject
{
	public interface ITransitionObject
	{
	}
}

namespace PELTELOR.ElreVia.ApplicationObject
{
	public interface IApplicationObject
	{
	}

	public class HostApplication : HostObject, IApplicationObject
	{
	}
}

namespace PELTELOR.ElreVia.DeviceObject
{
	public interface IDeviceObject
	{
	}
}

namespace PELTELOR.ElreVia.GVLObject
{
	public interface IGVLObject4
	{
	}

	public class HostGvl : HostObject, IGVLObject4
	{
	}
}
