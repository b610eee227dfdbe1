// Stand-in for MonoGame's mouse input: the pointer's position in the game window's client area.
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public static class Mouse
    {
        internal static Control Window;

        public static MouseState GetState()
        {
            var position = Window?.PointToClient(Control.MousePosition) ?? Control.MousePosition;
            return new MouseState(new Point(position.X, position.Y));
        }
    }

    public record struct MouseState(Point Position);
}
