using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Codabix;
using Codabix.CsvExchangePlugin;
using Lorvirix;

internal sealed partial class CsvFileServerSync
{
    public void EnableMode(CsvFileServerSyncMode mode) => syncMode = mode;

    public void EnableTrigger(CsvFileServerSyncTrigger trigger) => syncTrigger = trigger;

    /// <summary>
    /// Starts the storage, the triggers and the thread that runs the reads and writes one after the other.
    /// </summary>
    public void Start()
    {
        lock (syncRoot)
        {
            if (started)
            {
                return;
            }

            started = true;
        }

        syncTransferer?.Activate();
        taskThread.Start();
        transferer.Run(CodabixNodeLockMode.Write, nodeLock =>
        {
            provider.ResolveFilePath(nodeLock);
            foreach (var trigger in triggers ?? new List<NodeOperationBase>())
            {
                trigger.Triggered += OnTriggered;
                trigger.Execute(nodeLock);
            }

            return true;
        });

        if (syncMode == CsvFileServerSyncMode.FileToSystem && syncTrigger == CsvFileServerSyncTrigger.FileChanged)
        {
            provider.GetStorage().SetEnabled(true);
        }
    }

    /// <summary>
    /// Stops the triggers, the storage and the thread (when the caller holds no node lock, it waits for them to end).
    /// </summary>
    public void Exit()
    {
        lock (syncRoot)
        {
            if (stopped || !started)
            {
                stopped = true;
                return;
            }

            stopped = true;
        }

        provider.GetStorage().RemoveValueChangedHandler(OnFileContentChanged);
        provider.GetStorage().SetEnabled(false);

        var continuations = new List<Action>();
        transferer.Run(CodabixNodeLockMode.Write, nodeLock =>
        {
            foreach (var trigger in triggers ?? new List<NodeOperationBase>())
            {
                trigger.Triggered -= OnTriggered;
                trigger.Execute(nodeLock, out var continuation);
                if (continuation != null)
                {
                    continuations.Add(continuation);
                }
            }

            return true;
        });

        cancellationTokenSource.Cancel();
        if (nodeService.CurrentNodeLock == null)
        {
            continuations.ForEach(continuation => continuation());
            taskThread.Join();
        }

        syncTransferer?.Dispose();
    }

    private void Enqueue(Func<(NameList, NameList, string)> work, Action? before, Action? after)
    {
        notificationQueue.Enqueue((work, before!, after!));
        taskQueue.Release();
    }

    private void RunTaskQueue()
    {
        while (true)
        {
            try
            {
                taskQueue.Wait(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (!notificationQueue.TryDequeue(out var item))
            {
                continue;
            }

            try
            {
                item.Item2?.Invoke();
                item.Item1();
                item.Item3?.Invoke();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                CodabixRuntimeLog.LogError($"CSV Exchange: file \"{provider.GetFilePath()}\": {ex.Message}");
            }
        }
    }

    /// <summary>
    /// A trigger fired: SystemToFile takes the row of the current values now and appends it, FileToSystem reads the file;
    /// the trigger's actions run before and after.
    /// </summary>
    private void OnTriggered(NodeOperationBase trigger, EventArgs e)
    {
        if (syncMode == CsvFileServerSyncMode.SystemToFile)
        {
            var row = provider.CreateRow(DateTime.UtcNow);
            Enqueue(() => WriteFile(row),
                () => RunActions(trigger, CsvExchangeActionTime.BeforeWrite),
                () => RunActions(trigger, CsvExchangeActionTime.AfterWrite));
        }
        else
        {
            Enqueue(ReadFile,
                () => RunActions(trigger, CsvExchangeActionTime.BeforeRead),
                () => RunActions(trigger, CsvExchangeActionTime.AfterRead));
        }
    }

    private void OnFileContentChanged(IObservableItem sender, FileContentEventArgs e)
    {
        if (syncMode == CsvFileServerSyncMode.FileToSystem && syncTrigger == CsvFileServerSyncTrigger.FileChanged)
        {
            Enqueue(ReadFile, null, null);
        }
    }

    private void RunActions(NodeOperationBase trigger, CsvExchangeActionTime time) =>
        transferer.Run(CodabixNodeLockMode.Write, nodeLock => { trigger.RunActions(nodeLock, time); return true; });

    private (NameList, NameList, string) WriteFile(NameList row)
    {
        string path = transferer.Run(CodabixNodeLockMode.Read, provider.ResolveFilePath);
        ApplySyncAction(beforeSyncAction, beforeSyncMoveTo, path);
        provider.WriteRow(row);
        ApplySyncAction(afterSyncAction, afterSyncMoveTo, path);
        return (null!, row, path);
    }

    private (NameList, NameList, string) ReadFile()
    {
        string path = transferer.Run(CodabixNodeLockMode.Read, provider.ResolveFilePath);
        var storage = provider.GetStorage();
        ApplySyncAction(beforeSyncAction, beforeSyncMoveTo, path);
        if (storage.Exists(path))
        {
            foreach (var values in provider.ReadRows(storage.ReadBytes()))
            {
                transferer.WriteValues(values);
            }

            ApplySyncAction(afterSyncAction, afterSyncMoveTo, path);
        }

        return (null!, null!, path);
    }

    /// <summary>
    /// Keeps, empties, deletes or moves the file (a move target that ends with a slash is a folder).
    /// </summary>
    private void ApplySyncAction(CsvFileServerSyncAction action, CodabixNodeQueryExpression? moveTo, string path)
    {
        var storage = provider.GetStorage();
        if (action == CsvFileServerSyncAction.KeepFile || !storage.Exists(path))
        {
            return;
        }

        if (action == CsvFileServerSyncAction.TruncateFile)
        {
            storage.WriteBytes(Array.Empty<byte>(), false, null);
        }
        else if (action == CsvFileServerSyncAction.DeleteFile)
        {
            storage.CopyTo(path, null);
        }
        else if (action == CsvFileServerSyncAction.MoveFile && moveTo != null)
        {
            string target = Environment.ExpandEnvironmentVariables(moveTo.ToString());
            if (target.EndsWith('/') || target.EndsWith('\\'))
            {
                target += Path.GetFileName(path);
            }

            storage.CopyTo(path, target);
        }
    }
}
