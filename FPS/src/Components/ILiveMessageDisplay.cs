using Microsoft.Xna.Framework;

namespace FPS.Components
{
    /// <summary>
    /// Shows a network event message on screen; registered as a game service by the component that
    /// draws the messages.
    /// </summary>
    public interface ILiveMessageDisplay
    {
        void ShowMessage(string message, Color color, params object[] parameters);
    }
}
