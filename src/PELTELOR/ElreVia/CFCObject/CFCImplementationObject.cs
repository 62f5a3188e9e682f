using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.PLCopenXmlSupport;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	/// <summary>
	/// Object encapsulating the implementation language of Continuous Function Charts
	/// </summary>
	[TypeGuid("{32D3375E-C010-41e2-9E43-B2FBF4F2B374}")]
	[StorageVersion("3.3.0.0")]
	public class CFCImplementationObject : AbstractCFCImplementationObject, ICFCImplementationObject2
	{
        /// <summary>
        /// stores the canvas width
        /// </summary>
        [DefaultSerialization("CanvasWidth")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _nCanvasWidth;

        /// <summary>
        /// stores the canvas height
        /// </summary>
        [DefaultSerialization("CanvasHeight")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private int _nCanvasHeight;

        #region ILanguageModelContributor Members

        /// <summary>
        /// Reports the same position text as GetPositionTextForItem; the item found for the
        /// position is not used here, unlike the page-oriented variant.
        /// </summary>
        public override string GetPositionText(long position)
        {
			ICFCItem item;
			return this.GetPositionTextForItem(position,out item);
        }

		#endregion

        #region ICFCImplementationObject2 Members

        /// <summary>
        /// determines whether the Canvas is automatically adapted to the size of the items or not
        /// </summary>
        [DefaultSerialization("AutoSizeCanvas")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private bool _bAutoSizeCanvas = true;

        /// <summary>
        /// Property for accessing the Automatic Canvas size
        /// </summary>
        public bool AutoSizeCanvas
        {
            // Defaults to true, so an object without a stored value starts with auto-sizing on.
            get { return this._bAutoSizeCanvas; }
            set { this._bAutoSizeCanvas = value; }
        }

        /// <summary>
        /// Canvas size in the units stored in the serialized width and height fields; a fresh Size
        /// is built on every get, so changing the returned value does not change the canvas.
        /// </summary>
        public Size CanvasSize
        {
            get { return new Size(this._nCanvasWidth, this._nCanvasHeight); }
            set
            {
                // Width and height are stored separately, each under its own serialized name; no
                // range check is made, so zero or negative sizes are kept as given.
                this._nCanvasWidth = value.Width;
                this._nCanvasHeight = value.Height;
            }
        }
        #endregion
    }
}
