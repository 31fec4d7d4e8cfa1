/*
 * Caches one spelling annotation source per project Guid, creating and setting it up on first
 * request under a lock.
 */
using System.Collections.Generic;
using Paratext.Checks.Spelling;
using Paratext.Data;

namespace SharedNonPortable.Checking.Spelling
{
	public class SpellingAnnoatationSources
	{
		private static Dictionary<HexId, SpellingAnnotationSource> _sources =
			new Dictionary<HexId, SpellingAnnotationSource>();

		public static SpellingAnnotationSource Get(ScrText scrText)
		{
			lock (_sources)
			{
				if (_sources.TryGetValue(scrText.Guid, out var source))
					return source;
				// Setup runs before the source is cached, so every returned source has already
				// been set up.
				source = new SpellingAnnotationSource(scrText);
				source.Setup();
				_sources.Add(scrText.Guid, source);
				return source;
			}
		}
	}
}
