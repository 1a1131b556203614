using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;
using Codabix.EntityModel.Schema;
using Codabix.Threading;
using Lorvirix;

namespace Codabix.EntityModel.Modules
{
    /// <summary>
    /// Represents a module channel.
    /// </summary>
    [CodabixEntity(Name = "Channel")]
    [CodabixEntityWriteAccess(
        Include = CodabixNodePropertyAccess.Description | CodabixNodePropertyAccess.DisplayName | CodabixNodePropertyAccess.Name | CodabixNodePropertyAccess.Position,
        Exclude = CodabixNodePropertyAccess.Type)]
    public partial class CodabixModuleChannel : CodabixEntityObject, ICodabixEntityStatusLogger, ICodabixInitializableEntityObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object transitionLock = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixModuleChannel"/> class.
        /// </summary>
        /// <param name="identifier">A value that uniquely identifies the node.</param>
        protected internal CodabixModuleChannel(Guid identifier)
            : base(identifier)
        {
            this.WireUpEvents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixModuleChannel"/> class.
        /// </summary>
        /// <param name="schema">
        /// Defines the format of the entity. Usually defined by a subclass of <see cref="CodabixEntityObject"/>.
        /// </param>
        /// <param name="identifier">A value that uniquely identifies the node.</param>
        protected CodabixModuleChannel(ICodabixEntityObjectSchema schema, Guid identifier)
            : base(schema, identifier)
        {
            this.WireUpEvents();
        }

        /// <summary>
        /// Gets a value that controls the execution of the channel.
        /// </summary>
        [CodabixEntity(Order = 10)]
        public virtual CodabixModuleChannelControl Control { get => this.GetValue<CodabixModuleChannelControl>();
            }

        /// <summary>
        /// Gets or sets the description of the node.
        /// </summary>
        [CodabixEntity(DefaultValue = "")]
        public string Description { get => this.GetValue(defaultValue: string.Empty);
            set => this.SetValue(value: value);
        }

        /// <summary>
        /// Gets or sets the name of this instance.
        /// </summary>
        /// <exception cref="ArgumentNullException">value, <see langword="null" />.</exception>
        [CodabixEntity]
        public string Name
        {
            get => this.GetValue(defaultValue: string.Empty);
            set
            {
                Guard.DenyNullOrEmpty(value);

                this.SetValue(value: value);
            }
        }

        /// <summary>
        /// Gets a value that control the settings of the channel.
        /// </summary>
        [CodabixEntity(Order = 20)]
        public virtual CodabixModuleChannelSettings Settings { get => this.GetValue<CodabixModuleChannelSettings>();
            }

        /// <summary>
        /// Gets a value that represents the status of the channel.
        /// </summary>
        [CodabixEntity(Order = 30)]
        public virtual CodabixModuleChannelStatus Status { get => this.GetValue<CodabixModuleChannelStatus>();
            }

        /// <summary>
        /// Gets the calculated node operation access of the source.
        /// </summary>
        protected override CodabixNodeOperationAccess EntityOperationAccess => base.EntityOperationAccess | CodabixNodeOperationAccess.Stream;

        /// <summary>
        /// Initializes the object.
        /// </summary>
        void ICodabixInitializableEntityObject.Initialize()
        {
            this.Control.ChangeSequence(this.Control.Sequence);

            if (this.Binding?.Node != null)
            {
                var service = this.Binding.Service.NodeService;
                var nodeReader = new CodabixNodeReader(service);
                var reader = new CodabixEntityNodeReader(nodeReader);

                var paths = new (string Target, string[] Relations, string[] ChildSelectors, bool ReadMode)[]
                {
                    (null, new[] { "navigation" }, null, false),
                    ("protocols", new[] { "protocols" }, null, false),
                    ("protocol-context", new[] { "protocol-context" }, null, false),
                    ("packaging", new[] { "packaging" }, null, true),
                    ("header", new[] { "header" }, new[] { "Settings", "properties.settings.Value" }, false),
                    ("protocol", new[] { "header", "sender", "recipient" }, null, true),
                    ("sender", new[] { "header", "sender", "recipient" }, null, true),
                    ("recipient", new[] { "header", "sender", "recipient" }, null, true),
                    ("metadata", new[] { "statistics" }, new[] { "metadata" }, true)
                };

                for (var i = 0; i < paths.Length; i++)
                {
                    var (target, relations, childSelectors, readMode) = paths[i];

                    if (target != null && this.Binding.Node.Parent.Parent.Name != target)
                    {
                        continue;
                    }

                    var node = this.Binding.Node.FindNode((CodabixNodeQueryIdentifier)relations, CodabixFindNodeOptions.FollowVirtualLinks);

                    if (node != null)
                    {
                        this.ReadFromNode(node, nodeReader, reader, childSelectors, readMode);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the specified status.
        /// </summary>
        /// <param name="category">The status category.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void Log(CodabixEntityStatusCategory category, string message, params object[] arguments)
        {
            message = string.Format(message, arguments);

            this.ApplyStatus(0, category, message, null);
        }

        /// <summary>
        /// Writes the specified status asynchronously.
        /// </summary>
        /// <param name="category">The status category.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the status appears to have been successful.
        /// </returns>
        public Task LogAsync(CodabixEntityStatusCategory category, string message, params object[] arguments)
        {
            message = string.Format(message, arguments);

            return this.ApplyStatusAsync(0, category, message, null);
        }

        /// <summary>
        /// Writes the specified status.
        /// </summary>
        /// <param name="category">The status category.</param>
        /// <param name="code">A integer value that identifies the type of status.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void Log(CodabixEntityStatusCategory category, int code, string message, params object[] arguments)
        {
            message = string.Format(message, arguments);

            this.ApplyStatus(code, category, message, null);
        }

        /// <summary>
        /// Writes the specified status asynchronously.
        /// </summary>
        /// <param name="category">The status category.</param>
        /// <param name="code">An integer value that identifies the type of status.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the status appears to have been successful.
        /// </returns>
        public Task LogAsync(CodabixEntityStatusCategory category, int code, string message, params object[] arguments)
        {
            message = string.Format(message, arguments);

            return this.ApplyStatusAsync(code, category, message, null);
        }

        /// <summary>
        /// Writes the specified status.
        /// </summary>
        /// <param name="category">The status category.</param>
        /// <param name="exception">The exception that occurred.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void Log(CodabixEntityStatusCategory category, Exception exception, string message, params object[] arguments)
        {
            message = string.Format(message, arguments);

            var detailBuilder = new StringBuilder();
            var seed = exception;
            var indent = 0;
            do
            {
                detailBuilder.AppendLine();
                detailBuilder.Append(new string('.', indent++ * 2));
                detailBuilder.Append(seed.Message);

                seed = seed.InnerException;
            }
            while (seed != null);

            this.ApplyStatus(exception.HResult, category, message, detailBuilder.ToString());
        }

        /// <summary>
        /// Writes the specified status asynchronously.
        /// </summary>
        /// <param name="category">The status category.</param>
        /// <param name="exception">The exception that occurred.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the status appears to have been successful.
        /// </returns>
        public Task LogAsync(CodabixEntityStatusCategory category, Exception exception, string message, params object[] arguments)
        {
            message = string.Format(message, arguments);

            var detailBuilder = new StringBuilder();
            var seed = exception;
            var indent = 0;
            do
            {
                detailBuilder.AppendLine();
                detailBuilder.Append(new string('.', indent++ * 2));
                detailBuilder.Append(seed.Message);

                seed = seed.InnerException;
            }
            while (seed != null);

            return this.ApplyStatusAsync(exception.HResult, category, message, detailBuilder.ToString());
        }

        /// <summary>
        /// Writes the specified error status.
        /// </summary>
        /// <param name="message">The message describing the error. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogError(string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Error, message, arguments);
        }

        /// <summary>
        /// Writes the specified error status asynchronously.
        /// </summary>
        /// <param name="message">The message describing the error. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the error appears to have been successful.
        /// </returns>
        public Task LogErrorAsync(string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Error, message, arguments);
        }

        /// <summary>
        /// Writes the specified error status.
        /// </summary>
        /// <param name="code">An integer value that identifies the type of error.</param>
        /// <param name="message">The message describing the error. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogError(int code, string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Error, code, message, arguments);
        }

        /// <summary>
        /// Writes the specified error status asynchronously.
        /// </summary>
        /// <param name="code">An integer value that identifies the type of error.</param>
        /// <param name="message">The message describing the error. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the error appears to have been successful.
        /// </returns>
        public Task LogErrorAsync(int code, string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Error, code, message, arguments);
        }

        /// <summary>
        /// Writes the specified error status.
        /// </summary>
        /// <param name="exception">An exception encapsulating the error that occurred.</param>
        /// <param name="message">The message describing the error. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogError(Exception exception, string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Error, exception, message, arguments);
        }

