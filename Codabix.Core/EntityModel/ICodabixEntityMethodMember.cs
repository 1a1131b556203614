using Codabix.EntityModel.Schema;
using System;
using System.Threading.Tasks;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityMethodMember : ICodabixEntityMember, IDisposable
    {
        // Please note: In order for the SOM to be able to find input arguments
        // that belong to this method, the name of this method has to be equal
        // with the name of the calling node command,
        // otherwise we have to modify the lookup code for input arguments!
        CodabixEntityParameterCollection Parameters { get; }
        new ICodabixEntityMethodMemberSchema Schema { get; }
        /// <summary>
        /// Runs in the calling node command's context; per the Parameters note, this member's Name
        /// must match that command's name.
        /// </summary>
        Task ExecuteAsync(CodabixNodeCommandContext context);
        ICodabixEntityParameter GetParameter(String name);
        ICodabixEntityParameter[] GetParameters();
    }
}
