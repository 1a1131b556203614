/*
 * A service provider with Start and Stop, each given a callback that accepts log strings.
 */
using System;
using Codabix;

internal interface ICodabixServiceHost : ICodabixServiceProvider
{
    void Start(Action<string> log);

    void Stop(Action<string> log);
}
