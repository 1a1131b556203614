/*
 * Security part of the channel settings: a writable switch for automatically accepting untrusted
 * certificates, and one read-only sub-entity per security policy, listed None, Basic128Rsa15,
 * Basic256, then Basic256Sha256 by Order.
 */
using System;
using Codabix.EntityModel;

#pragma warning disable 8618

[CodabixEntity(Name = "Security", KeyType = CodabixEntityKeyType.Id)]
[CodabixEntityResources(typeof(ResourceStrings), Name = "Settings_Security")]
sealed class SecuritySettings : Codabix.EntityModel.CodabixEntityObject
{
    /// <summary>
    /// The attribute default and the getter fallback are both false, so the switch stays off until
    /// set.
    /// </summary>
    [CodabixEntity(Order = 10, DefaultValue = false)]
    public Boolean AutoAcceptUntrustedCertificates
    {
        get
        {
            return GetValue<Boolean>("AutoAcceptUntrustedCertificates", false);
        }
        set
        {
            SetValue<Boolean>("AutoAcceptUntrustedCertificates", value);
        }
    }

    [CodabixEntity(Order = 20, Name = "None Policy")]
    public NonePolicySettings NonePolicy
    {
        get
        {
            return GetValue<NonePolicySettings>("NonePolicy");
        }
    }

    /// <summary>
    /// Unlike the entries around it, this one uses a type named Basic128Rsa15SecurityPolicy rather
    /// than a PolicySettings class.
    /// </summary>
    [CodabixEntity(Order = 30, Name = "Basic128Rsa15 Policy")]
    public Basic128Rsa15SecurityPolicy Basic128Rsa15Policy
    {
        get
        {
            return GetValue<Basic128Rsa15SecurityPolicy>("Basic128Rsa15Policy");
        }
    }

    [CodabixEntity(Order = 40, Name = "Basic256 Policy")]
    public Basic256PolicySettings Basic256Policy
    {
        get
        {
            return GetValue<Basic256PolicySettings>("Basic256Policy");
        }
    }

    [CodabixEntity(Order = 50, Name = "Basic256Sha256 Policy")]
    public Basic256Sha256PolicySettings Basic256Sha256Policy
    {
        get
        {
            return GetValue<Basic256Sha256PolicySettings>("Basic256Sha256Policy");
        }
    }
}
