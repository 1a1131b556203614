/*
 * Holds the per-session script state; the constructor creates every component and hands each one
 * this runtime. The nested types bridge asynchronous .NET work to script promises.
 * PromiseContext.Start posts PromiseCallbackState.Run, which sets the operation's lock bit, wraps
 * RunCallback in an EventSubscription and passes RunAsync to the session. RunAsync awaits the
 * source, then, holding the node lock at ReadWrite and the session sync root, clears the bit and
 * invokes the subscription. Other nested types adapt IResultSource<T> receivers to script getters,
 * setters and functions, and enumerate argument lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Codabix;
using Codabix.Collections.Specialized;
using Jurassic;
using Jurassic.Library;
using Lorvirix;

internal sealed partial class ScriptRuntime : IDisposable
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ScriptSession session;

	/// <summary>
	/// Weak-keyed table, so an entry goes away once its key object is garbage collected.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ConditionalWeakTable<object, ObjectInstance> scopeConcurrencyLock;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeScriptObject2 nodeObject;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ScriptUtilityObject utilityObject;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly EnvironmentObject environmentObject;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly StreamPrototype streamPrototype;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeEventSubscriber nodeEventSubscriber;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NetworkModule networkModule;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeHistoryObject nodeHistoryObject;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ScriptHelperObject helperObject;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly TimerScheduler timerScheduler;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool disposed;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool isActive;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<TimerEntry> timers = new List<TimerEntry>();

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly CodabixWeakSet<EventSubscription> subscriptions = new CodabixWeakSet<EventSubscription>();

	/// <summary>
	/// Strong references, unlike the weak set above, so subscriptions placed here stay alive as
	/// long as the runtime does.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly HashSet<EventSubscription> pinnedSubscriptions = new HashSet<EventSubscription>();

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly HashSet<DeferredActionBase> deferredActions = new HashSet<DeferredActionBase>();

	public ScriptRuntime(ScriptSession session)
	{
		this.session = session;
		isActive = true;
		scopeConcurrencyLock = new ConditionalWeakTable<object, ObjectInstance>();
		// Each component receives this runtime while the constructor is still running, so any
		// field assigned later in this list is still null if an earlier component's constructor
		// reads it.
		nodeObject = new NodeScriptObject2(this);
		nodeEventSubscriber = new NodeEventSubscriber(this);
		networkModule = new NetworkModule(this);
		utilityObject = new ScriptUtilityObject(this);
		streamPrototype = new StreamPrototype(this);
		nodeHistoryObject = new NodeHistoryObject(this);
		environmentObject = new EnvironmentObject(this);
		helperObject = new ScriptHelperObject(this);
		timerScheduler = new TimerScheduler(this);
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// Finalization is suppressed only after Dispose(true) has run.
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Carries one asynchronous operation from its background await to the script handler. RunAsync
	/// sets failure, and RunCallback reads it later when it is run through callState.
	/// </summary>
	private sealed class AsyncInvocation<T>
	{
		public Exception failure;

		public EventSubscription callState;

		public PromiseCallbackState<T> invocationState;

		internal object RunCallback(FunctionInstance function, object[] arguments)
		{
			// On success the raw value goes through transform if one is set. For example, a result
			// of 5 with transform x => x.ToString() reaches the fulfilled handler as "5". The
			// handler is called with the engine's global object as this.
			if (failure == null)
			{
				if (invocationState.context.transform != null)
				{
					invocationState.transformed = invocationState.context.transform(invocationState.rawValue);
				}
				else
				{
					invocationState.transformed = invocationState.rawValue;
				}
				return invocationState.fulfilledHandler.Call(invocationState.context.runtime.GetSession().GetEngine().Global, new object[] { invocationState.transformed });
			}
			// On failure the context's shared errorValue gets an error-code property and is filled
			// from the exception, and then passed to the rejected handler. The same ErrorInstance
			// is reused, not created here.
			invocationState.context.errorValue[StringLookup.GetString(2120462574)] = ScriptRuntime.GetErrorCode(failure);
			ScriptRuntime.FillErrorObject(invocationState.context.errorValue, failure);
			return invocationState.rejectedHandler.Call(invocationState.context.runtime.GetSession().GetEngine().Global, new object[] { invocationState.context.errorValue });
		}

		internal async Task RunAsync()
		{
			try
			{
				// Exceptions accepted by CanCatch are recorded instead of thrown, so the lock bit
				// is still cleared and the callback still runs below.
				invocationState.rawValue = await invocationState.context.asyncSource();
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				failure = ex;
			}
			(bool, Exception) pending = default;
			using (ICodabixNodeLock nodeLock = await invocationState.context.runtime.GetSession().GetServiceHost().AcquireNodeLockAsync())
			{
				using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.ReadWrite))
				{
					lock (invocationState.context.runtime.GetSession().GetSyncRoot())
					{
						if (invocationState.context.lockState != null)
						{
							// Clears only this operation's bit; for example, ActiveMask 0b110 with
							// lockMask 0b010 becomes 0b100, and only a result of 0 picks up the
							// pending completion.
							invocationState.context.lockState.ActiveMask &= ~invocationState.context.lockMask;
							if (invocationState.context.lockState.ActiveMask == 0u)
							{
								pending = invocationState.context.lockState.pendingCompletion;
							}
						}
						try
						{
							// Invokes the subscription that wraps RunCallback; Release in the
							// finally block runs even if the script handler throws.
							callState.Invoke(Array.Empty<object>());
						}
						finally
						{
							callState.Release();
						}
					}
				}
			}
			if (pending.Item1)
			{
				try
				{
					// Exceptions from completion that CanCatch accepts do not propagate out of
					// RunAsync.
					await invocationState.context.lockState.CompleteAsync(pending.Item2);
				}
				catch (Exception ex) when (ex.CanCatch())
				{
				}
			}
		}
	}

	private sealed class CallbackBridge<T>
	{
		public ObjectInstance engine;

		public Func<T, object> getter;

		public Action<T, object> setter;

		/// <summary>
		/// Accepts only receivers that implement IResultSource&lt;T&gt;; any other this value, such
		/// as a plain script object, raises a TypeError and getter is not called.
		/// </summary>
		internal object GetValue(object thisObject)
		{
			if (thisObject is IResultSource<T> source)
			{
				return getter(source.Value);
			}
			throw new JavaScriptException(ErrorType.TypeError, StringLookup.GetString(2120462576));
		}

		internal void SetValue(object thisObject, object value)
		{
			if (thisObject is IResultSource<T> source)
			{
				setter(source.Value, value);
				return;
			}
			throw new JavaScriptException(ErrorType.TypeError, StringLookup.GetString(2120462576));
		}
	}

	/// <summary>
	/// Enumerates items: a single argument that is a script array is yielded element by element,
	/// and any other argument list is yielded as is. State 0 starts enumeration, 1 means inside an
	/// array, 2 means inside the argument list, -1 means finished or mid-step, and -2 means an
	/// enumerable not yet enumerated.
	/// </summary>
	private sealed class ObjectValueEnumerator : IEnumerable<object>, IEnumerable, IEnumerator<object>, IEnumerator, IDisposable
	{
		private int state;

		private object current;

		private readonly int initialThreadId;

		private object[] source;

		public object[] items;

		public ScriptRuntime runtime;

		private ObjectInstance arrayInstance;

		private int length;

		private int index;

		private object[] remaining;

		private int remainingIndex;

		public ObjectValueEnumerator(int state)
		{
			this.state = state;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		public object Current => current;

		public bool MoveNext()
		{
			switch (state)
			{
			case 0:
				// State is set to -1 first, so if an exception escapes, for example from
				// CheckCancellationRequest, later MoveNext calls return false.
				state = -1;
				// Example: [[1,2]] with a script array yields 1 and 2; [[1,2], 3] yields the array
				// and then 3; a single non-array argument yields itself.
				if (source.Length == 1)
				{
					arrayInstance = source[0] as ObjectInstance;
					if (arrayInstance != null && runtime.session.GetEngine().Array.HasInstance(source[0]))
					{
						// Length is read once, so elements appended to the array during
						// enumeration are not visited.
						length = Convert.ToInt32(arrayInstance[StringLookup.GetString(2120454330)]);
						index = 0;
						return MoveNextArrayItem();
					}
				}
				remaining = source;
				remainingIndex = 0;
				return MoveNextRemaining();
			case 1:
				state = -1;
				index++;
				return MoveNextArrayItem();
			case 2:
				state = -1;
				remainingIndex++;
				return MoveNextRemaining();
			default:
				return false;
			}
		}

		private bool MoveNextArrayItem()
		{
			if (index < length)
			{
				// Cancellation is checked once per array element; the plain argument path does not
				// check it.
				runtime.session.GetEngine().CheckCancellationRequest();
				current = arrayInstance[index];
				state = 1;
				return true;
			}
			return false;
		}

		private bool MoveNextRemaining()
		{
			if (remainingIndex < remaining.Length)
			{
				current = remaining[remainingIndex];
				state = 2;
				return true;
			}
			remaining = null;
			return false;
		}

		public IEnumerator<object> GetEnumerator()
		{
			ObjectValueEnumerator enumerator;
			// The instance reuses itself only on its creating thread and only while still at -2.
			// Otherwise a new enumerator sharing the runtime is made, so each enumeration keeps
			// its own index. source is rebound to items in both cases.
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
			{
				state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new ObjectValueEnumerator(0);
				enumerator.runtime = runtime;
			}
			enumerator.source = items;
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
		}
	}

	private sealed class PromiseCallbackState<T>
	{
		public object transformed;

		public T rawValue;

		public FunctionInstance fulfilledHandler;

		public FunctionInstance rejectedHandler;

		public PromiseContext<T> context;

		/// <summary>
		/// Runs through runtime.Post. It registers and sets this operation's lock bit, wraps
		/// RunCallback in a subscription, then hands RunAsync to the session.
		/// </summary>
		internal void Run()
		{
			AsyncInvocation<T> invocation = new AsyncInvocation<T>();
			invocation.invocationState = this;
			if (context.lockState != null)
			{
				context.lockState.Register(context.lockMask);
				context.lockState.ActiveMask |= context.lockMask;
			}
			invocation.failure = null;
			invocation.callState = EventSubscription.Create(context.runtime, null, new Func<FunctionInstance, object[], object>(invocation.RunCallback), null, false);
			try
			{
				context.runtime.GetSession().Run(new Func<Task>(invocation.RunAsync));
			}
			catch
			{
				if (context.lockState != null)
				{
					context.lockState.ActiveMask &= ~context.lockMask;
				}
				invocation.callState.Release();
				throw;
			}
			// completion runs once scheduling has succeeded, not when the asynchronous work
			// finishes.
			context.completion?.Invoke();
		}
	}

	private sealed class ResultDispatcher<T>
	{
		public ObjectInstance target;

		public Func<T, object[], object> handler;

		internal object Dispatch(object thisObject, object[] arguments)
		{
			if (thisObject is IResultSource<T> source)
			{
				// Uses the same receiver check as CallbackBridge; the typed value and the raw
				// script arguments go to handler.
				return handler(source.Value, arguments);
			}
			throw new JavaScriptException(ErrorType.TypeError, StringLookup.GetString(2120462576));
		}
	}

	/// <summary>
	/// Per-call settings of one promise: the async source, an optional transform, the shared error
	/// object, an optional lock (lockState with its bit lockMask) and an optional completion
	/// action.
	/// </summary>
	private sealed class PromiseContext<T>
	{
		public ScriptRuntime runtime;

		public DeferredActionBase lockState;

		public uint lockMask;

		public Func<T, object> transform;

		public ErrorInstance errorValue;

		public Func<Task<T>> asyncSource;

		public Action completion;

		/// <summary>
		/// Takes the fulfilled and rejected handlers and hands all further work to runtime.Post.
		/// </summary>
		internal void Start(FunctionInstance fulfilled, FunctionInstance rejected)
		{
			PromiseCallbackState<T> callbackState = new PromiseCallbackState<T>();
			callbackState.context = this;
			callbackState.fulfilledHandler = fulfilled;
			callbackState.rejectedHandler = rejected;
			// Each Start creates fresh callback state, so one context can start several operations
			// without sharing rawValue or transformed; they still share errorValue.
			callbackState.rawValue = default(T);
			callbackState.transformed = null;
			runtime.Post(new Action(callbackState.Run));
		}
	}

	private sealed class InvocationState
	{
		public object input;

		public object[] arguments;

		public EventBinding binding;
	}

	private sealed class InvocationReference
	{
		public object instance;

		public EventBinding bindingHandle;
	}

	private sealed class EventBinding
	{
		public bool isEnabled;

		public ScriptRuntime owner;

		public Func<object, object> getter;

		public Action<object, object> setter;
	}

	private sealed class FunctionBinding
	{
		public ScriptRuntime owner;

		public Func<object, object[], object> function;
	}

	private sealed class NamedObjectRef
	{
		public ObjectInstance target;

		public string key;
	}

	private sealed class PendingCall
	{
		public object receiver;

		public object[] args;

		public FunctionBinding binding;
	}

	private sealed class NamedObjectKey
	{
		public ObjectInstance objectTarget;

		public string propertyName;
	}

	private sealed class ScopeCallbackHolder
	{
		public Action<FunctionInstance, FunctionInstance> scopeAction;
	}

	private sealed class ObjectHolder
	{
		public ObjectInstance holder;
	}

	private sealed class ValueCallbacks
	{
		public Action<object> onSuccess;

		public Action<object> onFailure;
	}

	private sealed class ActionHolder
	{
		public Action callback;
	}
}
