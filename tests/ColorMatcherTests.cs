/*
 * Unit tests for the colour matchers, run on few-pixel pictures written as text. Each test builds
 * a picture with Draw, applies a matcher or BlackWhite, and compares the result with Text rows or
 * with single Matched calls. In the pictures, red and blue have brightness 0.5, dark grey about
 * 0.39 and light grey about 0.78, so these values sit on either side of the thresholds used.
 */
using System;
using System.Drawing;
using Xunit;
using static CharacterImageMatching.Tests.Pictures;

namespace CharacterImageMatching.Tests
{
	public class ColorMatcherTests
	{
		/// <summary>
		/// Converts the matcher's per-pixel bools back into a bitmap, so that '#' in the returned
		/// rows marks a matched pixel.
		/// </summary>
		private static string[] Mask(ColorMatcher matcher, Bitmap bm)
		{
			return Text(ColorMatcher.GetBitmapFromBools(matcher.GetMatchingBools(bm)));
		}

		[Fact]
		public void MatchersMaskTheirPixels()
		{
			Bitmap bm = Draw("#r", "b.");
			Assert.Equal(new[] { "#.", ".." }, Mask(SimpleColorMatcher.BlackColorMatcher, bm));
			// With the flag true, pixels darker than 0.6 match: black, red and blue, but not
			// white.
			Assert.Equal(new[] { "##", "#." }, Mask(new BrightnessColorMatcher(0.6F, true), bm));
			// Only blue has hue 240; black and red both have hue 0, well outside 240 plus or minus
			// 10.
			Assert.Equal(new[] { "..", "#." }, Mask(new HueMatcher(240, 10), bm));
		}

		[Fact]
		public void BlackWhiteSplitsAtTheThreshold()
		{
			Bitmap bm = Draw("drl");
			// With the default threshold, red at 0.5 still turns black and light grey turns white.
			ColorMatcher.BlackWhite(bm);
			Assert.Equal(new[] { "##." }, Text(bm));

			bm = Draw("drl");
			ColorMatcher.BlackWhite(bm, 0.45F);
			Assert.Equal(new[] { "#.." }, Text(bm));
		}

		[Fact]
		public void BrightnessAtTheThresholdIsLight()
		{
			Color red = Color.FromArgb(255, 0, 0);
			Assert.True(new BrightnessColorMatcher(0.5F, false).Matched(red));
			// Red is exactly at 0.5, so it counts as light: the matcher for light pixels takes it
			// and the matcher for dark pixels does not.
			Assert.False(new BrightnessColorMatcher(0.5F, true).Matched(red));
		}

		[Fact]
		public void HueWindowWrapsAroundZero()
		{
			HueMatcher matcher = new HueMatcher(10, 20);
			// The hue here is about 353, which is 17 from 10 across the wrap at 360, so it is
			// inside the window of 20.
			Assert.True(matcher.Matched(Color.FromArgb(255, 0, 30)));
			Assert.True(matcher.Matched(Color.FromArgb(255, 21, 0)));
			// Hue 40 is 30 away from 10, so it is outside.
			Assert.False(matcher.Matched(Color.FromArgb(255, 170, 0)));
			Assert.False(matcher.Matched(Color.FromArgb(255, 0, 128)));
			Assert.Throws<ArgumentOutOfRangeException>(() => new HueMatcher(10, -1));
		}

		[Fact]
		public void BackgroundColorMatchesEverythingElse()
		{
			SimpleColorMatcher matcher = new SimpleColorMatcher(Color.White, true);
			// The flag makes the matcher match everything except the given colour, and even a
			// fully transparent white is expected to count as that colour.
			Assert.False(matcher.Matched(Color.FromArgb(0, 255, 255, 255)));
			Assert.True(matcher.Matched(Color.FromArgb(255, 0, 0)));
		}
	}
}
