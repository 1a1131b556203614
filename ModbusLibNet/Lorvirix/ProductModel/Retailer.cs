namespace Lorvirix.ProductModel;

/// <summary>
/// Who sells a product (and thus whose settings folders and contacts are used).
/// </summary>
internal enum Retailer
{
    Lorvirix = 0,

    Oem = 1,
}
