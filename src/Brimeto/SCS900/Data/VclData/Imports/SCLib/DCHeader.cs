using Brimeto.Vce.Data.DC;

namespace Brimeto.SCS900.Data.VclData.Imports.SCLib
{
	/// <summary>
	/// Ids, common code and descriptions of the point attribute records.
	/// </summary>
	internal static class DCHeader
	{
		public const string NumericLabel = "88";
		public const string DescriptionLabel = "89";
		public const string CodeLabel = "90";
		public const string NoteLabel = "91";
		public const string ScaleLabel = "92";
		public const string TitleLabel = "96";
		public const string DescriptionVersion = "[ReferenceVersion]";
		public const string NumericAttributeHeader = "Numeric attribute";
		public const string CodeHeader = "Code attribute";
		public const string NoteHeader = "Note attribute";
		public const string DecimalPoint = ".";
	}

	/// <summary>
	/// Texts of the importer, by resource key.
	/// </summary>
	internal static class ConstantData
	{
		internal static class Strings
		{
			public static string getString(string key)
			{
				return AssemblyContext.GetResourceText(key);
			}
		}
	}
}
