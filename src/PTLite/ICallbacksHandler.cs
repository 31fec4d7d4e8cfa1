/*
 * One method takes a pane's action with its data, a cancel id and an optional callback id.
 */
namespace PTLite {
    public interface ICallbacksHandler {
        void HandleCallbacks(string paneName, string action, string simpleData, string data, string cancelId, string callbackid = null);
    }
}
