/*
 * Run context for dataflow code, holding a driver, a logger and a CancellationTokenSource that the
 * context creates and owns. Cancel and CancelToken both read that source, and Dispose disposes it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Codabix.EntityModel;

namespace Codabix.ComponentModel.Dataflow
{
    public partial class CodabixDataContext : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixDataflowDriver driver;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixEntityStatusLogger logger;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Each read creates a new NoneDataContext, so two reads return two separate objects.
        /// </summary>
        public static CodabixDataContext None => new NoneDataContext();

        public bool Cancel => GetCancellationTokenSource().Token.IsCancellationRequested;

        /// <summary>
        /// Once the context is disposed, reading Token from the disposed source throws
        /// ObjectDisposedException.
        /// </summary>
        public CancellationToken CancelToken => GetCancellationTokenSource().Token;

        public virtual ICodabixDataflowDriver Driver => driver;

        public virtual ICodabixEntityStatusLogger Logger => logger;

        protected CodabixDataContext()
        {
            cancellationTokenSource = new CancellationTokenSource();
        }

        protected CodabixDataContext(ICodabixDataflowDriver driver)
            : this()
        {
            this.driver = driver;
        }

        internal CancellationTokenSource GetCancellationTokenSource()
        {
            return cancellationTokenSource;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The source is disposed only when disposing is true. Calling Dispose a second time is
            // harmless, because CancellationTokenSource ignores repeated disposal.
            if (disposing)
            {
                GetCancellationTokenSource().Dispose();
            }
        }
    }
}
