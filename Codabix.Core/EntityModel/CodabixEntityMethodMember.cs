/*
 * Exposes a schema-described method on an entity as a node command and runs it when the command
 * fires. The constructor builds the parameter collection from the schema. The nested binding
 * locates the node's Inputs and Outputs folders, binds each parameter to its node there, and
 * registers itself as the node's command. On execution, a custom Callback is used if one is set.
 * Otherwise the schema's target MethodInfo is invoked by reflection, with arguments matched to
 * entity parameters and node arguments by name. Load, save, state, suspend, resume and dispose are
 * all forwarded across the same parameter collection.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Codabix.EntityModel.Schema;

using SchemaCollection = System.Collections.ObjectModel.Collection<Codabix.EntityModel.Schema.ICodabixEntityParameterSchema>;
using ParameterCollection = Codabix.EntityModel.CodabixEntityParameterCollection;

namespace Codabix.EntityModel {
    public partial class CodabixEntityMethodMember : CodabixEntityMember, ICodabixEntityMethodMember {
        /// <summary>
        /// When non-null, ExecuteAsync hands the whole command context to this delegate and skips
        /// reflection-based invocation entirely.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExecuteAsyncDelegate callback;
        /// <summary>
        /// Set by Dispose(bool) whether or not managed cleanup runs; read back through IsDisposed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool disposed;
        /// <summary>
        /// Created once in InitializeParameters during construction and iterated by every state,
        /// load, save, init and binding routine in this class.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixEntityParameterCollection parameters;
        /// <summary>
        /// Typed copy of base.Schema, cast in InitializeParameters; both Schema properties return
        /// it, so it must be set before either is read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityMethodMemberSchema methodSchema;

        /// <summary>
        /// InitializeParameters runs after the base constructor so that base.Schema is already
        /// available for the cast and for reading parameter definitions.
        /// </summary>
        protected internal CodabixEntityMethodMember(ICodabixEntityMethodMemberSchema schema, Guid identifier)
            : base(schema, identifier) {
            InitializeParameters();
        }

        public ExecuteAsyncDelegate Callback {
            get { return callback; }
            set { callback = value; }
        }

        /// <summary>
        /// Only object parameters are considered, and parameters whose CreateChild returns null are
        /// dropped. A fresh array of new entities is built on every read, so repeated reads never
        /// return the same instances.
        /// </summary>
        public virtual IEnumerable<ICodabixEntityObject> Children {
            get {
                return (from t in parameters.Select(
                        parameter => new {
                               Parameter = parameter,
                               ObjectParameter = parameter as ICodabixEntityObjectParameter
                           }
                    ) where t.ObjectParameter != null
                    select new {
                               Parameter = t.Parameter,
                               Child = CreateChild(t.ObjectParameter)
                           } into t
                    where t.Child != null
                    select t.Child).ToArray();
            }
        }

        public CodabixEntityParameterCollection Parameters {
            get { return parameters; }
        }

        ICodabixEntityMemberSchema ICodabixEntityMember.Schema {
            get { return methodSchema; }
        }

        public ICodabixEntityMethodMemberSchema Schema {
            get { return methodSchema; }
        }

        /// <summary>
        /// A member reported InSync by the base is downgraded to Modified as soon as any parameter
        /// is not InSync. For example, base InSync with parameters [InSync, Modified] yields
        /// Modified, and the scan stops at the second parameter. Any other base state is returned
        /// unchanged.
        /// </summary>
        public override CodabixEntityState State {
            get {
                var value = base.State;
                if (value == CodabixEntityState.InSync) {
                    var count = parameters.Count;
                    for (var i = 0; i < count; i++) {
                        var item = parameters[i];
                        if (GetState(item) != CodabixEntityState.InSync) {
                            value = CodabixEntityState.Modified;
                            break;
                        }
                    }
                }
                return value;
            }
            // Only node-property parameters receive the new state; other parameters keep their own
            // state, which the getter can then report as Modified.
            set {
                var count = parameters.Count;
                for (var i = 0; i < count; i++) {
                    var item = parameters[i];
                    if (item.IsNodeProperty)
                        item.State = value;
                }

                base.State = value;
            }
        }

        protected bool IsDisposed {
            get { return disposed; }
        }

        /// <summary>
        /// The first pass wraps every reflected parameter; if several count as context, the last
        /// one becomes contextArgument. The second pass pairs each argument with the first entity
        /// parameter whose name and schema direction both match. It also pairs it with the first
        /// node argument of that name, taken from inputs for Input direction and from outputs for
        /// any other direction.
        /// </summary>
        private static Argument[] BuildArguments(ParameterInfo[] parameters,
            ICodabixEntityParameter[] entityParameters,
            IReadOnlyList<CodabixNodeArgument> inputs,
            IReadOnlyList<CodabixNodeArgument> outputs,
            out Argument contextArgument
        ) {
            contextArgument = null;
            var result = new List<Argument>();
            foreach(var parameter in parameters) {
                var argument = new Argument(parameter);
                result.Add(argument);
                if (argument.IsContext())
                    contextArgument = argument;
            }

            for (var i = 0; i < result.Count; i++) {
                var argument = result[i];
                var name = argument.Name();
                var direction = argument.Direction();
                foreach (var parameter in entityParameters) {
                    if (parameter.Name != name) continue;
                    if (direction == parameter.Schema.Direction) {
                        argument.EntityParameter(parameter);
                        break;
                    }
                }

                foreach (var param in direction == CodabixNodeArgumentDirection.Input? inputs: outputs) {
                    if (param.Name != name) continue;
                    argument.NodeArgument(param);
                    break;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Standard dispose pattern: managed cleanup runs with disposing true, and finalization is
        /// suppressed afterwards.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets context.Handled to false only when the schema target is not a MethodInfo. A
        /// non-type schema returns without touching Handled, and the callback path leaves Handled
        /// to the delegate.
        /// </summary>
        public async Task ExecuteAsync(CodabixNodeCommandContext context) {
            var d = this.callback;
            if (d != null) {
                await d(context);
                return;
            }

            var schema = methodSchema as CodabixEntityMethodTypeMemberSchema;
            if (schema == null)
                return;

            var method = schema.Target as MethodInfo;
            if (method == null) {
                context.Handled = false;
                return;
            }

            // The reflected parameters drive argument order, so the object array built below lines
            // up with the method signature minus the context parameter.
            var parameters = new List<ParameterInfo>(method.GetParameters());
            Argument contextArgument = null;
            var arguments = BuildArguments(
                parameters.ToArray(),
                this.parameters.ToArray(),
                context.InputArguments,
                context.OutputArguments,
                out contextArgument);

            // The context parameter is left out of the invocation array. Each output parameter is
            // passed as a freshly created instance of its declared type, which must implement
            // ICodabixEntityMethodOutputParameterValue or the cast throws InvalidCastException.
            var p = new List<object>();
            foreach (var parameter in arguments) {
                if (!parameter.IsContext()) {
                    if (parameter.IsOutput()) {
                        var value = Activator.CreateInstance(parameter.Parameter().ParameterType);
                        var methodParameter = (ICodabixEntityMethodOutputParameterValue)value;
                        methodParameter.Value = parameter.Value();
                        p.Add(methodParameter);
                    } else {
                        p.Add(parameter.Value());
                    }
                }
            }

            object returnValue;
            // Reflection wraps exceptions thrown by the target in TargetInvocationException;
            // rethrowing the inner exception through ExceptionDispatchInfo keeps its original
            // stack trace for callers.
            try {
                returnValue = method.Invoke(Owner, p.ToArray());
            } catch(TargetInvocationException ex) {
                if (ex.InnerException != null)
                    ExceptionDispatchInfo.Throw(ex.InnerException);

                throw;
            }

            // Async targets are awaited so that output values are read only after the method has
            // finished.
            var task = returnValue as Task;
            if (task != null)
                await task;

            // index advances only for non-context arguments, matching how entries were added to p.
            // The context argument receives the object returned by Invoke.
            var index = 0;
            foreach (var parameter in arguments) {
                if (parameter.IsContext()) {
                    parameter.Value(returnValue);
                    continue;
                }

                // Outputs wrapped in an output-value object are unwrapped; any other entry of p is
                // copied back as it is.
                if (parameter.IsOutputArgument()) {
                    var methodParameter = p[index] as ICodabixEntityMethodOutputParameterValue;
                    if (methodParameter != null)
                        parameter.Value(methodParameter.Value);
                    else
                        parameter.Value(p[index]);
                }

                index++;
            }

            context.Handled = true;
        }

        /// <summary>
        /// With CallerMemberName, a call from inside a property getter looks up the parameter named
        /// after that property. Returns null instead of throwing when the name is absent.
        /// </summary>
        public ICodabixEntityParameter GetParameter([CallerMemberName] string name = "") {
            return parameters.Contains(name) ? this.parameters[name] : null;
        }

        public ICodabixEntityParameter[] GetParameters() {
            return parameters.ToArray();
        }

        /// <summary>
        /// Base initialization starts first and parameters follow; EndInitCore reverses this order,
        /// closing the parameters before the base.
        /// </summary>
        protected override void BeginInitCore() {
            base.BeginInitCore();

            var count = parameters.Count;
            for (var i = 0; i < count; i++)
                parameters[i].BeginInit();
        }

        protected override CodabixEntityBinding CreateBinding() {
            return new InternalBinding(this);
        }

        /// <summary>
        /// Returns null when the named parameter does not exist or is not an object parameter.
        /// </summary>
        protected ICodabixEntityObject? CreateChild(string parameterName) {
            var parameter = GetParameter(parameterName) as ICodabixEntityObjectParameter;
            return parameter != null? CreateChild(parameter): null;
        }

        /// <summary>
        /// Each step can yield null: no parameter, no parameter schema, no nested schema, or a
        /// created entity that is not an ICodabixEntityObject.
        /// </summary>
        protected virtual ICodabixEntityObject? CreateChild(ICodabixEntityObjectParameter parameter) {
            if (parameter == null)
                return null;

            var schema = parameter.Schema;
            if (schema == null)
                return null;

            return schema.Schema?.CreateEntity() as ICodabixEntityObject;
        }

        /// <summary>
        /// The node is removed through the binding's service before base deletion runs.
        /// </summary>
        protected override void DeleteCore() {
            Binding.Service.DeleteNode(this);
            base.DeleteCore();
        }

        /// <summary>
        /// With disposing true, only the Instance of object parameters is disposed; plain
        /// parameters hold nothing to release here.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            this.disposed = true;
            if (disposing) {
                var count = parameters.Count;
                for (var i = 0; i < count; i++) {
                    var parameter = parameters[i] as CodabixEntityObjectParameter;
                    if (parameter != null)
                        parameter.Instance?.Dispose();
                }
            }
        }

        protected override void EndInitCore() {
            var count = parameters.Count;
            for (var i = 0; i < count; i++) {
                var parameter = parameters[i];
                parameter.EndInit();
            }

            base.EndInitCore();
        }

        /// <summary>
        /// Overridable hook used by the State getter, so subclasses can change how a parameter
        /// counts towards the member's state.
        /// </summary>
        protected virtual CodabixEntityState GetState(ICodabixEntityParameter parameter) {
            var item = parameter;
            return item.State;
        }

        /// <summary>
        /// Parameters are loaded only while the bound node is attached. Node-property parameters
        /// always load; other parameters load only when the Recursive option is enabled. Both use
        /// the outermost settings (Original when present).
        /// </summary>
        protected override void LoadCore(CodabixEntityLoadSettings settings) {
            if (Binding.Node.IsDetached == false) {
                var recursive = settings.IsEnabled(CodabixEntityLoadOptions.Recursive);
                var originalSettings = settings.Original ?? settings;
                var loadSettings = originalSettings;

                var count = parameters.Count;
                for (var i = 0; i < count; i++) {
                    var parameter = parameters[i];
                    if (parameter.IsNodeProperty)
                        LoadCore(loadSettings, parameter);
                    else
                        if (recursive)
                        LoadCore(originalSettings, parameter);
                }
            }

            base.LoadCore(settings);
        }

        protected virtual void LoadCore(CodabixEntityLoadSettings settings, ICodabixEntityParameter parameter) {
            parameter.Load(settings);
        }

        /// <summary>
        /// Node-property parameters are saved with a copy of the outermost settings, with External
        /// and Recursive cleared so the save stays local. Other parameters are saved with the
        /// outermost settings, and only when Recursive is set. Nothing is saved to parameters while
        /// the node is detached.
        /// </summary>
        protected override void SaveCore(CodabixEntitySaveSettings settings) {
            if (Binding.Node.IsDetached == false) {
                var recursive = settings.IsEnabled(CodabixEntitySaveOptions.Recursive);
                var originalSettings = settings.Original ?? settings;
                var saveSettings = new CodabixEntitySaveSettings(originalSettings);
                saveSettings.Options &= ~CodabixEntitySaveOptions.External;
                saveSettings.Options &= ~CodabixEntitySaveOptions.Recursive;

                var count = parameters.Count;
                for (var i = 0; i < count; i++) {
                    var parameter = parameters[i];
                    if (parameter.IsNodeProperty)
                        SaveCore(saveSettings, parameter);
                    else
                        if (recursive)
                            SaveCore(originalSettings, parameter);
                }
            }

            base.SaveCore(settings);
        }

        protected virtual void SaveCore(CodabixEntitySaveSettings settings, ICodabixEntityParameter parameter) {
            parameter.Save(settings);
        }

        /// <summary>
        /// Schema parameters whose name is already in the collection are skipped. Each created
        /// parameter is attached to this member by setting Method between BeginInit and EndInit.
        /// </summary>
        private void InitializeParameters() {
            methodSchema = (ICodabixEntityMethodMemberSchema)base.Schema;
            parameters = new CodabixEntityParameterCollection(this);
            var items = methodSchema.GetParameters();
            foreach (var item in items) {
                var name = item.Name;
                if (!parameters.Contains(name)) {
                    var parameter = item.CreateEntity() as ICodabixEntityParameter;
                    if (parameter != null) {
                        parameter.BeginInit();
                        parameter.Method = this;
                        parameter.EndInit();
                    }
                }
            }
        }

        /// <summary>
        /// Signature used by Callback; it receives the same context that ExecuteAsync gets.
        /// </summary>
        public delegate Task ExecuteAsyncDelegate(CodabixNodeCommandContext context);

        /// <summary>
        /// Connects the member to its node: binds parameters to child nodes, registers itself as
        /// the node's command, and forwards suspend, resume and unbind to the parameter bindings.
        /// </summary>
        private sealed class InternalBinding : CodabixEntityBinding, ICodabixNodeAsyncCommand {
            public InternalBinding(CodabixEntityMethodMember entity)
                : base(entity) {
            }

            protected override void OnBound(EventArgs e) {
                if (this.TryGetEntity<ICodabixEntityMethodMember>(out var entity)) {
                    var service = Service;
                    var node = Node;

                    // Both folders are looked up through virtual links and may be null, in which
                    // case parameters of that direction stay unbound.
                    var inputFolder = node.FindNode("Inputs", CodabixFindNodeOptions.FollowVirtualLinks);
                    var outputFolder = node.FindNode("Outputs", CodabixFindNodeOptions.FollowVirtualLinks);
                    var parameters = entity.Parameters;
                    var count = parameters.Count;
                    for (var i = 0; i < count; i++) {
                        var parameter = parameters[i];
                        var direction = parameter.Schema.Direction;
                        // Object parameters are bound only when the node is a folder node; on
                        // other node types they are skipped.
                        if (parameter is ICodabixEntityObjectParameter && CodabixNodeTypeExtensions.IsFolderNode(node.Type) == false)
                            continue;
                        
                        var query = CodabixNodeQueryIdentifier.Of(parameter);

                        ICodabixNode? folderNode = null;
                        if (direction == CodabixNodeArgumentDirection.Input)
                            folderNode = inputFolder?.FindNode(query, CodabixFindNodeOptions.FollowVirtualLinks);
                        else
                        if (direction == CodabixNodeArgumentDirection.Output)
                            folderNode = outputFolder?.FindNode(query, CodabixFindNodeOptions.FollowVirtualLinks);

                        if (folderNode != null)
                            parameter.Binding.Bind(service, folderNode);
                    }
                }

                // Registration depends on IsEnabled at bind time, and OnUnbound checks the same
                // flag before unregistering.
                if (IsEnabled)
                    Node?.RegisterCommand(this);

                base.OnBound(e);
            }

            /// <summary>
            /// A non-recursive resume touches only this binding; a recursive one resumes every
            /// parameter binding before this one.
            /// </summary>
            protected override void ResumeCore(bool recursive) {
                if (!recursive) {
                    base.ResumeCore(recursive);
                    return;
                }

                if (this.TryGetEntity<ICodabixEntityMethodMember>(out var entity)) {
                    var parameters = entity.Parameters;
                    var count = parameters.Count;
                    for (var i = 0; i < count; i++) {
                        var parameter = parameters[i];
                        parameter.Binding.Resume(recursive);
                    }
                }

                base.ResumeCore(recursive);
            }

            /// <summary>
            /// Mirrors ResumeCore, and parameter bindings are likewise suspended before this
            /// binding.
            /// </summary>
            protected override void SuspendCore(bool recursive) {
                if (!recursive) {
                    base.SuspendCore(recursive);
                    return;
                }

                if (this.TryGetEntity<ICodabixEntityMethodMember>(out var entity)) {
                    var parameters = entity.Parameters;
                    var count = parameters.Count;
                    for (var i = 0; i < count; i++) {
                        var parameter = parameters[i];
                        parameter.Binding.Suspend(recursive);
                    }
                }

                base.SuspendCore(recursive);
            }

            /// <summary>
            /// The command is unregistered before the parameter bindings are released, so the node
            /// stops dispatching to this member first.
            /// </summary>
            protected override void OnUnbound(EventArgs e) {
                if (IsEnabled)
                    Node?.UnregisterCommand(this);

                if (this.TryGetEntity<ICodabixEntityMethodMember>(out var entity)) {
                    var parameters = entity.Parameters;
                    var count = parameters.Count;
                    for (var i = 0; i < count; i++) {
                        var parameter = parameters[i];
                        parameter.Binding.Unbind();
                    }
                }

                base.OnUnbound(e);
            }

            /// <summary>
            /// If the entity can no longer be obtained, the command finishes without doing
            /// anything.
            /// </summary>
            async Task ICodabixNodeAsyncCommand.ExecuteAsync(CodabixNodeCommandContext context) {
                if (this.TryGetEntity<ICodabixEntityMethodMember>(out var target))
                    await target.ExecuteAsync(context);
            }

            /// <summary>
            /// The synchronous entry point blocks the calling thread until the asynchronous
            /// execution completes, and exceptions surface through GetResult.
            /// </summary>
            void ICodabixNodeCommand.Execute(CodabixNodeCommandContext context) {
                ((ICodabixNodeAsyncCommand)this).ExecuteAsync(context).GetAwaiter().GetResult();
            }
        }

        private sealed partial class Argument {
            /// <summary>
            /// Reflected method parameter that fixes this argument's name, type and position in the
            /// invocation.
            /// </summary>
            private readonly ParameterInfo parameter;
            private CodabixNodeArgument argument;
            private ICodabixEntityParameter entityParameter;

            /// <summary>
            /// Only the reflected parameter is fixed here; BuildArguments later attaches the
            /// matching entity parameter and node argument.
            /// </summary>
            public Argument(ParameterInfo parameter) {
                this.parameter = parameter;
            }
        }
    }
}
