/*
 * Single-method validator that checks a string value and returns nothing.
 */
namespace Codabix
{
    public interface ICodabixTypeValidator
    {
        void Validate(string value);
    }
}
