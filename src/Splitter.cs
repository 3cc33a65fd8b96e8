/*
 * Cuts images into character bitmaps using a ColorMatcher as the test for ink pixels. CutEdge
 * trims an image to the bounding box of its matching pixels, and Part copies the region.
 * SplitRemainColor and Split scan columns from left to right and treat each run of columns holding
 * a matching pixel as one character. Split first turns a copy black and white, then trims with
 * BlackColorSplitter. SameWidthSplit cuts fixed slices, and SameWidthCheck tests whether piece
 * widths are similar.
 */
using System.Collections;
using System.Drawing;

namespace CharacterImageMatching
{
	public class Splitter
	{
		/// <summary>
		/// Treats pure black as ink, which suits the black-and-white copy that Split produces.
		/// </summary>
		public static readonly Splitter BlackColorSplitter = new Splitter(SimpleColorMatcher.BlackColorMatcher);

		private readonly ColorMatcher colorMatcher;

		private int minWidth;

		private int maxWidth;

		public Splitter() : this(new SimpleColorMatcher())
		{
		}

		public Splitter(ColorMatcher colorMatcher)
		{
			this.colorMatcher = colorMatcher;
		}

		public ColorMatcher TextColorMatcher
		{
			get
			{
				return colorMatcher;
			}
		}

		public int MinWidth
		{
			get
			{
				return minWidth;
			}
			set
			{
				minWidth = value;
			}
		}

		public int MaxWidth
		{
			get
			{
				return maxWidth;
			}
			set
			{
				maxWidth = value;
			}
		}

		public Bitmap[] SameWidthSplit(Bitmap bm, int count)
		{
			Bitmap[] result = new Bitmap[count];
			int w = bm.Width, h = bm.Height;
			for (int i = 0; i < count; i++)
			{
				// Integer boundaries spread the remainder: w=10 and count=3 give lefts 0, 3 and 6
				// with widths 3, 3 and 4, covering each column once.
				int left = w * i / count;
				int width = w * (i + 1) / count - left;
				result[i] = new Bitmap(width, h);
				for (int j = width - 1; j >= 0; j--)
				{
					for (int k = 0; k < h; k++)
					{
						result[i].SetPixel(j, k, bm.GetPixel(j + left, k));
					}
				}
			}
			return result;
		}

		public bool SameWidthCheck(Bitmap[] bms)
		{
			if (bms.Length < 2)
				return true;

			int minWidth = int.MaxValue;
			int maxWidth = int.MinValue;

			foreach (Bitmap bm in bms)
			{
				if (bm.Width < minWidth)
					minWidth = bm.Width;
				if (bm.Width > maxWidth)
					maxWidth = bm.Width;
			}

			// Widths pass when the widest is at most 1.5 times the narrowest: 10 and 15 pass, 10
			// and 16 fail.
			return minWidth * 1.5 >= maxWidth;
		}

		/// <summary>
		/// A character is a run of columns containing a matching pixel. Each piece is trimmed with
		/// this matcher.
		/// </summary>
		public virtual Bitmap[] SplitRemainColor(Bitmap bm)
		{
			ArrayList list = new ArrayList();
			bool start = false;
			int maxHeight = bm.Height;
			int maxWidth = bm.Width;
			int tempStart = 0;
			for (int i = 0; i < maxWidth; i++)
			{
				bool foundNonWhite = false;
				for (int j = 0; j < maxHeight; j++)
				{
					if (colorMatcher.Matched(bm.GetPixel(i, j)))
					{
						foundNonWhite = true;
						break;
					}
				}
				if (foundNonWhite)
				{
					if (!start)
					{
						start = true;
						tempStart = i;
					}
				}
				else
				{
					// An empty column closes the run. The piece spans tempStart..i-1 at full
					// height, and CutEdge then trims its top and bottom.
					if (start)
					{
						start = false;
						Bitmap bm1 = Part(bm, tempStart, i - 1, 0, maxHeight - 1);
						list.Add(CutEdge(bm1));
						bm1.Dispose();
					}
				}
			}
			// A run that reaches the right edge is closed after the loop.
			if (start)
			{
				Bitmap bm1 = Part(bm, tempStart, maxWidth - 1, 0, maxHeight - 1);
				list.Add(CutEdge(bm1));
				bm1.Dispose();
			}

			return (Bitmap[])list.ToArray(typeof(Bitmap));
		}

