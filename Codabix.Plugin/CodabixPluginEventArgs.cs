/*
 * Event data wrapping one plugin instance; the constructor rejects null, so Instance is never
 * null.
 */
using System;
using System.Diagnostics;

namespace Codabix.Plugin
{
   public class CodabixPluginEventArgs : EventArgs
   {
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly ICodabixPlugin _instance;

      public CodabixPluginEventArgs ( ICodabixPlugin instance )
      {
         Lorvirix.Guard.DenyNull ( instance, @"instance" );

         _instance = instance;
      }

      public ICodabixPlugin Instance
      {
         get { return _instance; }
      }
   }
}
