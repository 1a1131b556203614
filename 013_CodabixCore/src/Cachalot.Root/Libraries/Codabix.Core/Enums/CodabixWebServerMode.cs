namespace Codabix
{
    public enum CodabixWebServerMode
    {
        Kestrel = 1,
        WindowsHttpSys = 2,
    }
}
