/*
 * Offers a static Install hook that takes a Game and does nothing with it.
 */
using Microsoft.Xna.Framework;

namespace RalriTor.Data
{
    internal static class QuitGuard
    {
        public static void Install(Game game)
        {
        }
    }
}
