using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks.Dataflow;
using Lorvirix;

namespace Codabix.ComponentModel.Dataflow
{
    /// <summary>
    /// Provides functions and data streams.
    /// </summary>
    public static partial class CodabixDataflow
    {
        //
        //--- Run
        //

        /// <summary>
        /// Runs dataflow and returns a controller for it.
        /// </summary>
        /// <param name="dataflows">Dataflow functions</param>
        /// <returns>Dataflow controller.</returns>
        public static Controller Run(params Func<CancellationToken, Task>[] dataflows)
        {
            return new(CodabixDataContext.None, (ct) => dataflows.Select((df) => df(ct)));
        }

        /// <summary>
        /// Runs dataflow in given context and returns a controller for it.
        /// </summary>
        /// <typeparam name="T">Type of the data to be provided by the dataflow manager.</typeparam>
        /// <typeparam name="TDataflow">Type of the dataflow manager.</typeparam>
        /// <param name="context">Flow context.</param>
        /// <param name="dataflowSinks">Required actions related to the dataflow managers.</param>
        /// <returns>Dataflow controller.</returns>
        public static Controller RunWith<T, TDataflow>(CodabixDataContext context, params CodabixDataflow<T>.Sink<TDataflow>[] dataflowSinks)
            where TDataflow : CodabixDataflow<T>
        {
            return new(context, (ct) => FlowAsync<T, TDataflow>(dataflowSinks, context, ct));
        }

        //
        //--- CreateBranch
        //

        /// <summary>
        /// Creates a branch for the dataflow.
        /// </summary>
        /// <param name="name">An identifying name of the branch.</param>
        /// <returns>A branch object.</returns>
        public static Branch CreateBranch(string name)
        {
            return new(name);
        }

        //
        //--- From
        //

        /// <summary>
        /// Makes a dataflow sequence.
        /// </summary>
        /// <typeparam name="T">Type of the managed data.</typeparam>
        /// <param name="producers">Data producers.</param>
        /// <returns>Dataflow sequence.</returns>
        public static CodabixDataflow<T>.Origin<CodabixDataflow<T>> From<T>(
            IEnumerable<ICodabixDataProducer<T>> producers)
        {
            return new((sources, consumers) => new CodabixDataflow<T>(sources, consumers), producers);
        }

        /// <summary>
        /// Makes a dataflow sequence.
        /// </summary>
        /// <typeparam name="T">Type of the managed data.</typeparam>
        /// <param name="producers">Data producers.</param>
        /// <returns>Dataflow sequence.</returns>
        public static CodabixDataflow<T>.Origin<CodabixDataflow<T>> From<T>(
            params ICodabixDataProducer<T>[] producers)
        {
            return From(producers.StaticCast<IEnumerable<ICodabixDataProducer<T>>>());
        }

        //
        //--- Branch
        //

        /// <summary>
        /// Provides operations for a branch of the dataflow.
        /// </summary>
        public class Branch : IDisposable
        {
            //
            //--- _token
            //

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private CancellationTokenRegistration _token;

            //
            //--- _tokenSource
            //

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private CancellationTokenSource? _tokenSource;

            //
            //--- _sync
            //

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private object _sync;

            //
            //--- _name
            //

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _name;

            //
            //--- ctor
            //

            internal Branch(string name)
            {
                _name = name ?? "";
                _tokenSource = new CancellationTokenSource();
                _sync = new object();
            }

            //
            //--- ctor
            //

            internal Branch(string name, Branch parent)
                : this(name)
            {
                _token = parent.Token.Register(Undo);
            }

            //
            //--- Name
            //

            public string Name => _name;

            //
            //--- Token
            //

            public CancellationToken Token => (_tokenSource ?? throw new InvalidOperationException()).Token;

            //
            //--- CreateChild
            //

            public Branch CreateChild(string name)
            {
                return new(name, this);
            }

            //
            //--- Dispose
            //

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            //
            //--- MergeAsync
            //

            public async Task MergeAsync(IEnumerable<Task> tasks, CancellationToken opponentToken)
            {
                var opponentTokenReg = opponentToken.Register(Undo);

                try
                {
                    await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
                }
                finally
                {
                    Undo();
                    opponentTokenReg.Dispose();
                }
            }

            //
            //--- ToString
            //

            public override string ToString()
            {
                return $"Branch: {Name}[Token unfired]";
            }

            //
            //--- Undo
            //

            public void Undo()
            {
                lock (_sync)
                {
                    _token.Dispose();

                    if (_tokenSource is not null)
                    {
                        _tokenSource.Cancel();
                    }

                    _tokenSource?.Dispose();
                    _tokenSource = null;
                }
            }

            //
            //--- Dispose
            //

            protected virtual void Dispose(bool disposing)
            {
                if (!disposing) return;
                Undo();
            }
        }

        //
        //--- Controller
        //

        /// <summary>
        /// Provides operations to the dataflow.
        /// </summary>
        public class Controller : IDisposable
        {
            //
            //--- _context
            //

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly CodabixDataContext _context;

            //
            //--- _task
            //

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Task _task;

            //
            //--- ctor
            //

            internal Controller(
                CodabixDataContext context,
                Func<CancellationToken, IEnumerable<Task>> taskGenerator)
            {
                context.DenyNull(nameof(context), false);
                taskGenerator.DenyNull(nameof(taskGenerator), false);
                _context = context;
                _task = Task.WhenAll(taskGenerator(_context.CancelToken));
            }

            //
            //--- Dispose
            //

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            //
            //--- Shutdown
            //

            public void Shutdown()
            {
                ShutdownAsync().GetAwaiter().GetResult();
            }

            //
            //--- ShutdownAsync
            //

            public Task ShutdownAsync()
            {
                _context.GetCancellationTokenSource().Cancel();
                var driver = _context.Driver;
                if (driver is null)
                    return _task;
                var driverTask = driver.ShutdownAsync(CancellationToken.None);
                return Task.WhenAll(driverTask, _task);
            }

            //
            //--- Dispose
            //

            protected virtual void Dispose(bool disposing)
            {
                if (!disposing) return;
                Shutdown();
                _context.Dispose();
            }
        }
    }

    //
    //--- CodabixDataflowException
    //

    [Serializable]
    public partial class CodabixDataflowException : Exception
    {
        //
        //--- _code
        //

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int? _code;

        /// <summary>
        /// Creates an instance of the exception.
        /// </summary>
        /// <param name="code">An error code.</param>
        public CodabixDataflowException(int code)
        {
            _code = code;
        }

        /// <summary>
        /// Creates an instance of the exception.
        /// </summary>
        /// <param name="code">An error code.</param>
        /// <param name="message">An error message.</param>
        public CodabixDataflowException(int code, string message)
            : base(message)
        {
            _code = code;
        }

        /// <summary>
        /// Creates an instance of the exception.
        /// </summary>
        /// <param name="code">An error code.</param>
        /// <param name="message">An error message.</param>
        /// <param name="inner">An internal exception.</param>
        public CodabixDataflowException(int code, string message, Exception inner)
            : base(message, inner)
        {
            _code = code;
        }

        /// <summary>
        /// Creates an instance of the exception.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected CodabixDataflowException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            info.DenyNull(nameof(info), false);
            if (info.GetBoolean("HasCode"))
                _code = info.GetInt32("Code");
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public int? Code => _code;

        /// <summary>
        /// Sets the object data.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.DenyNull(nameof(info), false);
            base.GetObjectData(info, context);
            info.AddValue("HasCode", Code.HasValue);
            if (Code.HasValue)
                info.AddValue("Code", Code.Value);
        }
    }
}
