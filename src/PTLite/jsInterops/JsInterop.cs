/*
 * Bridges C# and the web view's JavaScript with an API description record, OrientationType string
 * conversions, and a notifier that tells the page a project changed. The notifier remembers which
 * pane is saving from BeginSave until EndSave. A change emitted in that window carries the pane
 * name, and otherwise passes undefined.
 */
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using PTLite.jsonInterops;
using static PTLite.State;
using PTLite.jsonInterops.Interlinearizer;

namespace PTLite.jsInterops {
    [Preserve (AllMembers = true)]
    public class ApiDescription {
        public string name;
        public string args;
        public string returns;
        public string description;
        public string tags;
    }
    public static class OrientationTypeUtils {
        public static string Stringify (this OrientationType orientation) {
            return EnumStringly<OrientationType>.Stringify (orientation);
        }
        public static OrientationType ToOrientationType (this string str) {
            return EnumStringly<OrientationType>.FromString (str, OrientationType.Unknown);
        }
    }
    class ProjectChangedNotifier
    {
        private readonly IHybridWebView _webView;

        /// <summary>
        /// Sentinel for no save in progress; while it is set, EmitProjectChanged sends undefined
        /// instead of the string none.
        /// </summary>
        private const string NoPane = "none";
        public string _savingPane = NoPane;

        public ProjectChangedNotifier(IHybridWebView webView) {
            _webView = webView;
        }

        public void EmitProjectChanged(string project, string writeScope = null) {
            // With a single-quote delimiter, JsonConvert.ToString yields an escaped JS string
            // literal, so a'b becomes 'a\'b' and a quote inside the name stays part of the string.
            var projectStr = JsonConvert.ToString(project, '\'');
            var writeScopeStr = writeScope == null ? "undefined" : JsonConvert.ToString(writeScope, '\'');
            var savingPaneStr = _savingPane == NoPane ? "undefined" : JsonConvert.ToString(_savingPane, '\'');
            _webView.RunJavascript("window.views.emitProjectChanged(" + projectStr + ", " + writeScopeStr + ", " + savingPaneStr + ");");
        }

        public void BeginSave(string pane) {
            _savingPane = pane;
        }

        public void EndSave() {
            _savingPane = NoPane;
        }
    }
}
