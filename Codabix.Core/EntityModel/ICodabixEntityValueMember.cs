/*
 * Describes an entity member holding one object value, with its default value, its schema, a
 * ValueChanged event and ResetValue.
 */
using System;
using System.ComponentModel;
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel
{
    /// <summary>
    /// Also inherits ISupportInitialize, so implementers must provide BeginInit and EndInit.
    /// </summary>
    public interface ICodabixEntityValueMember : ICodabixEntityMember, ISupportInitialize
    {
        event EventHandler<ICodabixEntityValueMember, CodabixEntityValueMember.ValueChangedEventArgs> ValueChanged;

        object DefaultValue { get; }

        ICodabixEntityValueMemberSchema Schema { get; }

        object Value { get; set; }

        void ResetValue();
    }
}
