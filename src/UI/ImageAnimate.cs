using System;
using System.Collections.Generic;
using System.Drawing;

namespace AddinImpl.UI
{
    /// <summary>
    /// The frames of the tray icon animation, from the first icon to the last.
    /// </summary>
    public class IconList : List<Icon>
    {
        /// <summary>
        /// Gets the frame one before the last. TrayIconAnimate runs the frames back and forth; when
        /// it turns at the last frame and steps back onto this one, it starts again at frame 0, so
        /// the animation loops from the first icon to the last instead of running backwards. 0
        /// (no reset) while there are fewer than three frames.
        /// </summary>
        public int ResetAnimationIndex
        {
            get { return Count > 2 ? Count - 2 : 0; }
        }
    }

    /// <summary>
    /// Builds animation frames by blending two icons.
    /// </summary>
    public static class ImageAnimate
    {
        /// <summary>
        /// Returns steps + 1 frames: <paramref name="from"/>, the blends between, and
        /// <paramref name="to"/>. A missing icon gives a list of the other one alone (or an empty
        /// list).
        /// </summary>
        /// <param name="from">The first frame.</param>
        /// <param name="to">The last frame; scaled to the size of the first.</param>
        /// <param name="steps">The number of steps from the first frame to the last.</param>
        public static IconList CreateIcons(Icon from, Icon to, int steps)
        {
            return _CreateIcons(from, to, steps);
        }

        private static IconList _CreateIcons(Icon from, Icon to, int steps)
        {
            IconList result = new IconList();
            if (from == null || to == null || steps < 1)
            {
                if (from != null) result.Add(from);
                if (to != null) result.Add(to);
                return result;
            }

            using (Bitmap fromBitmap = from.ToBitmap())
            using (Bitmap toBitmap = new Bitmap(to.ToBitmap(), fromBitmap.Size))
            {
                result.Add(from);
                for (int step = 1; step < steps; step++)
                {
                    result.Add(Blend(fromBitmap, toBitmap, (float)step / steps));
                }
                result.Add(to);
            }
            return result;
        }

        /// <summary>
        /// Mixes two bitmaps of the same size pixel by pixel; amount 0 gives the first, 1 the
        /// second.
        /// </summary>
        private static Icon Blend(Bitmap first, Bitmap second, float amount)
        {
            using (Bitmap frame = new Bitmap(first.Width, first.Height))
            {
                for (int x = 0; x < first.Width; x++)
                {
                    for (int y = 0; y < first.Height; y++)
                    {
                        Color a = first.GetPixel(x, y);
                        Color b = second.GetPixel(x, y);
                        frame.SetPixel(x, y, Color.FromArgb(
                            Mix(a.A, b.A, amount),
                            Mix(a.R, b.R, amount),
                            Mix(a.G, b.G, amount),
                            Mix(a.B, b.B, amount)));
                    }
                }
                return Icon.FromHandle(frame.GetHicon());
            }
        }

        private static int Mix(int a, int b, float amount)
        {
            return (int)Math.Round(a + (b - a) * amount);
        }
    }
}
