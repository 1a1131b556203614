using System;
using Jurassic.Library;

internal sealed class DelegateFunction : NativeFunction
{
    private readonly Func<object, object[], object> r_function;

    public DelegateFunction(ObjectInstance r_prototype, ObjectInstance r_parent, string r_name, int r_length, Func<object, object[], object> r_callback, bool r_option = true)
        : base(r_prototype, r_parent, r_name, r_length, r_option)
    {
        r_function = r_callback ?? throw new ArgumentNullException(StringLookup.beb(2120451241));
    }

    protected override object CallLateBoundCore(object r_thisObject, params object[] r_arguments)
    {
        return r_function(r_thisObject, r_arguments);
    }
}
