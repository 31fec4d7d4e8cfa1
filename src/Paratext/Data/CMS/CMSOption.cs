namespace Paratext.Data.CMS
{
	/// <summary>A parameter of a check, by the name of its setting, with the value it has when the project sets none.</summary>
	public class CMSOption
	{
		public string Name { get; set; }

		public string DefaultValue { get; set; }
	}

	/// <summary>
	/// Values that the checks' parameters share.
	/// </summary>
	public static class Common
	{
		/// <summary>Stands for a space in a check's parameter value (where spaces separate the items).</summary>
		public const char EmptyValuePlaceholder = '\uFFFD';
	}
}
