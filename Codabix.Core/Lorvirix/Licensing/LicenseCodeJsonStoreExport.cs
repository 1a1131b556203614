using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvirix.Licensing;

/// <summary>
/// The content of a license JSON store: a primary license code and named license codes of further products.
/// </summary>
/// <example>
/// <code>
/// {
///   "License": "&lt;license code&gt;",
///   "Products": { "&lt;name&gt;": "&lt;license code&gt;" }
/// }
/// </code>
/// </example>
public sealed class LicenseCodeJsonStoreExport
{
    private const string PrimaryProperty = "License";
    private const string SecondaryProperty = "Products";

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseCodeJsonStoreExport"/> class from the JSON text of a store.
    /// </summary>
    /// <param name="text">The JSON text; <see langword="null"/> or blank for an empty store.</param>
    /// <exception cref="JsonException">The text is not a JSON object of the store's layout.</exception>
    public LicenseCodeJsonStoreExport(string? text)
    {
        PrimaryData = new LicenseDataMember(null);
        SecondaryData = new SecondaryDataCollection();

        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var root = LicenseCode.ParseJson<JObject>(text, null, null);
        if (root.TryGetValue(PrimaryProperty, out var primary) && primary.Type == JTokenType.String)
        {
            PrimaryData = new LicenseDataMember((string?)primary);
        }

        if (root.TryGetValue(SecondaryProperty, out var secondary) && secondary is JObject products)
        {
            foreach (var product in products.Properties())
            {
                if (product.Value.Type == JTokenType.String)
                {
                    SecondaryData.Add(product.Name, new LicenseDataMember((string?)product.Value));
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the primary license code; <see langword="null"/> when it has been removed.
    /// </summary>
    public LicenseDataMember? PrimaryData { get; set; }

    /// <summary>
    /// Gets the named license codes of further products.
    /// </summary>
    public SecondaryDataCollection SecondaryData { get; }

    /// <summary>
    /// Returns whether the store holds no license code.
    /// </summary>
    public bool IsEmpty() => PrimaryData?.Value == null && SecondaryData.Count == 0;

    /// <summary>
    /// Returns the JSON text of the store.
    /// </summary>
    public string Export()
    {
        var root = new JObject();
        if (PrimaryData?.Value != null)
        {
            root[PrimaryProperty] = PrimaryData.Value;
        }

        if (SecondaryData.Count > 0)
        {
            var products = new JObject();
            foreach (var product in SecondaryData)
            {
                if (product.Value.Value != null)
                {
                    products[product.Name] = product.Value.Value;
                }
            }

            root[SecondaryProperty] = products;
        }

        return root.ToString(Formatting.Indented);
    }

    /// <summary>
    /// A stored license code value.
    /// </summary>
    public sealed class LicenseDataMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseDataMember"/> class.
        /// </summary>
        /// <param name="value">The license code value.</param>
        public LicenseDataMember(string? value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets or sets the license code value.
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// Returns whether this member holds a value for which <paramref name="predicate"/> returns <see langword="true"/>.
        /// </summary>
        /// <param name="predicate">The predicate comparing the license to the stored value.</param>
        /// <param name="member">This member when it matches, otherwise <see langword="null"/>.</param>
        public bool Equals(Func<string, bool> predicate, out LicenseDataMember? member)
        {
            if (Value != null && predicate(Value))
            {
                member = this;
                return true;
            }

            member = null;
            return false;
        }
    }

    /// <summary>
    /// A named license code of a further product.
    /// </summary>
    public sealed class Product
    {
        internal Product(string name, LicenseDataMember value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the stored value.
        /// </summary>
        public LicenseDataMember Value { get; }
    }

    /// <summary>
    /// The named license codes of further products, one per name.
    /// </summary>
    public sealed class SecondaryDataCollection : IEnumerable<Product>
    {
        private readonly List<Product> items = new();

        /// <summary>
        /// Gets the number of named license codes.
        /// </summary>
        public int Count => items.Count;

        /// <summary>
        /// Adds a named license code, replacing the one stored under the same name.
        /// </summary>
        public void Add(string name, LicenseDataMember value)
        {
            Guard.DenyNull(name, nameof(name));
            Guard.DenyNull(value, nameof(value));

            var index = items.FindIndex(x => string.Equals(x.Name, name, StringComparison.Ordinal));
            if (index >= 0)
            {
                items[index] = new Product(name, value);
            }
            else
            {
                items.Add(new Product(name, value));
            }
        }

        /// <summary>
        /// Returns the first entry matching <paramref name="predicate"/> or <see langword="null"/>.
        /// </summary>
        public Product? Find(Func<Product, bool> predicate) => items.FirstOrDefault(predicate);

        /// <summary>
        /// Removes and returns the first entry matching <paramref name="predicate"/>; <see langword="null"/> when none matches.
        /// </summary>
        public Product? Remove(Func<Product, bool> predicate)
        {
            var product = items.FirstOrDefault(predicate);
            if (product != null)
            {
                items.Remove(product);
            }

            return product;
        }

        /// <inheritdoc />
        public IEnumerator<Product> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
