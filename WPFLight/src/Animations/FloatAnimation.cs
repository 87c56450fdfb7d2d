namespace WPFLight.Animations
{
    using System;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A value that, after Begin, runs linearly from From to To over Duration and then holds To.
    /// Progress is taken from the total game time, so several updates in one frame do no harm.
    /// </summary>
    public class FloatAnimation : GameComponent
    {
        private TimeSpan? start;
        private bool begun, running;
        private float value;

        public FloatAnimation(Game game, float from, float to, TimeSpan duration, bool begin = false)
            : base(game)
        {
            From = from;
            To = to;
            Duration = duration;
            if (begin)
                Begin();
        }

        public float From { get; set; }

        public float To { get; set; }

        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Starts again from From; the start time is taken at the next update.
        /// </summary>
        public void Begin()
        {
            begun = running = true;
            start = null;
            value = From;
            Storyboard.Add(this);
        }

        public float GetCurrentValue() => begun ? value : From;

        internal bool IsRunning => running;

        public override void Update(GameTime gameTime)
        {
            if (!running)
                return;
            start ??= gameTime.TotalGameTime;
            double progress = Duration > TimeSpan.Zero ? (gameTime.TotalGameTime - start.Value).TotalSeconds / Duration.TotalSeconds : 1;
            if (progress >= 1)
            {
                value = To;
                running = false;
            }
            else
                value = From + (To - From) * (float)progress;
        }
    }
}
