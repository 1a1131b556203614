/*
 * Script strictness in three steps of 50, from Low 0 to High 100.
 */
namespace Codabix
{
    public enum CodabixScriptStrictnessLevel
    {
        Low = 0,
        Medium = 50,
        High = 100,
    }
}
