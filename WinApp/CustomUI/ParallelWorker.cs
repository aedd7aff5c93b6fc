using System;
using System.ComponentModel;

namespace CustomUI
{
    /// <summary>
    /// Runs work on a background thread, then calls done on the thread that called Execute (the
    /// UI thread) with null, or with the exception work threw. Execute while work is still running
    /// throws.
    /// </summary>
    public class ParallelWorker
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public ParallelWorker(Action work, Action<Exception> done)
        {
            worker.DoWork += (sender, e) => work();
            worker.RunWorkerCompleted += (sender, e) => done(e.Error);
        }

        public void Execute()
        {
            worker.RunWorkerAsync();
        }
    }
}
