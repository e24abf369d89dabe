/*
 * Getters and setters for the client's width, height, FPS cap and fullscreen flag. Each setter
 * returns a bool, and clientPath is optional and defaults to null.
 */
namespace TalroRio.Horizon.Domain.Interfaces;

public interface IGameSetupService
{
    int GetWidth(string clientPath = null);
    int GetHeight(string clientPath = null);
    int GetFpsCap(string clientPath = null);
    bool GetFullscreen(string clientPath = null);
    bool SetWidth(int width, string clientPath = null);
    bool SetHeight(int height, string clientPath = null);
    bool SetFpsCap(int fps, string clientPath = null);
    bool SetFullscreen(bool fullscreen, string clientPath = null);
}
