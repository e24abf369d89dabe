/*
 * Contract to load and save a GameExecutablesConfig and to test whether a process name is known.
 */
using TalroRio.Horizon.Domain.ClientModels;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces.Launcher
{
    public interface IGameExecutablesConfigService
    {
        GameExecutablesConfig Config { get; }
        Task LoadAsync();
        Task SaveAsync();
        bool IsKnownExecutable(string processName);
    }
}
