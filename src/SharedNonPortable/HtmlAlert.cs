using System;
using System.ComponentModel;
using PTLite;
using PtxUtils;

namespace SharedNonPortable
{
    /// <summary>
    /// Implements alerts (modal dialogs) partly by calling back into Javascript for in the C++ layer
    /// </summary>
    public class HtmlAlert : Alert
    {
        // HTML and Paratext.DefaultViewModel combine the behaviour for Alert.Show and Alert.ShowLater so we always use the later behaviour
        // This may be better in the long term as this class is primarily for presenting information updates to the user and doesn't require responding.
        private readonly PTLite.CSharpObject _cSharpObject=null;
        private readonly Action<string, string, AlertLevel> _fallback;

        public HtmlAlert(PTLite.CSharpObject cSharpObject, Action<string, string, AlertLevel> fallback)
        {
            _cSharpObject = cSharpObject;
            _fallback = fallback;
        }

        /// <summary>
        /// Shows a non-blocking alert in the JavaScript UI. Before that side is ready, it falls
        /// back to the native display.
        /// </summary>
        protected override void ShowLaterInternal(string text, string caption, AlertLevel alertLevel)
        {
            if (text != null && text.Contains("Paratext will use the English language file instead."))
            {
                // This warning message is to avoid, because this is a resource that ScrTextCollection.ProcessPendingResourceProjects needs
                // for away around a remotely possible but difficult to debug deadlock
                return;
            }

            if (!_cSharpObject.IsReady)
            {
                _fallback(text, caption, alertLevel); // Show alert natively
                return;
            }

            // Mapping: VeryImportant becomes Error and Important becomes Warning. Warning and any
            // other level become Info.
            var type = CSharpObject.AlertSeverity.Info;
            switch (alertLevel)
            {
                case AlertLevel.VeryImportant:
                    type = CSharpObject.AlertSeverity.Error;
                    break;
                case AlertLevel.Warning:
                    type = CSharpObject.AlertSeverity.Info;
                    break;
                case AlertLevel.Important:
                    type = CSharpObject.AlertSeverity.Warning;
                    break;
            }

            _cSharpObject.DisplayUIAlert(caption, text, type); // their expectation is a HTML convertable string but currently plain text will do
        }
	    /// <summary>
	    /// Never waits for an answer. The owner, buttons, default button and taskbar flag are
	    /// ignored, and the result is always OK. A caller offering Yes/No or Cancel therefore
	    /// always sees OK.
	    /// </summary>
	    protected override AlertResult ShowInternal(IComponent owner, string text, string caption, AlertButtons alertButtons, AlertLevel alertLevel, AlertDefaultButton defaultButton, bool showInTaskbar)
	    {
            ShowLaterInternal(text, caption, alertLevel);
            return AlertResult.OK; // need something to satisfy the abstract class

        }
    }
}
