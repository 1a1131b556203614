/*
 * Copies a NodeValue for history output and makes Timestamp required for validation, for JSON
 * reading and for schema generation, while the value stays in the inherited timestamp member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using NJsonSchema.Annotations;

namespace Codabix.Web;

public class HistoryNodeValue : NodeValue
{
    public HistoryNodeValue(NodeValue nodeValue)
    {
        Timestamp = nodeValue.Timestamp;
        Status = nodeValue.Status;
        ValueType = nodeValue.ValueType;
        Value = nodeValue.Value;
    }
    
    [Required, JsonRequired, NotNull]
    public override DateTime? Timestamp
    {
        get => timestamp.GetValue();
        set => timestamp.SetValue(value);
    }
}
