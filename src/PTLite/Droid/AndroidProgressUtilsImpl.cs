/*
 * Runs progress actions on Android's main looper. Synchronous calls block the caller until the
 * action finishes, while later calls post the action and return. Exceptions thrown by these
 * actions are traced and passed to IContent.ReportException rather than rethrown. The Execute
 * methods run the action inline without any progress display.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Android.OS;
using NetLoc.Localizing;
using PtxUtils;
using PtxUtils.Progress;
using Xamarin.Forms;
using Thread = System.Threading.Thread;

namespace PTLite.Droid
{
    public class AndroidProgressUtilsImpl : ProgressUtils
    {
        readonly IContent _content;
        public AndroidProgressUtilsImpl(IContent content)
        {
            _content = content;
            
        }

        protected override bool OnMainUiThreadInternal { get; }

        /// <summary>
        /// Blocks until the action has run on the main thread; the exclusively flag is not used.
        /// </summary>
        protected override void InvokeOnUIThreadInternal(ThreadStart action, bool exclusively)
        {
            Handler handler = new Handler(Looper.MainLooper);
            bool onMainThread = Looper.MainLooper.IsCurrentThread;
            // The event is set once run has finished, and a caller off the main thread waits on
            // it.
            var finished = new ManualResetEventSlim(false);
            Action run = ()=>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Trace.TraceError("InvokeOnUIThreadInternal action threw exception" + e.Message);
                    _content.ReportException(e);
                }
                finally
                {
                    // Setting the event in finally releases the waiting thread even when the
                    // action throws.
                    finished.Set();
                }
            };
            // On the main thread a post would run only after we return: run it now
            if (onMainThread)
                run();
            else
                handler.Post(run);

            // Wait for operation to finish
            if (!onMainThread)
                finished.Wait();
        }

        /// <summary>
        /// Posts the action and returns at once; a failure is reported later on the main thread.
        /// </summary>
        protected override void InvokeLaterOnUIThreadInternal(ThreadStart action)
        {
            Handler handler = new Handler(Looper.MainLooper);
            handler.Post(()=> {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Trace.TraceError("InvokeLaterOnUIThreadInternal action threw exception" + e.Message);
                    _content.ReportException(e);
                }
            });
        }

        /// <summary>
        /// Title, cancel mode and topMost are ignored; the action runs to completion on the calling
        /// thread.
        /// </summary>
        protected override void ExecuteInternal(string title, CancelModes cancelMode, ThreadStart action, bool topMost)
        {
            action();
        }

        protected override void ExecuteOnSameThreadInternal(string title, CancelModes cancelMode, ThreadStart action)
        {
            action();
        }
    }
}
