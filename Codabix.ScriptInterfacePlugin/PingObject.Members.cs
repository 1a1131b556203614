using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Jurassic;
using Jurassic.Library;

// io.net.ping.sendAsync(host): resolves with { status, roundtripTime } (status "Success" when the host answered).
internal sealed partial class PingObject
{
    private object Send(object thisObject, object[] arguments)
    {
        var request = new PingRequest { Host = TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : Undefined.Value), Owner = this };
        return runtime.CreatePromise(request.SendAsync, reply =>
        {
            ObjectInstance result = Engine.Object.Construct();
            result["status"] = reply.Status.ToString();
            result["roundtripTime"] = (double)reply.RoundtripTime;
            return result;
        });
    }

    private sealed partial class PingRequest
    {
        public Task<PingReply> SendAsync()
        {
            var machine = new PingAsyncStateMachine { Context = this, Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<PingReply>.Create(), State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
    }
}
