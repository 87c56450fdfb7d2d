/*
 * Keeps a static list of running FloatAnimation objects. Each UpdateActive call updates every one
 * of them once, then drops those that are no longer running.
 */
namespace WPFLight.Animations
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Drives the animations that have been begun and not finished.
    /// </summary>
    public static class Storyboard
    {
        private static readonly List<FloatAnimation> Active = new List<FloatAnimation>();

        internal static void Add(FloatAnimation animation)
        {
            // The check keeps an animation that is added twice from being updated twice per frame.
            if (!Active.Contains(animation))
                Active.Add(animation);
        }

        public static void UpdateActive(GameTime gameTime)
        {
            // Looping over a copy lets the list change during an Update without breaking the loop.
            foreach (var animation in Active.ToArray())
                animation.Update(gameTime);
            Active.RemoveAll(a => !a.IsRunning);
        }
    }
}
