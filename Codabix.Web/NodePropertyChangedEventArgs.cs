/*
 * Turns a Codabix property-change event into plain values: the sender's local identifier as a
 * string, the property name in camel case, and the old and new values as given.
 */
using System;

namespace Codabix.Web;

public class NodePropertyChangedEventArgs : EventArgs
{
   private string node;
   private string property;
   private object oldValue;
   private object newValue;

   public NodePropertyChangedEventArgs(ICodabixNode sender, CodabixNodePropertyChangedEventArgs eventArgs)
   {
      // Reads Identifier.Local instead of casting the identifier, so a null Identifier simply
      // gives a null Node.
      Node = sender.Identifier?.Local.ToString();

      Property = eventArgs.Property.ToString().ToCamelCase();
      OldValue = eventArgs.OldValue;
      NewValue = eventArgs.NewValue;
   }

   public string Node { get => node; set => node = value; }

   public string Property { get => property; set => property = value; }

   public object OldValue { get => oldValue; set => oldValue = value; }

   public object NewValue { get => newValue; set => newValue = value; }
}
