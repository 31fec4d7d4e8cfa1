/*
 * Always returns an empty string and ignores TextChanged subscriptions.
 */
using Paratext.Data;
using SIL.Scripture;
using System;

namespace Paratext.Repository
{
    class EmptyIGetText : IGetText
    {
        public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
        {
            return "";
        }

        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            // The accessors discard handlers, so subscribing has no effect and the event is never
            // raised.
            add { }
            remove { }
        }
    }
}
