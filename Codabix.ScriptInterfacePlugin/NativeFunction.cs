using Jurassic.Library;

/// <summary>
/// A function written in C# (the base of the plugin's script functions): Jurassic 3.2.9's FunctionInstance with the name,
/// length and prototype properties the older Jurassic build's NativeFunction set up, and CallLateBoundCore to implement.
/// </summary>
internal abstract class NativeFunction : FunctionInstance
{
    private readonly ObjectInstance constructedPrototype;

    protected NativeFunction(ObjectInstance prototype, ObjectInstance instancePrototype, string name, int length, bool isConstructor)
        : base(prototype)
    {
        constructedPrototype = isConstructor ? instancePrototype : null;
        DefineProperty("name", new PropertyDescriptor(name, PropertyAttributes.Configurable), true);
        DefineProperty("length", new PropertyDescriptor(length, PropertyAttributes.Configurable), true);
        if (instancePrototype != null)
        {
            DefineProperty("prototype", new PropertyDescriptor(instancePrototype, PropertyAttributes.Writable), true);
            instancePrototype.DefineProperty("constructor", new PropertyDescriptor(this, PropertyAttributes.NonEnumerable), true);
        }
    }

    protected abstract object CallLateBoundCore(object thisObject, params object[] arguments);

    public override object CallLateBound(object thisObject, params object[] argumentValues)
    {
        return CallLateBoundCore(thisObject, argumentValues);
    }

    /// <summary><c>new F(...)</c> of a constructor: F is called with a new object of its prototype as <c>this</c>.</summary>
    public override ObjectInstance ConstructLateBound(FunctionInstance newTarget, params object[] argumentValues)
    {
        if (constructedPrototype == null)
        {
            return base.ConstructLateBound(newTarget, argumentValues);
        }
        var thisObject = new ConstructedObject(constructedPrototype);
        return CallLateBoundCore(thisObject, argumentValues) as ObjectInstance ?? thisObject;
    }

    private sealed class ConstructedObject : ObjectInstance
    {
        public ConstructedObject(ObjectInstance prototype)
            : base(prototype)
        {
        }
    }
}

/// <summary>An object that carries a C# value for the script functions and properties defined on its prototype.</summary>
internal interface IResultSource<out T>
{
    T Value { get; }
}
