/*
 * Entity settings for the None policy, built directly on CodabixEntityObject instead of
 * EndpointPolicy, so it declares its own PolicyLevel and IsActive properties.
 */
using System;
using Codabix.EntityModel;

#pragma warning disable 8618

[CodabixEntity(Name = "None Policy", KeyType = CodabixEntityKeyType.Id, Description = "Defines policy settings for the 'None' algorithm.")]
sealed class NonePolicySettings : Codabix.EntityModel.CodabixEntityObject
{
    [CodabixEntity(Description = "The policy level to use for the endpoint to provide. By specification the greater the level is the better is the endpoint secured.")]
    public int PolicyLevel
    {
        get
        {
            // Unlike the level on the other policy classes, no attribute default and no fallback
            // argument are given for this key.
            return GetValue<int>("PolicyLevel");
        }
    }

    [CodabixEntity(DefaultValue = true, Description = "If this policy will supported by the OPC-UA Server.")]
    public Boolean IsActive
    {
        get
        {
            return GetValue<Boolean>("IsActive", false);
        }
    }
}
