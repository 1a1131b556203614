/*
 * Entity settings for the Basic256Sha256 endpoint policy; the PolicyLevel override only sets a
 * default of 300, above Basic256's 200, and returns the inherited value unchanged.
 */
using Codabix.EntityModel;

#pragma warning disable 8618

[CodabixEntity(Name = "Basic256Sha256 Policy", KeyType = CodabixEntityKeyType.Id, Description = "Defines policy settings for the 'Basic256Sha256' algorithm.")]
sealed class Basic256Sha256PolicySettings : EndpointPolicy
{
    [CodabixEntity(DefaultValue = 300, Description = "The policy level to use for the endpoint to provide. By specification the greater the level is the better is the endpoint secured.")]
    public override int PolicyLevel
    {
        get
        {
            return base.PolicyLevel;
        }
    }
}
