/*
 * Hands out one derived translation manager per project name, creating it on first request with an
 * empty second argument and reusing it afterwards. A shared lock serializes lookup and creation,
 * so concurrent callers get the same instance.
 */
using System.Collections.Generic;
using Paratext.Data;
using Paratext.Base;
using Paratext.Base.DerivedTranslation;

namespace SharedNonPortable.DerivedTranslation
{
    public class DerivedTranslationManagerMultiton
    {
        protected static object _lock = new object(); // synchronize creation of instances for multiple clients


        private static readonly Dictionary<string, DerivedTranslationManager> _instances = new Dictionary<string, DerivedTranslationManager>();
        public static DerivedTranslationManager GetInstance(ScrText scrText)
        {
            lock (_lock)
            {
                string scrTextName = scrText.Name;
                // Keyed by Name rather than Guid, so separate ScrText objects with the same Name
                // share one manager.
                if (!_instances.TryGetValue(scrTextName, out var manager))
                {
                    manager = new DerivedTranslationManager(scrText, string.Empty);
                    _instances.Add(scrTextName, manager);
                }

                return manager;
            }
        }
    }
}
