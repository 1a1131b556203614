using System;

namespace Codabix.Plugin
{
   public abstract partial class CodabixPlugin
   {
      [ThreadStatic]
      private static ICodabixPluginHost attachingHost;

      /// <summary>
      /// Initializes a plugin class that declares no constructor: the host creating it attaches itself (see <see cref="CreateAttached"/>).
      /// </summary>
      protected CodabixPlugin ()
         : this( attachingHost )
      {
      }

      /// <summary>
      /// Gets the host that is creating a plugin on this thread.
      /// </summary>
      private protected static ICodabixPluginHost AttachingHost
      {
         get { return attachingHost; }
      }

      /// <summary>
      /// Creates a plugin of the specified type through its parameterless constructor, attaching the specified host.
      /// </summary>
      internal static ICodabixPlugin CreateAttached ( Type pluginType, ICodabixPluginHost host )
      {
         ICodabixPluginHost previous = attachingHost;
         attachingHost = host;

         try
         {
            return (ICodabixPlugin)Activator.CreateInstance( pluginType, nonPublic: true );
         }
         finally
         {
            attachingHost = previous;
         }
      }
   }
}
