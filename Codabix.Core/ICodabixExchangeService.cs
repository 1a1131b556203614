/*
 * Exchange registry: register or unregister exchange entities, enumerate them by type, and start
 * or stop all exchanges or only those of a given type.
 */
using System.Collections.Generic;
using Codabix.EntityModel.Modules.Exchange;

namespace Codabix
{
    public interface ICodabixExchangeService : ICodabixService
    {
        public void RegisterExchange(ICodabixExchange exchangeEntity);
        public void UnregisterExchange(ICodabixExchange exchangeEntity);
        public IEnumerable<T> GetExchange<T>() where T : ICodabixExchange;
        public void StartExchange();
        public void StartExchange<T>() where T : ICodabixExchange;
        public void StopExchange();
        public void StopExchange<T>() where T : ICodabixExchange;
    }
}
