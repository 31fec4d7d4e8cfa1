/*
 * Abstracts host-app services: alert dialogs, main-activity restart, the read-only lock state and
 * display width and height.
 */
using PTLite.jsonInterops;

namespace PTLite
{
    public interface IApp
    {
        void DisplayAlert(string title, string message, string accept);

        void RestartMainActivity();

        ReadOnlyLockStateJSON ReadOnlyLockState { get; set; }
        int Width { get; }
        int Height { get; }
    }
}
