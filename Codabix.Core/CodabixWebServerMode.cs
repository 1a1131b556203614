/*
 * Web server choices; the aliases map to Kestrel 1 or WindowsHttpSys 2.
 */
namespace Codabix
{
    public enum CodabixWebServerMode
    {
        Kestrel = 1,
        WindowsHttpSys = 2,
        KestrelHttpServer = Kestrel,
        HttpSysServer = WindowsHttpSys,
        CODABIX_WEBSERVER_MODE_APP = Kestrel,
    }
}
