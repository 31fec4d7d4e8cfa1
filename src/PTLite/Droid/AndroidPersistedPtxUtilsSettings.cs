using Android.Content;
using PtxUtils;

namespace PTLite.Droid
{
    /// <summary>
    /// A plain in-memory holder. SafeSave writes nothing from here.
    /// </summary>
    internal class AndroidPersistedPtxUtilsSettings : IPtxUtilsSettings
    {
        // on Android, we always save these values to SQLite, with AccountSettings.
        public SerializableStringDictionary MementoData { get; set; }
        public bool UpgradeNeeded { get; set; }
        public bool EnableFormSnapping { get; set; }

        public void SafeSave()
        {
            // This is saved to sqlite whenever changes happen
        }
    }
}
