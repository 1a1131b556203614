/*
 * Builds random strings of digits and uppercase letters using its own Random, seeded through
 * Randomizer.Create.
 */
using System.Text;

namespace Lorvirix;

internal class RandomString
{
    private static readonly char[] characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
    private readonly Random random;

    private readonly object syncLock;

    public RandomString()
    {
        random = Randomizer.Create();
        syncLock = new object();
    }

    /// <summary>
    /// The lock lets one instance be shared across threads. A size of zero or less returns an empty
    /// string.
    /// </summary>
    public string GetString(int size)
    {
        var builder = new StringBuilder();

        lock (syncLock)
        {
            for (var i = 0; i < size; ++i)
            {
                builder.Append(characters[random.Next(characters.Length)]);
            }
        }

        return builder.ToString();
    }
}
