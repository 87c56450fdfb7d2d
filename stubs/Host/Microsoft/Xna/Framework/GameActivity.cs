// Stands in for the static Game.Activity of MonoGame for Android (the activity that hosts the game),
// given to the desktop Game as a C# 14 static extension property.
namespace Microsoft.Xna.Framework
{
    public static class GameActivity
    {
        private static AndroidGameActivity activity;

        extension(Game)
        {
            public static AndroidGameActivity Activity
            {
                get => activity;
                set => activity = value;
            }
        }
    }
}
