/*
 * Base entity with identifier, schema, binding and settable state, loaded and saved with or
 * without settings and deletable; ISupportInitialize adds BeginInit and EndInit.
 */
using Codabix.EntityModel.Schema;
using System;

namespace Codabix.EntityModel
{
    public interface ICodabixEntity : System.ComponentModel.ISupportInitialize
    {
        CodabixEntityBinding Binding { get; }
        Guid Identifier { get; }
        ICodabixEntitySchema Schema { get; }
        CodabixEntityState State { get; set; }
        void Delete();
        void Load();
        void Load(CodabixEntityLoadSettings settings);
        void Save();
        void Save(CodabixEntitySaveSettings settings);
    }
}
