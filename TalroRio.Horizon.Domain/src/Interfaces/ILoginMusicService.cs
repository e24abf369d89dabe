/*
 * Gets and sets the login music volume, with an optional client path.
 */
namespace TalroRio.Horizon.Domain.Interfaces;

public interface ILoginMusicService
{
    int GetVolume(string clientPath = null);
    bool SetVolume(int volume, string clientPath = null);
}
