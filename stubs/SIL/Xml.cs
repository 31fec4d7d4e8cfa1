// Stand-in for SIL.Xml (part of SIL's libraries). ParallelText.cs imports the namespace but calls nothing from it,
// so it has no public members; this type only makes the namespace exist.
namespace SIL.Xml
{
	internal static class NamespaceMarker
	{
	}
}
