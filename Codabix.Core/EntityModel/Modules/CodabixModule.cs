/*
 * Runs a module's lifecycle as a guarded state machine over its control's sequence. Start moves
 * the sequence from Stopped to Starting, runs StartCore and ends at Started. Stop moves it from
 * Started to Stopping, runs StopCore and ends at Stopped. If a core step returns false or throws,
 * the sequence read at entry is put back. Every constructor calls InitializeModule, which routes
 * control requests to Start or Stop and routes an unbound binding to a scheduled Stop. Channels,
 * Control, Description, Name, Settings and Status are entity values read and written through
 * GetValue and SetValue.
 */
using Codabix.EntityModel.Schema;
using Codabix.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix;

namespace Codabix.EntityModel.Modules
{
    public abstract class CodabixModule<T>:
       CodabixEntityObject,
       ICodabixInitializableEntityObject,
       ICodabixModule
       where T : CodabixModuleChannel
    {
        /// <summary>
        /// Guards each read and change of the control sequence in Start and Stop. The core steps
        /// run outside this lock, so a second caller sees Starting or Stopping and returns rather
        /// than waiting.
        /// </summary>
        private readonly object sequenceSync = new();

        protected CodabixModule()
        {
            InitializeModule();
        }

        protected CodabixModule(Guid identifier):
            base(identifier)
        {
            InitializeModule();
        }

        protected CodabixModule(ICodabixEntityObjectSchema schema, Guid identifier) :
            base(schema, identifier)
        {
            InitializeModule();
        }

        IEnumerable<CodabixModuleChannel> ICodabixModule.Channels
        {
            get { return Channels; }
        }

        [CodabixEntityAttribute]
        public virtual CodabixModuleChannelCollection<T> Channels
        {
            // Passes null as the fallback to GetValue, so the collection is null when no value is
            // stored.
            get { return GetValue(aa.mo(111064876), default(CodabixModuleChannelCollection<T>)); }
        }

        [CodabixEntityAttribute(Order = 20)]
        public virtual CodabixModuleControl Control
        {
            get { return GetValue(aa.mo(111065525), default(CodabixModuleControl)); }
        }

        [CodabixEntityAttribute(DefaultValue = "")]
        public string Description
        {
            get { return GetValue(aa.mo(111066176), string.Empty); }
            set { SetValue(aa.mo(111066176), value); }
        }

        [CodabixEntityAttribute]
        public string Name
        {
            // ToString returns this value, so a module prints as its name.
            get { return GetValue(aa.mo(111066156), string.Empty); }
            set
            {
                Guard.DenyNullOrEmpty(value, aa.mo(111058700));
                SetValue(aa.mo(111066156), value);
            }
        }

        [CodabixEntityAttribute(Order = 10)]
        public virtual CodabixModuleSettings Settings
        {
            get { return GetValue(aa.mo(111065511), default(CodabixModuleSettings)); }
        }

        [CodabixEntityAttribute(Order = 30)]
        public virtual CodabixModuleStatus Status
        {
            get { return GetValue(aa.mo(111065512), default(CodabixModuleStatus)); }
        }

        void ICodabixInitializableEntityObject.Initialize()
        {
            // Passes the sequence the control already holds back through ChangeSequence during
            // entity initialization, rather than moving to a new state.
            Control.ChangeSequence(Control.Sequence);
        }

        /// <summary>
        /// Starts module and its enabled channels.
        /// </summary>
        public void Start()
        {
            CodabixModuleControl control;
            CodabixModuleControlSequence sequence;

            lock (sequenceSync)
            {
                control = Control;
                sequence = control.Sequence;

                // Only a Stopped module can start. Starting, Started or Stopping make the call
                // return at once, so repeated or concurrent starts do nothing.
                if (sequence != CodabixModuleControlSequence.Stopped)
                    return;

                // Setting Starting inside the lock claims the transition before StartCore runs
                // unlocked.
                control.ChangeSequence(CodabixModuleControlSequence.Starting);
            }

            try
            {
                if (!StartCore())
                {
                    lock (sequenceSync)
                    {
                        // A false result restores the sequence read at entry, which is Stopped, so
                        // a later Start can try again.
                        control.ChangeSequence(sequence);
                    }

                    return;
                }
            }
            catch
            {
                // Exceptions also roll the sequence back to Stopped before being rethrown, so a
                // failed start does not leave the module in Starting.
                lock (sequenceSync)
                {
                    control.ChangeSequence(sequence);
                }

                throw;
            }

            lock (sequenceSync)
            {
                // Started is set only after StartCore has returned true.
                control.ChangeSequence(CodabixModuleControlSequence.Started);
            }
        }

        /// <summary>
        /// Stops module and its enabled channels.
        /// </summary>
        public void Stop()
        {
            CodabixModuleControl control;
            CodabixModuleControlSequence sequence;

            lock (sequenceSync)
            {
                control = Control;
                sequence = control.Sequence;

                // Only a Started module can stop. For example, a Stop that arrives during Starting
                // returns at once and leaves the start to finish.
                if (sequence != CodabixModuleControlSequence.Started)
                    return;

                control.ChangeSequence(CodabixModuleControlSequence.Stopping);
            }

            try
            {
                if (!StopCore())
                {
                    lock (sequenceSync)
                    {
                        // A false result from StopCore restores Started; the catch block below
                        // does the same for exceptions before rethrowing.
                        control.ChangeSequence(sequence);
                    }

                    return;
                }
            }
            catch
            {
                lock (sequenceSync)
                {
                    control.ChangeSequence(sequence);
                }

                throw;
            }

            lock (sequenceSync)
            {
                control.ChangeSequence(CodabixModuleControlSequence.Stopped);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Detaching event handlers

                var control = Control;

                // Detaches the handler that InitializeModule attached, so requests raised on the
                // control after disposal no longer reach Start or Stop.
                if (control != null)
                    control.InvokeRequested -= OnControlInvokeRequested;
            }
        }

        /// <summary>
        /// Implements module and its enabled channels' starting mechanism.
        /// </summary>
        /// <returns><c>true</c> if succeedeing; <c>false</c> otherwise.</returns>
        protected virtual Boolean StartCore()
        {
            if (this is ICodabixEntityStub)
            {
                // A stub module records an error status with code Int32.MinValue, category Error
                // and severity Low, yet still loads and starts its channels; only the success
                // update at the end is skipped for it.
                Status.Update(Int32.MinValue,
                              aa.mo(111064861),
                              CodabixEntityStatusCategory.Error,
                              CodabixEntityStatusSeverity.Low,
                              aa.mo(111065102));
            }

            var channels = Channels;
            // The count is taken once, and the index loop below visits exactly that many channels.
            var numberOfChannels = channels.Count;

            if (channels.Any())
            {
                // Every channel control is loaded while a read lock from Binding.Service is held,
                // and all loads finish before any IsActive check below.
                using (Binding.Service.LockRead())
                {
                    foreach (var channel in channels)
                    {
                        channel.Control.Load();
                    }
                }
            }

            for (Int32 index = 0; index < numberOfChannels; index++)
            {
                var channel = channels[index];

                // Only channels whose control reports IsActive are started. For example, with
                // three channels where the second is inactive, channels 0 and 2 start.
                if (channel.Control.IsActive)
                    channel.Start();
            }

            if (!(this is ICodabixEntityStub))
            {
                // Non-stub modules report status 100 once the channel loop is done.
                Status.Update(100,
                              aa.mo(111064800));
            }

            // This base version returns true on every path. An override that returns false makes
            // Start restore Stopped.
            return true;
        }

        /// <summary>
        /// Implements module and its enabled channels' stopping mechanism.
        /// </summary>
        /// <returns><c>true</c> if succeedeing; <c>false</c> otherwise.</returns>
        protected virtual Boolean StopCore()
        {
            var channels = Channels;
            var channelsCount = channels.Count;

            for (int channelIndex = 0; channelIndex < channelsCount; channelIndex++)
            {
                var channel = channels[channelIndex];

                // The first pass calls PrepareStop on every channel, so all of them are prepared
                // before the second pass calls Stop on any.
                channel.PrepareStop();
            }

            for (int channelIndex = 0; channelIndex < channelsCount; channelIndex++)
            {
                var channel = channels[channelIndex];

                // Stop is called on every channel in the collection, whether or not its control is
                // active.
                channel.Stop();
            }

            return true;
        }

        private void OnBindingUnbound(Object sender,
                                      EventArgs args)
        {
            var control = Control;

            if (control == null ||
                control.Sequence != CodabixModuleControlSequence.Stopped)
            {
                // When the binding is unbound, Stop is handed to CodabixEntityTaskScheduler
                // instead of running inside the event handler. Stop itself still returns early
                // unless the sequence is Started.
                CodabixEntityTaskScheduler.Schedule(Stop);
            }
        }

        private void OnControlInvokeRequested(Object sender,
                                              CodabixModuleControlRequestEventArgs args)
        {
            // IsActive true maps to Start and false to Stop. Both check the sequence first, so a
            // request that matches the current state changes nothing.
            if (args.IsActive)
                Start();
            else
                Stop();
        }

        /// <summary>
        /// Runs from every constructor, before any derived constructor body. Each subscription is
        /// made only if its source is non-null at construction time.
        /// </summary>
        private void InitializeModule()
        {
            // Attaching event handlers

            var control = Control;

            if (control != null)
                control.InvokeRequested += OnControlInvokeRequested;

            var binding = Binding;

            if (binding != null)
            {
                binding.Unbound += OnBindingUnbound;
            }
        }
    }
}
