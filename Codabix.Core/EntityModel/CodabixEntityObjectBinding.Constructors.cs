namespace Codabix.EntityModel {
    public partial class CodabixEntityObjectBinding {
        public CodabixEntityObjectBinding(ICodabixEntityObject entity)
            : base(entity) {
        }
    }
}
