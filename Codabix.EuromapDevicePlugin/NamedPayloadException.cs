using Lorvirix;

internal sealed partial class NamedPayloadException:ActionBase
{
    private readonly string messageText;
    private readonly object messageArg;

    public NamedPayloadException(string messageText,object messageArg):base(Strings.NamedPayloadExceptionMessage) {
        Guard.DenyNullOrEmpty(messageText,nameof(messageText));

        this.messageText=messageText;
        this.messageArg=messageArg;
    }
}
