/*
 * Tests for sample-based recognition and for recognition by rendered font characters. Small
 * samples are drawn from text rows, while font tests render strings black on white and trim or
 * split them with a Splitter. The file test writes samples into a temporary folder tree and loads
 * them back before recognising, then deletes the folder. Several tests need the DejaVu Sans font
 * to be installed.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
using static CharacterImageMatching.Tests.Pictures;

namespace CharacterImageMatching.Tests
{
	public class ImageMatcherTests
	{
		/// <summary>
		/// Draws text in black on a white background with its top left corner at the origin,
		/// clipped to the given size.
		/// </summary>
		private static Bitmap Render(string text, Font font, int w, int h)
		{
			Bitmap bm = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(bm))
			{
				g.Clear(Color.White);
				g.DrawString(text, font, Brushes.Black, 0, 0);
			}
			return bm;
		}

		[Fact]
		public void RecogniseCentresTheNarrowerPicture()
		{
			ImageMatcher matcher = new ImageMatcher(new Splitter());
			matcher.AddSamples(new[] { new ImageMatcher.Sample('L', Draw("#.#.", "#.#.")) });
			matcher.AddSample(new ImageMatcher.Sample('C', Draw(".#.#", ".#.#")));
			double difRate;
			// Both samples have the same number of black pixels, but the 2-wide picture is
			// expected to give an exact match with 'C' and a difRate of 0.
			Assert.Equal('C', matcher.Recognise(Draw("#.", "#.", "#.", "#."), out difRate));
			Assert.Equal(0, difRate);
		}

		[Fact]
		public void RecogniseWithoutCloseSampleGivesNull()
		{
			ImageMatcher matcher = new ImageMatcher(new Splitter());
			matcher.AddSample(new ImageMatcher.Sample('A', Draw("#.", "#.")));
			double difRate;
			Assert.Null(matcher.Recognise(Draw("#.", "#.", "#."), out difRate));
			// When no sample is close enough, the result is null and difRate is left at
			// Double.MaxValue.
			Assert.Equal(Double.MaxValue, difRate);
			Assert.Null(matcher.Recognise(Draw("##", "#."), out difRate));
		}

		[Fact]
		public void CreatedFilesLoadAsSamples()
		{
			// The trailing separator is needed because the sub-folder paths below are made by
			// string concatenation.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir + "A");
			Directory.CreateDirectory(dir + "B");
			try
			{
				ImageMatcher matcher = new ImageMatcher(new Splitter());
				// The sub-folders for the characters are created before this call, which is
				// expected to write a file for each into them.
				matcher.CreateFiles(dir, new[] { 'A', 'B' }, 12, 12);
				Bitmap saved = new Bitmap(Path.Combine(dir, "B", "DejaVu Sans-Regular.12.bmp"));
				// A saved sample is expected to be trimmed already, so cutting its edges leaves
				// its size unchanged.
				Assert.Equal(saved.Size, new Splitter().CutEdge(saved).Size);
				Assert.NotEmpty(Directory.GetFiles(dir + "A", "*.bmp"));

				matcher.LoadFiles(dir, new[] { 'A', 'B' });
				// The piece is rendered at pixel size 12, which matches the size of the saved
				// samples, and trimmed the same way they are.
				Bitmap piece = new Splitter().CutEdge(Render("B", new Font("DejaVu Sans", 12, FontStyle.Regular, GraphicsUnit.Pixel), 18, 18));
				double difRate;
				Assert.Equal('B', matcher.Recognise(piece, out difRate));
				saved.Dispose();
			}
			finally
			{
				// Deletes the folder with its contents even when an assertion fails.
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void FindFontByHeightGivesThatHeight()
		{
			Font font = CharacterImageMatcher.FindFontByHeight(new FontFamily("DejaVu Sans"), FontStyle.Regular, 20);
			// After trimming, the glyph "0" is expected to be exactly the requested 20 pixels
			// high.
			Assert.Equal(20, new Splitter().CutEdge(Render("0", font, 100, 100)).Height);
		}

		[Fact]
		public void CharacterImageMatcherReadsItsFont()
		{
			Font font = new Font("DejaVu Sans", 30, FontStyle.Regular, GraphicsUnit.Pixel);
			CharacterImageMatcher matcher = new CharacterImageMatcher("0123456789".ToCharArray(), font);
			string read = "";
			double matchRate;
			// The pieces are expected to come back in left to right order, so joining the
			// recognised characters gives the rendered string.
			foreach (Bitmap piece in new Splitter(new BrightnessColorMatcher(0.5F, true)).Split(Render("2907", font, 100, 40)))
			{
				read += matcher.Recognise(piece, out matchRate);
			}
			Assert.Equal("2907", read);
		}

		[Fact]
		public void CharacterImageMatcherWithoutFittingTemplate()
		{
			Font font = new Font("DejaVu Sans", 30, FontStyle.Regular, GraphicsUnit.Pixel);
			// An empty character set is expected to throw a plain Exception; Assert.Throws accepts
			// only that exact type.
			Assert.Throws<Exception>(() => new CharacterImageMatcher(new char[0], font));
			double matchRate;
			// For a one-pixel picture the first character, 'a', is expected, with a matchRate of
			// 0.
			Assert.Equal('a', new CharacterImageMatcher("ab".ToCharArray(), font).Recognise(Draw("#"), out matchRate));
			Assert.Equal(0, matchRate);
		}
	}
}
