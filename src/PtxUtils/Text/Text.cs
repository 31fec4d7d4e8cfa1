// Callers import PtxUtils.Text; it has no types that anything here uses yet.
namespace PtxUtils.Text
{
}
