using Codabix;

internal sealed partial class TypePrototype : Jurassic.Library.ObjectInstance {
    private readonly ScriptRuntime realm;
    private readonly NodeScriptObject2 realmInternal;

    public TypePrototype(NodeScriptObject2 realm) : base(realm.Engine) {
        this.realm = realm.GetRealm();
        this.realmInternal = realm;

        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120465018), GetProperty1, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120452104), GetProperty2, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120452127), GetProperty3, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120452141), GetProperty4, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463028), GetProperty5, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463047), GetProperty6, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120454330), GetProperty7, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463062), GetProperty8, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463069), GetProperty9, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463093), GetProperty10, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463112), GetProperty11, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463130), GetProperty12, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463151), GetProperty13, null, true);
        this.realm.DefineProperty<TypeWrapper>(this, StringLookup.Get(2120463166), GetProperty14, null, true);
        this.realm.DefineFunction<TypeWrapper>(this, StringLookup.Get(2120463183), CallFunction1, 0, false);
        this.realm.DefineFunction<TypeWrapper>(this, StringLookup.Get(2120463199), CallFunction2, 0, false);
        this.realm.DefineFunction<TypeWrapper>(this, StringLookup.Get(2120454423), CallFunction3, 0, true);
    }

    public readonly partial struct TypeWrapper {
        private readonly CodabixType type;

        public TypeWrapper(CodabixType type) {
            this.type = type;
        }
    }
}
