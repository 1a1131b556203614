/*
 * Entity object in a parent-child tree that stores values by member name and raises
 * property-changing and property-changed notifications.
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityObject : ICodabixEntity, INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        IEnumerable<ICodabixEntityObject> Children { get; }
        Boolean IsFolder { get; }
        CodabixEntityMemberCollection Members { get; }
        ICodabixEntityObject Parent { get; set; }
        /// <summary>
        /// These members default memberName to the caller's name via CallerMemberName, so a
        /// property getter or setter can call GetValue or SetValue without naming itself.
        /// </summary>
        void ClearValue([CallerMemberName] String memberName = "");
        ICodabixEntityMember GetMember(String name);
        ICodabixEntityMember[] GetMembers();
        T GetValue<T>([CallerMemberName] String memberName = "", T value = default);
        Boolean HasMember([CallerMemberName] String memberName = "");
        Boolean HasValue([CallerMemberName] String memberName = "");
        Boolean HasValueChanged([CallerMemberName] String memberName = "");
        void SetValue<T>([CallerMemberName] String memberName = "", T value = default);
    }
}
