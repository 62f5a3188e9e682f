/*
 * Reads and writes the default CFC page width, page height and margin width as per-user options
 * under one fixed subkey, and falls back to 72, 96 and 12 when no int is stored.
 */
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.CFCObject.PLCopenXML {
	internal static class OptionsHelper
	{		
		private static readonly string CFC_EDITOR_SUB_KEY = "{43AE06BC-C226-4d9e-B428-430794D7E20E}";
		private static readonly string DEFAULT_PAGE_WIDTH = "DefaultPageWidth";
		private static readonly string DEFAULT_PAGE_HEIGHT = "DefaultPageHeight";
		private static readonly string DEFAULT_MARGIN_WIDTH = "DefaultMarginWidth";

		public static int DefaultCFCPageWidth
		{
			get
			{
				// HasValue with typeof(int) guards the cast, so a missing value or one of another
				// type returns the default instead of failing the cast.
				if(CFCEditorOptionKey.HasValue(DEFAULT_PAGE_WIDTH, typeof(int)))
					return (int)CFCEditorOptionKey[DEFAULT_PAGE_WIDTH];

				return 72;
			}

			set
			{
				CFCEditorOptionKey[DEFAULT_PAGE_WIDTH] = value;
			}
		}

		public static int DefaultCFCPageHeight
		{
			get 
			{
				if(CFCEditorOptionKey.HasValue(DEFAULT_PAGE_HEIGHT, typeof(int)))
					return (int)CFCEditorOptionKey[DEFAULT_PAGE_HEIGHT];

				return 96;
			}

			set 
			{
				CFCEditorOptionKey[DEFAULT_PAGE_HEIGHT] = value;
			}
		}

		public static int DefaultCFCPageMarginWidth
		{
			get
			{
				if (CFCEditorOptionKey.HasValue(DEFAULT_MARGIN_WIDTH, typeof(int)))
					return (int)CFCEditorOptionKey[DEFAULT_MARGIN_WIDTH];

				return 12;
			}

			set
			{
				CFCEditorOptionKey[DEFAULT_MARGIN_WIDTH] = value;
			}
		}

		/// <summary>
		/// Fetched anew on each access from the USER root with CreateSubKey, so every getter and
		/// setter goes through the same subkey.
		/// </summary>
		private static IOptionKey CFCEditorOptionKey
		{
			get
			{
				return APEnvironment.OptionStorage.GetRootKey(OptionRoot.USER).CreateSubKey(CFC_EDITOR_SUB_KEY);
			}
		}		
	}
}
