/*
 * Holds event data with a result object, a state and an error code, which start as null, None and
 * 0.
 */
using System;
using System.Windows;

namespace Wellevio.MailService
{
    public class EventHandlersArgs : EventArgs
    {
        public EventHandlersArgs()
        {
            this.ErrCode = 0;
            this.States = Wellevio.States.None;
        }

        public Object Result { get; internal set; }

        public States States { get; internal set; }

        public int ErrCode { get; internal set; }
    }
}
