/// <summary>
/// The kind of a configuration field (<see cref="MetadataAttribute"/>): tells the configuration client which input
/// element shows the field (see <see cref="EnumDescriptions"/> for the type names sent to the client).
/// </summary>
internal enum FieldKind
{
    Default,
    String,
    Text,
    Password,
    Email,
    Integer,
    Number,
    DateTime,
    Time,
    Id,
    Parent,
    Select,
    Enum,
    Choice,
    Actions,
    Value,
    Path,
    Log,
    ScriptObject,
    Join,
    RecordMultiReferenceKey,
    NodeMultiReferenceKey,
    NodeLink,
    NodeType,
    Any,
    UnknownType,

    // The class-level action column (ConfigRecordLoader).
    ForeignKey = Actions,

    // Names under which EnumDescriptions lists the same kinds.
    HisEintragLoeschen = Default,
    IstNameGueltig = String,
    IstBenutzernameGueltig = Text,
    IstBenutzernameExistent = Password,
    HatBenutzerBerechtigung = Email,
    IstErlaubtNeueEintraegeAnzuhaengen = Integer,
    EvtBeforeDbGetNachholdaten = Number,
    IsNumberEmpty = Value,
    HtmlInputBoxPrepend = DateTime,
    HtmlAddPropsOrigEnumName = Select,
    HtmlAddAttributesExtendAbsoluteContainer = Parent,
    HtmlAddPropsAnzahlZeilenTextArea = Choice,
    HtmlInputMaxLengthExtend = Path,
    HtmlInputMinLengthExtend = Log,
    AfterWriteCellHtml = ScriptObject,
    BeforeCallWriteColHtmlCell = RecordMultiReferenceKey,
    BeforeWriteCellHtml = NodeMultiReferenceKey,
    AfterCallWriteColHtmlCell = NodeLink,
    HtmlAddPropsPlaceholder = Actions,
    HtmlInputPatternExtend = Time,
}
