/*
 * Supplies a sequence of runtime types through the parameterless GetTypes method.
 */
using System;
using System.Collections.Generic;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityTypeProvider
    {
        IEnumerable<Type> GetTypes();
    }
}