        /// <summary>
        /// Writes the specified error status asynchronously.
        /// </summary>
        /// <param name="exception">An exception encapsulating the error that occurred.</param>
        /// <param name="message">The message describing the error. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the error appears to have been successful.
        /// </returns>
        public Task LogErrorAsync(Exception exception, string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Error, exception, message, arguments);
        }

        /// <summary>
        /// Writes the specified status.
        /// </summary>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogInformation(string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Information, message, arguments);
        }

        /// <summary>
        /// Writes the specified status asynchronously.
        /// </summary>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the status appears to have been successful.
        /// </returns>
        public Task LogInformationAsync(string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Information, message, arguments);
        }

        /// <summary>
        /// Writes the specified status.
        /// </summary>
        /// <param name="code">An integer value that identifies the type of status.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogInformation(int code, string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Information, code, message, arguments);
        }

        /// <summary>
        /// Writes the specified status asynchronously.
        /// </summary>
        /// <param name="code">An integer value that identifies the type of status.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the status appears to have been successful.
        /// </returns>
        public Task LogInformationAsync(int code, string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Information, code, message, arguments);
        }

        /// <summary>
        /// Writes the specified status.
        /// </summary>
        /// <param name="exception">The exception that occurred.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogInformation(Exception exception, string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Information, exception, message, arguments);
        }

        /// <summary>
        /// Writes the specified status asynchronously.
        /// </summary>
        /// <param name="exception">The exception that occurred.</param>
        /// <param name="message">The message describing the status. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the status appears to have been successful.
        /// </returns>
        public Task LogInformationAsync(Exception exception, string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Information, exception, message, arguments);
        }

        /// <summary>
        /// Writes the specified warning status.
        /// </summary>
        /// <param name="message">The message describing the warning. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogWarning(string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Warning, message, arguments);
        }

        /// <summary>
        /// Writes the specified warning status asynchronously.
        /// </summary>
        /// <param name="message">The message describing the warning. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the warning appears to have been successful.
        /// </returns>
        public Task LogWarningAsync(string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Warning, message, arguments);
        }

        /// <summary>
        /// Writes the specified warning status.
        /// </summary>
        /// <param name="code">An integer value that identifies the type of warning.</param>
        /// <param name="message">The message describing the warning. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogWarning(int code, string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Warning, code, message, arguments);
        }

        /// <summary>
        /// Writes the specified warning status asynchronously.
        /// </summary>
        /// <param name="code">An integer value that identifies the type of warning.</param>
        /// <param name="message">The message describing the warning. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the warning appears to have been successful.
        /// </returns>
        public Task LogWarningAsync(int code, string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Warning, code, message, arguments);
        }

        /// <summary>
        /// Writes the specified warning status.
        /// </summary>
        /// <param name="exception">An exception encapsulating the warning that occurred.</param>
        /// <param name="message">The message describing the warning. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        public void LogWarning(Exception exception, string message, params object[] arguments)
        {
            this.Log(CodabixEntityStatusCategory.Warning, exception, message, arguments);
        }

        /// <summary>
        /// Writes the specified warning status asynchronously.
        /// </summary>
        /// <param name="exception">An exception encapsulating the warning that occurred.</param>
        /// <param name="message">The message describing the warning. Supports format strings.</param>
        /// <param name="arguments">The arguments to apply to the format string.</param>
        /// <returns>
        /// A task whose result contains a value indicating whether the writing of the warning appears to have been successful.
        /// </returns>
        public Task LogWarningAsync(Exception exception, string message, params object[] arguments)
        {
            return this.LogAsync(CodabixEntityStatusCategory.Warning, exception, message, arguments);
        }

        /// <summary>
        /// Starts the channel.
        /// </summary>
        public void Start()
        {
            CodabixModuleChannelControl control;
            CodabixModuleChannelControlSequence sequence;

            lock (this.transitionLock)
            {
                control = this.Control;
                sequence = control.Sequence;

                if (sequence != CodabixModuleChannelControlSequence.Stopped)
                {
                    return;
                }

                control.ChangeSequence(CodabixModuleChannelControlSequence.Starting);
            }

            try
            {
                if (!this.StartCore())
                {
                    lock (this.transitionLock)
                    {
                        control.ChangeSequence(sequence);
                    }

                    return;
                }
            }
            catch
            {
                lock (this.transitionLock)
                {
                    control.ChangeSequence(sequence);
                }

                throw;
            }

            lock (this.transitionLock)
            {
                control.ChangeSequence(CodabixModuleChannelControlSequence.Started);
            }
        }

        /// <summary>
        /// Prepares the channel stop.
        /// </summary>
        public void PrepareStop()
        {
            lock (this.transitionLock)
            {
                if (this.Control.Sequence != CodabixModuleChannelControlSequence.Started)
                {
                    return;
                }

                this.Control.ChangeSequence(CodabixModuleChannelControlSequence.Stopping);
            }

            this.PrepareStopCore();
        }

        /// <summary>
        /// Stops the channel.
        /// </summary>
        public void Stop()
        {
            this.PrepareStop();

            CodabixModuleChannelControl control;
            lock (this.transitionLock)
            {
                control = this.Control;

                if (control.Sequence != CodabixModuleChannelControlSequence.Stopping)
                {
                    return;
                }
            }

            try
            {
                if (!this.StopCore())
                {
                    lock (this.transitionLock)
                    {
                        control.ChangeSequence(CodabixModuleChannelControlSequence.Started);
                    }

                    return;
                }
            }
            catch
            {
                lock (this.transitionLock)
                {
                    control.ChangeSequence(CodabixModuleChannelControlSequence.Started);
                }

                throw;
            }

            lock (this.transitionLock)
            {
                control.ChangeSequence(CodabixModuleChannelControlSequence.Stopped);
            }
        }

        /// <summary>
        /// Returns a string that describes the current instance.
        /// </summary>
        /// <returns>
        /// A string summarizing the data contained in the instance.
        /// </returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating whether this method is being called from the public dispose
        /// method or from the finalizer.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                var control = this.Control;

                if (control != null)
                {
                    control.InvokeRequested -= this.OnControlInvokeRequested;
                }
            }
        }

        /// <summary>
        /// Starts the channel.
        /// </summary>
        protected virtual bool StartCore()
        {
            if (this is ICodabixEntityStub)
            {
                this.Status.Update(int.MinValue, "Stub(s)", CodabixEntityStatusCategory.Error, CodabixEntityStatusSeverity.Low, "The operation was aborted.");
            }

            return true;
        }

        /// <summary>
        /// Prepares the stopping of the channel.
        /// </summary>
        protected virtual void PrepareStopCore()
        {
        }

        /// <summary>
        /// Stops the channel.
        /// </summary>
        protected virtual bool StopCore()
        {
            return true;
        }

        private void PrepareStatus(ref int code, ref CodabixEntityStatusCategory category, out CodabixEntityStatusSeverity severity)
        {
            severity = CodabixEntityStatusSeverity.Moderate;

            if (category > CodabixEntityStatusCategory.Information)
            {
                severity = CodabixEntityStatusSeverity.High;
            }

            if (code == 0)
            {
                if (category == CodabixEntityStatusCategory.Error)
                {
                    code = -1;
                }
                else if (category == CodabixEntityStatusCategory.Information)
                {
                    code = 1;
                }
            }
            else if (category == CodabixEntityStatusCategory.Error)
            {
                if (code > 0)
                {
                    code = -code;
                }
            }
        }

        private void OnEntityUnbound(object sender, EventArgs e)
        {
            if (this.Control?.Sequence != CodabixModuleChannelControlSequence.Stopped)
            {
                CodabixEntityTaskScheduler.Schedule(this.Stop);
            }
        }

        [SuppressMessage("Reliability", "CA2001:Avoid calling problematic methods", Justification = "Design")]
        private void OnControlInvokeRequested(object sender, CodabixModuleChannelControlRequestEventArgs e)
        {
            if (e.IsActive)
            {
                var parentStarted = false;

                using (this.Binding.Service?.NodeService.EnterLock(CodabixNodeLockMode.Read))
                {
                    if (this.Binding.IsBound)
                    {
                        parentStarted = ((ICodabixModule)this.Parent?.Parent)?.Control.Sequence == CodabixModuleControlSequence.Started;
                    }
                }

                if (parentStarted)
                {
                    this.Start();
                }
            }
            else
            {
                this.Stop();
            }
        }

        private void WireUpEvents()
        {
            var control = this.Control;

            if (control != null)
            {
                control.InvokeRequested += this.OnControlInvokeRequested;
            }

            var binding = this.Binding;

            if (binding != null)
            {
                binding.Unbound += this.OnEntityUnbound;
            }
        }

        [SuppressMessage("Reliability", "CA2001:Avoid calling problematic methods", Justification = "Design")]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "By Design")]
        [SuppressMessage("Minor Code Smell", "S924:Change this \"catch\" to be the first in the \"try\" statement.", Justification = "By Design")]
        private async Task ApplyStatusAsync(int code, CodabixEntityStatusCategory category, string message, string details)
        {
            this.PrepareStatus(ref code, ref category, out var severity);

            try
            {
                await this.Status.UpdateAsync(code, message, category, severity, details);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                CodabixRuntimeLog.LogWarning(
                    "Cannot log status of '" + this.GetType().Name + "' instance. Maybe it is about to be removed. Exception is " + ex.Message);
            }
        }
    }
}
