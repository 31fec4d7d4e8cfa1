/*
 * Defines enums that sort global options by category, context and type.
 */
namespace PTLite.jsonInterops
{
	public enum GlobalOptionCategory
	{
		General,
		Advanced
	}

	public enum GlobalOptionContext
	{
		All,
		Touch,
		Desktop
	}

	public enum GlobalOptionType
	{
		Normal,
		Advanced,
		Hidden
	}
}
