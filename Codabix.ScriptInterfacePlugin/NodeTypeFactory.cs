/*
 * A Jurassic script object, tied to its owner's engine, whose constructor registers four
 * properties and one callable function on itself through the owner's runtime. Every handler
 * receives a ValueContext, a read-only struct that bundles a node value, a target script object
 * and a date instance. The runtime is read from the owner first because every registration call
 * goes through it.
 */
using System;
using System.Net.WebSockets;
using Codabix;
using Codabix.Web;
using Jurassic;
using Jurassic.Library;
using Newtonsoft.Json;

internal sealed partial class NodeTypeFactory : ObjectInstance {

    private readonly ScriptRuntime runtime;
    private readonly NodeScriptObject2 owner;
    /// <summary>
    /// Passing owner.Engine to the base ties this object to the same script engine as its owner.
    /// </summary>
    public NodeTypeFactory (NodeScriptObject2 owner) : base (owner.Engine) {
        this.runtime = owner.GetRuntime();
        this.owner = owner;
        this.runtime.DefineProperty<ValueContext>(this, StringLookup.beb(2120455675), new Func<ValueContext, object> (GetValue), null, false);
        // Execute is overloaded: here the single-argument form becomes a property getter, while
        // the function registered below binds the form that also receives an argument array.
        this.runtime.DefineProperty<ValueContext>(this, StringLookup.beb(2120452337), new Func<ValueContext, object> (Execute), null, false);
        this.runtime.DefineProperty<ValueContext>(this, StringLookup.beb(2120466269), new Func<ValueContext, object> (GetFlag), null, true);
        this.runtime.DefineProperty<ValueContext>(this, StringLookup.beb(2120466285), new Func<ValueContext, object> (GetState), null, true);
        this.runtime.DefineFunction<ValueContext>(this, StringLookup.beb(2120454423), new Func<ValueContext, object [], object> (Execute), 0, true);
    }

    public readonly partial struct ValueContext {

        private readonly Codabix.CodabixNodeValue nodeValue;
        private readonly Jurassic.Library.ObjectInstance target;
        private readonly Jurassic.Library.DateInstance date;
        /// <summary>
        /// The constructor stores all three values unchanged, and because the struct is readonly
        /// they cannot change after construction.
        /// </summary>
        public ValueContext (Codabix.CodabixNodeValue nodeValue, Jurassic.Library.ObjectInstance target,
Jurassic.Library.DateInstance date) {
            this.nodeValue = nodeValue;
            this.target = target;
            this.date = date;
        }
    }
}
