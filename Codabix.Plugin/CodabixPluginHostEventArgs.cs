/*
 * Event data wrapping one plugin host; the constructor rejects null, so Host is never null.
 */
using System;
using System.Diagnostics;

namespace Codabix.Plugin
{
   public class CodabixPluginHostEventArgs : EventArgs
   {
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly ICodabixPluginHost _host;

      public CodabixPluginHostEventArgs ( ICodabixPluginHost host )
      {
         Lorvirix.Guard.DenyNull ( host, @"host" );

         _host = host;
      }

      public ICodabixPluginHost Host
      {
         get { return _host; }
      }
   }
}
