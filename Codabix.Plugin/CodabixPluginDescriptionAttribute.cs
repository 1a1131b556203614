/*
 * Carries a nonempty plugin description for a class or assembly. GetDescription checks the class
 * first, then the assembly, before falling back to AssemblyDescriptionAttribute.
 */
using System;
using System.Diagnostics;

namespace Codabix.Plugin
{
   [AttributeUsage ( AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
   public class CodabixPluginDescriptionAttribute : Attribute
   {
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string _description;

      public CodabixPluginDescriptionAttribute ( string description )
      {
         Lorvirix.Guard.DenyNullOrEmpty ( description, "description" );

         _description = description;
      }

      public string Description
      {
         get { return _description; }
      }
   }
}
