using Codabix.Collections.Specialized;
using System;
using System.Linq;

namespace Codabix
{
    public interface ICodabixNodeLockTransaction : IDisposable
    {
        // Rollback must only be called from you when the operation is not already completed.
        void Rollback();
        /// <summary>
        /// Also IDisposable; dispose the transaction after Commit or Rollback.
        /// </summary>
        void Commit();
    }
}
