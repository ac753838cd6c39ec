/*
 * Extension methods run an action on a control, marshalling it to the control's UI thread only
 * when the caller is on another thread. A null control does nothing.
 */
using System;
using System.Windows.Forms;

namespace CustomControlsNameSpace
{
    public static class ThreadExtensions
    {
        public static void InvokeIfRequired(this Control c, Action<Control> action)
        {
            if (c == null) return;

            if (c.InvokeRequired) c.Invoke(new Action(() => action(c)));
            else action(c);
        }

        public static void InvokeIfRequiredWithBegin(this Control c, Action<Control> action)
        {
            if (c == null) return;

            // BeginInvoke queues the action and returns without waiting for it to run.
            if (c.InvokeRequired) c.BeginInvoke(new Action(() => action(c)));
            else action(c);
        }
    }
}
