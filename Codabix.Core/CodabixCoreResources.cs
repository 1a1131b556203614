namespace Codabix
{
    /// <summary>
    /// Messages of the node query expression and node path parsers.
    /// </summary>
    internal static class CodabixCoreResources
    {
        internal const string TheExpressionIsInvalidTheLastDollarSignIsIncomplete =
            "The expression is invalid: the last '$' sign is incomplete. Use \"$$\" for a literal '$' or \"${identifier}\" for a node.";

        internal const string TheExpressionIsInvalidOpeningBraceIsNotClosed =
            "The expression is invalid: an opening brace '{' after '$' is not closed by '}'.";

        internal const string ForTheExpressionTheIdentifier = "In the expression, the identifier \"";

        internal const string CouldNotBeIdentifiedAsAStringGuidOrLong =
            "\" could not be identified as a node path (starting with '/'), a GUID or a long integer.";

        internal const string ASingleDollarSignIsFoundAfterFirstOccurence = "A single '$' sign is followed by '";

        internal const string TryToUseADoubleDollarSign =
            "'. Use \"$$\" for a literal '$' or \"${identifier}\" for a node.";

        internal const string YouDidNotSetTheAccessLevelOfCodabixNodePath =
            "Both node paths must be absolute paths.";
    }
}
