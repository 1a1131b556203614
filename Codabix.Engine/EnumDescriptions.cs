/*
 * Maps field kinds to the names a client uses for them. A fixed set of kinds gets its name from
 * the string table, which is filled once when the class is first used. Every other kind, including
 * numeric values outside the enumeration, falls back to its enum name in lowercase. After
 * initialization, lookups only read the dictionary.
 */
using System.Collections.Generic;

internal static class EnumDescriptions
{
    /// <summary>
    /// Written only by the static constructor below; afterwards the code here only reads it.
    /// </summary>
    private static IDictionary<FieldKind, string> descriptions = new Dictionary
        <FieldKind, string>();
    /// <summary>
    /// Runs once before the first access. Add throws on a repeated kind, and any exception here
    /// becomes a TypeInitializationException that leaves the class unusable for the rest of the
    /// process.
    /// </summary>
    static EnumDescriptions()
    {
        // This entry uses the same string id as the default text in MetadataAttribute.
        descriptions
            .Add(FieldKind.
            HisEintragLoeschen,
            StringTable.GetString2(-1202328917));
        descriptions
            .Add(FieldKind.
            IstNameGueltig,
            StringTable.GetString2(-1202325192));
        descriptions
            .Add(FieldKind.
            IstBenutzernameGueltig,
            StringTable.GetString2(-1202325047));
        descriptions
            .Add(FieldKind.
            IstBenutzernameExistent,
            StringTable.GetString2(-1202325024));
        descriptions
            .Add(FieldKind.
            HatBenutzerBerechtigung,
            StringTable.GetString2(-1202328906));
        descriptions
            .Add(FieldKind.
            IstErlaubtNeueEintraegeAnzuhaengen,
            StringTable.GetString2(-1202325012));
        descriptions
            .Add(FieldKind.
            EvtBeforeDbGetNachholdaten,
            StringTable.GetString2(-1202329264));
        descriptions
            .Add(FieldKind.
            IsNumberEmpty,
            StringTable.GetString2(-1202380272));
        descriptions
            .Add(FieldKind.
            HtmlInputBoxPrepend,
            StringTable.GetString2(-1202324997));
        descriptions
            .Add(FieldKind.
            HtmlAddPropsOrigEnumName,
            StringTable.GetString2(-1202325106));
        descriptions
            .Add(FieldKind.
            HtmlAddAttributesExtendAbsoluteContainer,
            StringTable.GetString2(-1202369103));
        descriptions
            .Add(FieldKind.
            HtmlAddPropsAnzahlZeilenTextArea,
            StringTable.GetString2(-1202325085));
        descriptions
            .Add(FieldKind.
            HtmlInputMaxLengthExtend,
            StringTable.GetString2(-1202325066));
        descriptions
            .Add(FieldKind.
            HtmlInputMinLengthExtend,
            StringTable.GetString2(-1202324911));
        descriptions
            .Add(FieldKind.
            AfterWriteCellHtml,
            StringTable.GetString2(-1202324898));
        descriptions
            .Add(FieldKind.
            BeforeCallWriteColHtmlCell,
            StringTable.GetString2(-1202324873));
        descriptions
            .Add(FieldKind.
            BeforeWriteCellHtml,
            StringTable.GetString2(-1202324984));
        descriptions
            .Add(FieldKind.
            AfterCallWriteColHtmlCell,
            StringTable.GetString2(-1202324956));
        descriptions
            .Add(FieldKind.
            HtmlAddPropsPlaceholder,
            StringTable.GetString2(-1202369789));
        descriptions
            .Add(FieldKind.
            HtmlInputPatternExtend,
            StringTable.GetString2(-1202324932));
    }

    /// <summary>The type name under which the configuration client knows the field kind.</summary>
    public static string GetDescription(FieldKind kind)
    {
        // TryGetValue avoids an exception for unlisted kinds. Example: a numeric value with no
        // named member, say 999, has no entry; ToString gives "999", which ToLowerInvariant
        // returns unchanged.
        return descriptions.TryGetValue(kind, out var description) ? description : kind.ToString().ToLowerInvariant();
    }
}
