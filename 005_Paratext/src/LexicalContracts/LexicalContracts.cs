// Callers import Paratext.LexicalContracts; the types of the lexicon (J19-J22) come with their jobs.
namespace Paratext.LexicalContracts
{
}
