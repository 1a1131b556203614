using System.Threading.Tasks;

namespace Codabix
{
    public interface ICodabixNodeAsyncCommand : ICodabixNodeCommand
    {
        Task ExecuteAsync(CodabixNodeCommandContext context);
    }
}