		public virtual Bitmap[] Split(Bitmap bm)
		{
			// Works on a copy so the recolouring below leaves the caller's bitmap untouched. The
			// copy is disposed at the end.
			bm = new Bitmap(bm);
			ArrayList list = new ArrayList();
			bool start = false;
			int maxHeight = bm.Height;
			int maxWidth = bm.Width;
			int tempStart = 0;
			for (int i = 0; i < maxWidth; i++)
			{
				bool foundNonWhite = false;
				for (int j = 0; j < maxHeight; j++)
				{
					if (colorMatcher.Matched(bm.GetPixel(i, j)))
					{
						// There is no early break here, because every pixel of the column is
						// rewritten.
						bm.SetPixel(i, j, Color.Black);
						foundNonWhite = true;
					}
					else
					{
						bm.SetPixel(i, j, Color.White);
					}
				}
				if (foundNonWhite)
				{
					if (!start)
					{
						start = true;
						tempStart = i;
					}
				}
				else
				{
					if (start)
					{
						start = false;
						Bitmap bm1 = Part(bm, tempStart, i - 1, 0, maxHeight - 1);
						list.Add(BlackColorSplitter.CutEdge(bm1));
						bm1.Dispose();
					}
				}
			}
			if (start)
			{
				Bitmap bm1 = Part(bm, tempStart, maxWidth - 1, 0, maxHeight - 1);
				list.Add(BlackColorSplitter.CutEdge(bm1));
				bm1.Dispose();
			}
			bm.Dispose();
			return (Bitmap[])list.ToArray(typeof(Bitmap));
		}

		public static Bitmap Part(Bitmap bm, Rectangle rect)
		{
			// Rectangle Right and Bottom are exclusive while Part's bounds are inclusive, hence
			// the -1.
			return Part(bm, rect.Left, rect.Right - 1, rect.Top, rect.Bottom - 1);
		}

		/// <summary>
		/// 取得子图像
		/// </summary>
		public static Bitmap Part(Bitmap bm, int left, int right, int top, int bottom)
		{
			// Bounds are inclusive, so left 2 and right 5 give width 4. The caller owns the new
			// bitmap.
			Bitmap result = new Bitmap(right - left + 1, bottom - top + 1);
			for (int i = result.Width - 1; i >= 0; i--)
			{
				for (int j = result.Height - 1; j >= 0; j--)
				{
					result.SetPixel(i, j, bm.GetPixel(i + left, j + top));
				}
			}
			return result;
		}

		/// <summary>
		/// Moves each side inward to the first column or row holding a match. Ink only at
		/// (3,4)-(5,6) in a 10x10 image yields Part(3,5,4,6), a 3x3 bitmap. Returns null when
		/// nothing matches.
		/// </summary>
		public Bitmap CutEdge(Bitmap bm)
		{
			int height = bm.Height;
			int width = bm.Width;
			int left = -1;
			int right = width;
			int top = -1;
			int bottom = height;
			bool found = false;
			// The pre-increment from -1 makes column 0 the first one tested, and left stops on the
			// first inked column.
			while (!found && ++left < width)
			{
				for (int i = 0; i < height; i++)
				{
					if (colorMatcher.Matched(bm.GetPixel(left, i)))
					{
						found = true;
						break;
					}
				}
			}

			if (!found)
				return null;

			found = false;
			while (!found && --right >= 0)
			{
				for (int i = 0; i < height; i++)
				{
					if (colorMatcher.Matched(bm.GetPixel(right, i)))
					{
						found = true;
						break;
					}
				}
			}

			if (!found)
				return null;

			found = false;
			while (!found && ++top < height)
			{
				for (int i = 0; i < width; i++)
				{
					if (colorMatcher.Matched(bm.GetPixel(i, top)))
					{
						found = true;
						break;
					}
				}
			}

			if (!found)
				return null;

			found = false;
			while (!found && --bottom >= 0)
			{
				for (int i = 0; i < width; i++)
				{
					if (colorMatcher.Matched(bm.GetPixel(i, bottom)))
					{
						found = true;
						break;
					}
				}
			}

			if (!found)
				return null;

			return Part(bm, left, right, top, bottom);
		}
	}
}
