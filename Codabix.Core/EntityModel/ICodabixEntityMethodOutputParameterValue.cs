/*
 * Wraps a single settable output parameter value typed as Object.
 */
using System;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityMethodOutputParameterValue
    {
        Object Value { get; set; }
    }
}
