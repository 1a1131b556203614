/*
 * Stores a typed output parameter value and exposes the same field through the untyped interface,
 * so generic and object-based callers read and write one value.
 */
namespace Codabix.EntityModel
{
    public class CodabixEntityMethodOutputParameterValue<T> : ICodabixEntityMethodOutputParameterValue
    {
        T value;
        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
        object ICodabixEntityMethodOutputParameterValue.Value
        {
            get
            {
                return Value;
            }
            set
            {
                // The explicit cast throws InvalidCastException when the object is not a T.
                Value = (T)value;
            }
        }
    }
}
