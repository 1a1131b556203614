/*
 * Builds the script-side prototype for wrapped CodabixType values, exposing type metadata as
 * getter properties and a few functions. Each accessor is bound to TypeWrapper, so it applies to
 * objects carrying that wrapper. The constructor registers every member at once through the realm
 * obtained from the passed NodeScriptObject2.
 */
using Codabix;

internal sealed partial class TypePrototype : Jurassic.Library.ObjectInstance {
    /// <summary>
    /// Holds the result of GetRealm, while realmInternal keeps the NodeScriptObject2 the prototype
    /// was built from.
    /// </summary>
    private readonly ScriptRuntime realm;
    private readonly NodeScriptObject2 realmInternal;

    public TypePrototype(NodeScriptObject2 realm) : base(realm.Engine) {
        this.realm = realm.GetRealm();
        this.realmInternal = realm;

        // Every property passes null as its setter, so only a getter is bound for each name.
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120465018), GetIdentifier, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120452104), GetName, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120452127), GetDisplayName, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120452141), GetDescription, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463028), GetFullName, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463047), GetTypeCode, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120454330), GetLength, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463062), GetArrayDimensions, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463069), GetIsValueRestricted, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463093), GetValidationExpression, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463112), GetDefaultValue, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463130), GetValues, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463151), GetFields, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463166), GetIsSystemType, null, true);
        // GetValues and GetFields are bound a second time, as zero-argument functions under
        // separate names, so scripts can reach them either as a property or by a call.
        this.realm.DefineFunction<TypeWrapper>(this, StringLookup.Get(2120463183), GetValues, 0, false);
        this.realm.DefineFunction<TypeWrapper>(this, StringLookup.Get(2120463199), GetFields, 0, false);
        // The conversion-to-string function is the only function registered with true as its final
        // argument.
        this.realm.DefineFunction<TypeWrapper>(this, StringLookup.Get(2120454423), TypeToString, 0, true);
    }

    public readonly partial struct TypeWrapper {
        /// <summary>
        /// The wrapped type whose members the prototype's getters and functions read.
        /// </summary>
        private readonly CodabixType type;

        public TypeWrapper(CodabixType type) {
            this.type = type;
        }
    }
}
