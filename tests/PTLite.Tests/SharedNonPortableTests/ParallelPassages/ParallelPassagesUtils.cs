using System.Linq;

namespace SharedNonPortableTests.ParallelPassages
{
    /// <summary>
    /// Parallel passages utilities for interoperating between the SLT business object logic and the legacy JSON passages
    /// </summary>
    public static class ParallelPassagesUtils
    {
        /// <summary>
        /// Converts a SLT Parallel Passage to legacy JSON passages
        /// </summary>
        public static PTLite.jsonInterops.ParallelPassage FromSLTParallelPassage(
            this Paratext.ParallelPassages.SLTParallelPassage pps)
        {
            // The references and verses are written as strings, and FromParallelPassage parses
            // them back with the VerseRef string constructor.
            return new PTLite.jsonInterops.ParallelPassage
            {
                reference = pps.Reference.ToString(),
                fullHeadReference = pps.FullHeadReference.ToString(),
                parallelWords = pps.ParallelWords.ToArray(),
                verses = pps.Verses.Select(x => x.ToString()).ToArray()
            };
        }

        /// <summary>
        /// Converts a JSON ParallelPassage to SLT ParallelPassage
        /// </summary>
        public static Paratext.ParallelPassages.SLTParallelPassage
            FromParallelPassage(this PTLite.jsonInterops.ParallelPassage jsonInterop)
        {
            // Verses and parallelWords are paired by index, so parallelWords must have at least as
            // many entries as verses, or an IndexOutOfRangeException is thrown. fullHeadReference
            // is not read here.
            return new Paratext.ParallelPassages.SLTParallelPassage(
                new SIL.Scripture.VerseRef(jsonInterop.reference),
                jsonInterop.verses.Select((x, i) =>
                        new Paratext.ParallelPassages.SLTParallelPassage.VersesWithParallels(
                            new SIL.Scripture.VerseRef(x), jsonInterop.parallelWords[i]))
                    .ToList());
        }
    }
}
