/*
 * Names three project view styles; with implicit numbering, Basic is 0.
 */
namespace PTLite.jsInterops
{
	public enum ProjectViewType
	{
		Basic,
		Formatted,
		Unformatted,
	}
}
