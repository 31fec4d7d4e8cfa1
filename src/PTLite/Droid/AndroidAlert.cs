using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using PtxUtils;
using Xamarin.Forms;

namespace PTLite.Droid
{
    /// <summary>
    /// Alert implementation that never blocks: every alert becomes a dialog posted to the main
    /// thread.
    /// </summary>
    public class AndroidAlert : PtxUtils.Alert
    {
        readonly Context _context;
        public AndroidAlert(Context context)
        {
            _context = context;
        }

        internal void Show(string text, string caption, AlertLevel alertLevel)
        {
            ShowLaterInternal(text, caption, alertLevel);
        }

        protected override void ShowLaterInternal(string text, string caption, AlertLevel alertLevel)
        {
            // This message is matched by its exact text and suppressed silently.
            if (text != null && text.Contains("Paratext will use the English language file instead."))
            {
                // In ptlite with all known fonts translations, we still get this orf English with some fonts of Indic languages.
                // Though a font is installed for Gujarati, it's not. I created the Gujarati-var.ttf with gftools-variable-fonts.py
                // from Google's font source Gujarati-VF.ttf. That's varies nicely. But when testing in ptlite, removing the variant
                // does nothing. I've also tried: Gujarati[wdth,wght].ttf, Gujarati[wght].ttf, Gujarati[wdth,wght].ttf,
                // Gujarati-VariableFont_wdth,wght.ttf. When changing the default font size from 10, this alert is never shown, and
                // down-level and up-level won't display English as a result.
                // By not displaying this warning dialog, the workaround is to change the font size to anything larger than 10.
                return;
            }

            var builder = new AlertDialog.Builder(_context);

            builder.SetTitle(caption);
            builder.SetMessage(text);
            builder.SetIconAttribute(global::Android.Resource.Attribute.AlertDialogIcon);

            // The builder is prepared on the calling thread, but showing the dialog must happen on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                builder.Show();
            });
        }

        /// <summary>
        /// Does not wait for the user and always returns OK, whatever buttons were requested.
        /// </summary>
        protected override AlertResult ShowInternal(IComponent owner, string text, string caption, AlertButtons alertButtons, AlertLevel alertLevel, AlertDefaultButton defaultButton,
            bool showInTaskbar)
        {
            ShowLaterInternal(text, caption, alertLevel);
            return AlertResult.OK;
        }
    }
}
