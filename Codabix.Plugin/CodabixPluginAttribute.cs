/*
 * Marks a plugin class or assembly with a nonempty identifier. CodabixPlugin prefers the class
 * attribute and uses Identifier to look up license code data.
 */
using System;
using System.Diagnostics;

namespace Codabix.Plugin
{
   [AttributeUsage ( AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
   public class CodabixPluginAttribute : Attribute
   {
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly string _identifier;

      public CodabixPluginAttribute ( string identifier )
      {
         Lorvirix.Guard.DenyNullOrEmpty ( @identifier, @"identifier" );

         _identifier = identifier;
      }

      public string Identifier
      {
         get { return _identifier; }
      }
   }
}
