/*
 * Checks that InvokeIfRequired and InvokeIfRequiredWithBegin, called from a worker, run their
 * action on the thread that owns the form's handle. The first has run by the time it returns,
 * while the second has not. A null control runs neither.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CustomControlsNameSpace;
using Xunit;

namespace Tests
{
    public class ThreadExtensionsTests
    {
        [Fact]
        public void ActionsFromAWorkerRunOnTheThreadThatOwnsTheControl()
        {
            using (var form = new Form())
            {
                var owner = Thread.CurrentThread;
                // Reading Handle creates the window on this thread, making it the owner the worker
                // must marshal to.
                var handle = form.Handle;
                Thread ranInvoke = null, ranBegin = null;
                // beginDoneOnReturn starts true, so the later false can only come from the
                // worker's own check.
                bool invokeDoneOnReturn = false, beginDoneOnReturn = true;
                var invoked = new ManualResetEvent(false);
                var worker = new Thread(() =>
                {
                    form.InvokeIfRequired(c => ranInvoke = Thread.CurrentThread);
                    invokeDoneOnReturn = ranInvoke != null;
                    invoked.Set();
                    // The owner pumps no messages until this thread ends.
                    form.InvokeIfRequiredWithBegin(c => ranBegin = Thread.CurrentThread);
                    beginDoneOnReturn = ranBegin != null;
                });
                worker.IsBackground = true;
                worker.Start();
                while (!invoked.WaitOne(10)) Application.DoEvents();
                Assert.True(worker.Join(5000));
                // Pumps messages for up to about 5 s so the posted action can run.
                for (int i = 0; i < 500 && ranBegin == null; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                Assert.True(invokeDoneOnReturn);
                Assert.False(beginDoneOnReturn);
                Assert.Same(owner, ranInvoke);
                Assert.Same(owner, ranBegin);
            }
        }

        [Fact]
        public void ANullControlRunsNothing()
        {
            bool ran = false;
            ((Control)null).InvokeIfRequired(c => ran = true);
            ((Control)null).InvokeIfRequiredWithBegin(c => ran = true);
            Assert.False(ran);
        }
    }
}
