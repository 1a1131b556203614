/*
 * Runs a watchdog timer that calls the pulse delegate whenever Interval milliseconds pass without
 * a Reset call. Start launches a background loop that waits on a semaphore. Reset releases that
 * semaphore to restart the wait. Stop or StopAsync set a stop flag, release the semaphore, wait
 * for the loop to end, and then clear the task and semaphore so Start can be called again. One
 * lock guards the task, semaphore and flag fields.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvirix
{
    public class WatchDog : IDisposable
    {
        public WatchDog( Func<Task> pulse )
        {
            pulseLock = new Object();

            // The default timeout is 60000 ms. Interval is read again on each wait, so a change
            // takes effect at the next cycle.
            Interval = 60000;

            pulseToken = pulse;
        }

        public Int32 Interval
        {
            get
            {
                return impulseInterval;
            }
            set
            {
                impulseInterval = value;
            }
        }

        public Boolean IsStarted
        {
            get
            {
                lock( pulseLock )
                {
                    return pulseTask != null;
                }
            }
        }

        public void Start()
        {
            lock( pulseLock )
            {
                if( pulseTask != null )
                    throw new InvalidOperationException();            

                // The semaphore starts at zero so the first wait runs the full interval. It is
                // also handed to the loop directly, so the loop keeps its own reference after the
                // field is cleared.
                var e = pulseSignal = new SemaphoreSlim( 0 );

                pulseTask = Task.Run( () => pulseCore( e ) );
            }
        }

        public void Stop()
        {
            if( !performCancel() )
                return;

            try
            {
                // Blocks until the loop exits. An exception that the loop did not swallow surfaces
                // here, and the finally block still releases the semaphore and resets the state.
                pulseTask.GetAwaiter().GetResult();
            }
            finally
            {
                finalizeCore();
            }
        }

        public async Task StopAsync()
        {
            if( !performCancel() )
                return;

            try
            {
                await pulseTask.ConfigureAwait( false );
            }
            finally
            {
                finalizeCore();
            }
        }

        public void Reset()
        {
            lock( pulseLock )
            {
                if( pulseTask == null )
                    throw new InvalidOperationException();

                // Releasing only when the count is zero keeps at most one pending signal, so
                // several Reset calls within one interval wake the loop once.
                if( pulseSignal.CurrentCount == default( Int32 ) )
                    pulseSignal.Release();
            }
        }

        public void Dispose()
        {
            Dispose( true );

            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( Boolean disposing )
        {
            if( disposing )
            {
                // Dispose only stops the loop. A watchdog that was never started returns at once.
                Stop();
            }
        }

        private Boolean performCancel()
        {
            lock( pulseLock )
            {
                if( pulseTask == null )
                    return false;

                // A second stop while one is already in progress throws rather than waiting for
                // the first.
                if( disposeFlag )
                    throw new InvalidOperationException();

                // The flag is set before the release so the woken loop sees it and breaks instead
                // of restarting its wait.
                disposeFlag = true;

                if( pulseSignal.CurrentCount == default( Int32 ) )
                    pulseSignal.Release();

                return true;
            }
        }

        private void finalizeCore()
        {
            pulseSignal.Dispose();

            lock( pulseLock )
            {
                pulseSignal = null;
                pulseTask = null;

                disposeFlag = false;
            }
        }

        private async Task pulseCore( SemaphoreSlim semaphore )
        {
            while( true )
            {
                // True means Reset or a stop released the semaphore. False means the interval
                // elapsed with no signal, which falls through to the pulse call.
                if( await semaphore.WaitAsync( Interval ).ConfigureAwait( false ) )
                {
                    if( disposeFlag )
                        break;

                    continue;
                }

                try
                {
                    // Exceptions accepted by ExceptionFilters.WillCatch are ignored and the loop
                    // continues. Any other exception ends the loop and faults the task.
                    await pulseToken().ConfigureAwait( false );
                }
                catch( Exception error ) when( ExceptionFilters.WillCatch( error ) ) { }
            }
        }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object pulseLock;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Func<Task> pulseToken;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private volatile Boolean disposeFlag;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Task pulseTask;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private SemaphoreSlim pulseSignal;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Int32 impulseInterval;
    }
}
