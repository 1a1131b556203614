/*
 * Disposable object that must be initialized; SshClientHolder requires this before GetClient.
 */
using System;

interface IInitializable : IDisposable
{
    void Initialize();
}
