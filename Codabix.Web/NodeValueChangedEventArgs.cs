/*
 * Converts a Codabix value-change event into web form: the source's local identifier as a string,
 * the old and new values wrapped in NodeValue, and the change flag copied over.
 */
using System;

namespace Codabix.Web;

public class NodeValueChangedEventArgs : EventArgs
{
   private string node;
   private NodeValue oldValue;
   private NodeValue newValue;
   private bool isValueChanged;

   public NodeValueChangedEventArgs(ICodabixNode source, CodabixNodeValueChangedEventArgs eventArgs)
   {
      Node = source.Identifier?.Local.ToString();

      // A null old or new value leaves the property null instead of wrapping it in a NodeValue.
      if (eventArgs.OldValue is not null)
      {
         OldValue = new NodeValue(eventArgs.OldValue);
      }

      if (eventArgs.NewValue is not null)
      {
         NewValue = new NodeValue(eventArgs.NewValue);
      }
      IsValueChanged = eventArgs.IsValueChanged;
   }

   /// <summary>
   /// Codabix node identifier
   /// </summary>
   public string Node { get => node; set => node = value; }

   public NodeValue OldValue { get => oldValue; set => oldValue = value; }

   public NodeValue NewValue { get => newValue; set => newValue = value; }

   public bool IsValueChanged { get => isValueChanged; set => isValueChanged = value; }
}
