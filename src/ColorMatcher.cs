/*
 * Tests pixels against a colour rule and converts bitmaps to and from true/false masks.
 * ColorMatcher applies the abstract Matched test to every pixel, giving a mask indexed [x, y], and
 * GetBitmapFromBools draws such a mask back as black on white. Subclasses match by a brightness
 * threshold, by a hue window, or by exact RGB equality. BlackWhite thresholds a bitmap in place
 * without using any matcher.
 */
using System;
using System.Drawing;

namespace CharacterImageMatching
{
	public abstract class ColorMatcher
	{
		public bool[,] GetMatchingBools(Bitmap bm)
		{
			int w = bm.Width;
			int h = bm.Height;
			bool[,] result = new Boolean[w, h];
			for (int i = 0; i < w; i++)
			{
				for (int j = 0; j < h; j++)
				{
					result[i, j] = Matched(bm.GetPixel(i, j));
				}
			}
			return result;
		}

		public static Bitmap GetBitmapFromBools(bool[,] bools)
		{
			int w = bools.GetLength(0);
			int h = bools.GetLength(1);
			Bitmap result = new Bitmap(w, h);
			for (int i = 0; i < w; i++)
			{
				for (int j = 0; j < h; j++)
				{
					// True becomes black, so a mask from GetMatchingBools renders matched pixels
					// black.
					result.SetPixel(i, j, bools[i, j] ? Color.Black : Color.White);
				}
			}
			return result;
		}

		public static void BlackWhite(Bitmap bm)
		{
			BlackWhite(bm, 0.50F);
		}

		public static void BlackWhite(Bitmap bm, float brightness)
		{
			for (int i = 0; i < bm.Width; i++)
			{
				for (int j = 0; j < bm.Height; j++)
				{
					// The test is strictly greater, so a pixel exactly at the threshold becomes
					// black.
					bm.SetPixel(i, j, bm.GetPixel(i, j).GetBrightness() > brightness ? Color.White : Color.Black);
				}
			}
		}

		public abstract bool Matched(Color color);
	}

	public class BrightnessColorMatcher : ColorMatcher
	{
		public readonly float Brightness;
		public readonly bool DarkMatch;

		public BrightnessColorMatcher(float brightness, bool darkMatch)
		{
			this.Brightness = brightness;
			this.DarkMatch = darkMatch;
		}

		public override bool Matched(Color color)
		{
			// The comparison binds tighter than ^, so DarkMatch flips the result: with threshold
			// 0.5 and brightness 0.3, false ^ true gives a match.
			return color.GetBrightness() >= Brightness ^ DarkMatch;
		}
	}

	public class HueMatcher : ColorMatcher
	{
		private readonly float hleft, hright;

		/// <summary>
		/// Accepts hues within delta of hue, in degrees. A window that dips below 0 is shifted up
		/// by 360, and hues below the window are lifted by 360 before testing. For example, hue 10
		/// with delta 20 gives 350..390, which matches 350 and also 5, tested as 365.
		/// </summary>
		public HueMatcher(float hue, float delta)
		{
			if (delta < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			hleft = hue - delta;
			hright = hue + delta;
			if (hleft < 0)
			{
				hleft += 360;
				hright += 360;
			}
		}

		public override bool Matched(Color color)
		{
			float h = color.GetHue();
			// Wrapping past 360 also works: hue 350 with delta 20 gives 330..370, and hue 5 is
			// tested as 365, so it matches.
			if (h < hleft)
				h += 360;
			return hleft <= h && h <= hright;
		}
	}

	public class SimpleColorMatcher : ColorMatcher
	{
		/// <summary>
		/// Shared matcher for pure black RGB, whatever the alpha.
		/// </summary>
		public static readonly ColorMatcher BlackColorMatcher = new SimpleColorMatcher();

		private bool isBgColor;
		private Color color;

		public SimpleColorMatcher() : this(Color.Black, false)
		{
		}

		public SimpleColorMatcher(Color color) : this(color, false)
		{
		}

		public SimpleColorMatcher(Color color, bool isBgColor)
		{
			this.color = color;
			this.isBgColor = isBgColor;
		}

		public override bool Matched(Color color)
		{
			// Masking with 0xFFFFFF drops alpha so only RGB is compared, and isBgColor inverts the
			// result to accept every colour except the given one.
			return ((this.color.ToArgb() & 0xFFFFFF) == (color.ToArgb() & 0xFFFFFF)) ^ isBgColor;
		}
	}
}
