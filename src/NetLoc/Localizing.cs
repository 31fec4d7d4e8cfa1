// Callers import NetLoc.Localizing; it has no types that anything here uses yet.
namespace NetLoc.Localizing
{
}
