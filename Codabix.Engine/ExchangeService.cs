internal sealed partial class ExchangeService : PluginModuleBase<Codabix.EntityModel.Modules.Exchange.ICodabixExchange, Codabix.EntityModel.Modules.Exchange.ICodabixExchangeProvider>, Codabix.ICodabixExchangeService, Codabix.ICodabixService
{
    /// <summary>
    /// Empty when T is not a registered entity type, otherwise a snapshot array of matching
    /// exchanges.
    /// </summary>
    public System.Collections.Generic.IEnumerable<T> GetExchange<T>() where T : Codabix.EntityModel.Modules.Exchange.ICodabixExchange
    {
        return this.GetEntitiesOfType<T>();
    }

    /// <summary>
    /// Goes through AddEntity, so a different exchange with an identifier already present replaces
    /// the earlier instance, which is unbound and disposed.
    /// </summary>
    public void RegisterExchange(Codabix.EntityModel.Modules.Exchange.ICodabixExchange entity)
    {
        AddEntity(entity);
    }

    /// <summary>
    /// Starts every registered exchange in snapshot order, skipping CodabixExchangeStub instances,
    /// and does nothing when IsRunning reports false.
    /// </summary>
    public void StartExchange()
    {
        lock (GetSyncRoot())
        {
            if (!IsRunning()) { return; }
            int index = 0;
            Codabix.EntityModel.Modules.Exchange.ICodabixExchange[] exchanges = System.Linq.Enumerable.ToArray(GetAllEntities());
            try
            {
                for (; index < exchanges.Length; index++)
                {
                    Codabix.EntityModel.Modules.Exchange.ICodabixExchange exchange = exchanges[index];
                    if (!(exchange is Codabix.EntityModel.Modules.Exchange.CodabixExchangeStub)) { exchange.Start(); }
                }
            }
            catch
            {
                // Rolls back from the failing index down to 0, stopping that exchange too: with
                // three exchanges and a throw at index 1, Stop runs on 1 then 0, and the original
                // exception is rethrown.
                for (; index >= 0; index--)
                {
                    Codabix.EntityModel.Modules.Exchange.ICodabixExchange exchange = exchanges[index];
                    if (!(exchange is Codabix.EntityModel.Modules.Exchange.CodabixExchangeStub)) { exchange.Stop(); }
                }
                throw;
            }
        }
    }

    /// <summary>
    /// Same start and rollback as StartExchange, limited to registered entities of type T.
    /// </summary>
    public void StartExchange<T>() where T : Codabix.EntityModel.Modules.Exchange.ICodabixExchange
    {
        lock (GetSyncRoot())
        {
            if (!IsRunning()) { return; }
            int index = 0;
            T[] exchanges = System.Linq.Enumerable.ToArray(this.GetEntitiesOfType<T>());
            try
            {
                for (; index < exchanges.Length; index++)
                {
                    T exchange = exchanges[index];
                    if (!(exchange is Codabix.EntityModel.Modules.Exchange.CodabixExchangeStub)) { exchange.Start(); }
                }
            }
            catch
            {
                for (; index >= 0; index--)
                {
                    T exchange = exchanges[index];
                    if (!(exchange is Codabix.EntityModel.Modules.Exchange.CodabixExchangeStub)) { exchange.Stop(); }
                }
                throw;
            }
        }
    }

    /// <summary>
    /// Unlike StartExchange, stopping does not check IsRunning first.
    /// </summary>
    public void StopExchange()
    {
        lock (GetSyncRoot())
        {
            foreach (Codabix.EntityModel.Modules.Exchange.ICodabixExchange exchange in GetAllEntities())
            {
                if (!(exchange is Codabix.EntityModel.Modules.Exchange.CodabixExchangeStub)) { exchange.Stop(); }
            }
        }
    }

    public void StopExchange<T>() where T : Codabix.EntityModel.Modules.Exchange.ICodabixExchange
    {
        lock (GetSyncRoot())
        {
            foreach (T exchange in System.Linq.Enumerable.OfType<T>(this.GetEntitiesOfType<T>()))
            {
                if (!(exchange is Codabix.EntityModel.Modules.Exchange.CodabixExchangeStub)) { exchange.Stop(); }
            }
        }
    }

    public void UnregisterExchange(Codabix.EntityModel.Modules.Exchange.ICodabixExchange entity)
    {
        RemoveEntity(entity);
    }
}
