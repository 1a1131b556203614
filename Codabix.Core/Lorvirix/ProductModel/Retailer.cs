namespace Lorvirix.ProductModel;

/// <summary>
/// Who sells a product (and thus whose settings folders and contacts are used).
/// </summary>
[Preserve]
public enum Retailer
{
    /// <summary>The product is sold by Lorvirix.</summary>
    Lorvirix = 0,

    /// <summary>The product is sold by an OEM partner under its own brand.</summary>
    Oem = 1,
}
