/*
 * Unit tests for the Splitter: splitting a line into pieces, cutting pieces of equal width,
 * trimming edges and cropping. The pictures are drawn as text rows, and the results are compared
 * with text rows after conversion back with Text. A splitter built with a colour matcher treats
 * only the matched colour as foreground.
 */
using System.Drawing;
using Xunit;
using static CharacterImageMatching.Tests.Pictures;

namespace CharacterImageMatching.Tests
{
	public class SplitterTests
	{
		/// <summary>
		/// The red pixels form two groups, columns 0 to 1 and 5 to 6; the blue pixel and the empty
		/// bottom row are not red, so they are not foreground.
		/// </summary>
		private static readonly Bitmap Line = Draw(
			"r.b..rr",
			"rr...r.",
			".......");

		[Fact]
		public void SplitGivesTrimmedPieces()
		{
			Splitter splitter = new Splitter(new SimpleColorMatcher(Color.Red));
			Bitmap[] pieces = splitter.Split(Line);
			Assert.Equal(2, pieces.Length);
			// Split returns black-on-white masks of the pieces, each trimmed to its red pixels.
			Assert.Equal(new[] { "#.", "##" }, Text(pieces[0]));
			Assert.Equal(new[] { "##", "#." }, Text(pieces[1]));

			// SplitRemainColor gives the same pieces but keeps their original colours.
			pieces = splitter.SplitRemainColor(Line);
			Assert.Equal(2, pieces.Length);
			Assert.Equal(new[] { "r.", "rr" }, Text(pieces[0]));
			Assert.Equal(new[] { "rr", "r." }, Text(pieces[1]));
		}

		[Fact]
		public void SameWidthSplitCutsNearlyEqualStrips()
		{
			Splitter splitter = new Splitter();
			// Width 10 in 3 pieces gives widths 3, 3 and 4; the last piece takes the remainder,
			// and pieces are not trimmed.
			Bitmap[] pieces = splitter.SameWidthSplit(Draw("#.##.#..##"), 3);
			Assert.Equal(new[] { "#.#" }, Text(pieces[0]));
			Assert.Equal(new[] { "#.#" }, Text(pieces[1]));
			Assert.Equal(new[] { "..##" }, Text(pieces[2]));
			Assert.True(splitter.SameWidthCheck(pieces));
			// Widths 3, 3 and 4 pass the check, while widths 2 and 4 fail it.
			Assert.False(splitter.SameWidthCheck(new[] { new Bitmap(2, 1), new Bitmap(4, 1) }));
		}

		[Fact]
		public void CutEdgeAndPartCrop()
		{
			Bitmap bm = Draw(
				".....",
				"..#..",
				".#.r.",
				".....");
			// Trimming keeps the bounding box of the black pixels only, so the red pixel is cut
			// away.
			Assert.Equal(new[] { ".#", "#." }, Text(Splitter.BlackColorSplitter.CutEdge(bm)));
			// The arguments are expected to select columns 1 to 3 and row 2, with both ends
			// included.
			Assert.Equal(new[] { "#.r" }, Text(Splitter.Part(bm, 1, 3, 2, 2)));
			// With no black pixel there is nothing to keep, so null is returned.
			Assert.Null(Splitter.BlackColorSplitter.CutEdge(Draw("r.")));
		}

		[Fact]
		public void PartTakesTheRectangleItCovers()
		{
			Bitmap bm = Draw(
				".#..",
				"#r..",
				"....");
			// Rectangle(1, 1, 2, 1) covers row 1, columns 1 and 2.
			Assert.Equal(new[] { "r." }, Text(Splitter.Part(bm, new Rectangle(1, 1, 2, 1))));
			Assert.Equal(Text(bm), Text(Splitter.Part(bm, new Rectangle(0, 0, 4, 3))));
		}
	}
}
