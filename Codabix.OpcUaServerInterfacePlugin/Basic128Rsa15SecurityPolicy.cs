/*
 * Declares the singleton entity for the Basic128Rsa15 endpoint policy, which differs from
 * EndpointPolicy only in giving PolicyLevel a default of 100 through its attribute.
 */
using Codabix.EntityModel;

[CodabixEntity(Name = "Basic128Rsa15 Policy", KeyType = CodabixEntityKeyType.Singleton, Description = "Defines policy settings for the 'Basic128Rsa15' algorithm.")]
internal sealed class Basic128Rsa15SecurityPolicy : EndpointPolicy
{
    [CodabixEntity(DefaultValue = 100, Description = "The policy level to use for the endpoint to provide. By specification the greater the level is the better is the endpoint secured.")]
    public override int PolicyLevel => base.PolicyLevel;
}
