/*
 * Recognises character images by template comparison. ImageMatcher keeps labelled sample bitmaps
 * that are added directly, loaded from per-character folders, or rendered from installed fonts and
 * trimmed by its Splitter. Its Recognise compares a query with samples of similar area and mean
 * brightness, and returns the label with the lowest mean pixel difference. CharacterImageMatcher
 * renders each character once in one font and returns the character whose template agrees with the
 * query on the largest share of pixels. Both centre the smaller image over the larger and compare
 * only the overlap.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CharacterImageMatching
{
	public class ImageMatcher
	{
		private Splitter splitter;

		/// <summary>
		/// Holds boxed Sample structs, which Recognise copies into a typed array on each call.
		/// </summary>
		private readonly ArrayList samples = new ArrayList();

		public ImageMatcher(Splitter splitter)
		{
			this.splitter = splitter;
		}

		public void AddSamples(Sample[] samples)
		{
			this.samples.AddRange(samples);
		}

		public void AddSample(Sample sample)
		{
			this.samples.Add(sample);
		}

		public void LoadFiles(string dir, char[] chs)
		{
			foreach (char ch in chs)
			{
				// The character is appended directly to dir, so dir must end with a separator:
				// "data/" and 'A' give "data/A/".
				string[] files = Directory.GetFiles(dir + ch + Path.DirectorySeparatorChar, "*.bmp");
				foreach (string file in files)
				{
					this.AddSample(new Sample(ch, new Bitmap(file)));
				}
			}
		}

		public void CreateFiles(string dir, char[] chs, int minSize, int maxSize)
		{
			Brush STRING_COLOR = new SolidBrush(Color.Black);
			foreach (FontFamily fontFamily in FontFamily.Families)
			{
				FontStyle[] fontStyles = new FontStyle[]
				{
					FontStyle.Regular,
					FontStyle.Bold
				};

				foreach (FontStyle fontStyle in fontStyles)
				{
					for (int j = minSize; j <= maxSize; j++)
					{
						// The canvas is 1.5 times the pixel size, so size 20 gives a 30x30 canvas
						// with the glyph drawn at the origin.
						int MAX = j * 3 / 2;
						using (Bitmap bitmap = new Bitmap(MAX, MAX))
						using (Graphics g = Graphics.FromImage(bitmap))
						{
							Font font;
							try
							{
								font = new Font(fontFamily, j, fontStyle, GraphicsUnit.Pixel);
							}
							catch
							{
								// If the font cannot be created, the remaining sizes of this style
								// are skipped.
								break;
							}
							foreach (char c in chs)
							{
								g.Clear(Color.White);
								g.DrawString(c + "", font, STRING_COLOR, 0, 0);

								Bitmap bm = splitter.CutEdge(bitmap);
								// CutEdge returns null when no pixel matches, such as for a blank
								// glyph, and then nothing is saved.
								if (bm != null)
								{
									// Saves to the per-character folder, which is not created
									// here, with a name built as family-style.size.bmp.
									bm.Save(dir + c + Path.DirectorySeparatorChar + fontFamily.Name + "-" + fontStyle.ToString("g") + "." + j + ".bmp", ImageFormat.Bmp);
									bm.Dispose();
								}
							}
							font.Dispose();
						}
					}
				}
			}
			STRING_COLOR.Dispose();
		}

		/// <summary>
		/// Per-pixel distance that Recognise sums and then divides by the overlap area. The default
		/// is 0 for equal colours and 1 otherwise.
		/// </summary>
		protected virtual double Dif(Color c1, Color c2)
		{
			return c1 == c2 ? 0 : 1;
		}

		public object Recognise(Bitmap bm, out double difRate)
		{
			object matchedLabel = null;
			difRate = Double.MaxValue;

			int w = bm.Width;
			int h = bm.Height;
			// The query is wrapped in a Sample only to compute its area and mean brightness.
			Sample bmSample = new Sample(null, bm);

			Sample[] temp = (Sample[])samples.ToArray(typeof(Sample));
			// The closest samples come first, and only a strictly lower rate replaces the match,
			// so ties go to the sample sorted earlier.
			Array.Sort(temp, new SampleComparer(bmSample));

			foreach (Sample s in temp)
			{
				// Area must lie strictly within 75% to 125% and brightness within 0.05: a query
				// area of 100 accepts 80 but not 75. If no sample passes, the result is null and
				// difRate stays MaxValue.
				if (s.Size < bmSample.Size * 5 / 4 && s.Size > bmSample.Size * 3 / 4 && s.Brightness < bmSample.Brightness + 0.05f && s.Brightness > bmSample.Brightness - 0.05f)
				{
					Bitmap bitmap = s.SampleBitmap;
					int w2 = bitmap.Width;
					int h2 = bitmap.Height;
					double crtRate = 0;

					int left1, top1, left2, right2, top2, bottom2;
					// The narrower image is centred in the wider one. For w=10 and w2=14, left2=2
					// and right2=12, so sample columns 2..11 meet query columns 0..9, and w2
					// becomes the overlap width.
					if (w <= w2)
					{
						left1 = 0;
						left2 = (w2 - w) / 2;
						right2 = left2 + w;
						w2 = w;
					}
					else
					{
						left1 = (w - w2) / 2;
						right2 = w2;
						left2 = 0;
					}

					if (h <= h2)
					{
						top1 = 0;
						top2 = (h2 - h) / 2;
						bottom2 = top2 + h;
						h2 = h;
					}
					else
					{
						top1 = (h - h2) / 2;
						bottom2 = h2;
						top2 = 0;
					}

					for (int i1 = left1, i2 = left2; i2 < right2; i1++, i2++)
					{
						for (int j1 = top1, j2 = top2; j2 < bottom2; j1++, j2++)
						{
							crtRate += Dif(
								bm.GetPixel(i1, j1), bitmap.GetPixel(i2, j2)
								);
						}
					}

					// w2 and h2 now hold the overlap size, so with the default Dif the rate is the
					// mismatching fraction, from 0 to 1.
					crtRate /= w2 * h2;

					if (crtRate < difRate)
					{
						difRate = crtRate;
						matchedLabel = s.Label;
					}
				}
			}

			return matchedLabel;
		}

		public struct Sample
		{
			private static int maxh = 0;
			private static int maxw = 0;

			public readonly object Label;
			public readonly int Size;
			public readonly float Brightness;
			public readonly Bitmap SampleBitmap;

			public Sample(object label, Bitmap bm)
			{
				Label = label;
				SampleBitmap = bm;
				Brightness = 0;
				if (maxw < bm.Width)
					maxw = bm.Width;
				if (maxh < bm.Height)
					maxh = bm.Height;
				for (int i = bm.Width - 1; i >= 0; i--)
				{
					for (int j = bm.Height - 1; j >= 0; j--)
					{
						// Sums HSL brightness over every pixel, and the division below turns it
						// into a mean from 0 to 1.
						Brightness += bm.GetPixel(i, j).GetBrightness();
					}
				}
				Size = bm.Width * bm.Height;
				Brightness /= Size;
			}
		}

		public class SampleComparer : IComparer
		{
			private readonly Sample sample;

			public SampleComparer(Sample sample)
			{
				this.sample = sample;
			}

			#region IComparer 成员

			public int Compare(object x, object y)
			{
				Sample s1 = (Sample)x;
				Sample s2 = (Sample)y;

				// The key is |Δbrightness|·(1+|Δarea|). For a query of 0.5 and area 100, a sample
				// of 0.5 and area 300 scores 0 and sorts before one of 0.52 and area 100, which
				// scores 0.02.
				return (Math.Abs(s1.Brightness - sample.Brightness) * (1 + Math.Abs(s1.Size - sample.Size))).CompareTo(
					Math.Abs(s2.Brightness - sample.Brightness) * (1 + Math.Abs(s2.Size - sample.Size)));
			}

			#endregion
		}
	}

	public class CharacterImageMatcher
	{
		public readonly float AvgHeight;

		private readonly char[] chs;

		private readonly Bitmap[] bms;

		private readonly Font font;

		public static Font FindFontByHeight(FontFamily fontFamily, FontStyle fs, float height)
		{
			Font result = null;
			Bitmap bitmap = new Bitmap(100, 100);
			Graphics g = Graphics.FromImage(bitmap);
			Brush brush = new SolidBrush(Color.Black);

			Splitter splitter = new Splitter();
			// Converts the wanted ink height to a first size guess using em height over ascent,
			// then bisects between that and double it.
			float min = height * fontFamily.GetEmHeight(fs) / fontFamily.GetCellAscent(fs);
			float max = 2 * min;

			do
			{
				// Only the font from the last iteration survives and is returned to the caller.
				if (result != null)
					result.Dispose();
				g.Clear(Color.White);
				float mid = (min + max) / 2;
				g.DrawString("0", result = new Font(fontFamily, mid, fs, GraphicsUnit.Pixel), brush, 0, 0);

				Bitmap bm2 = splitter.CutEdge(bitmap);
				int bm2Height = bm2.Height;
				bm2.Dispose();
				// height is a float, so the loop exits early only on an exact integer match;
				// otherwise it stops when the interval drops below 0.1.
				if (bm2Height == height)
					break;
				if (bm2Height > height)
				{
					max = mid;
				}
				else
				{
					min = mid;
				}
			}
			while (max - min > 0.1F);
			g.Dispose();
			brush.Dispose();
			bitmap.Dispose();
			return result;
		}

		public CharacterImageMatcher(char[] chs, Font font)
		{
			// At least one character is needed because Recognise starts from chs[0].
			if (chs.Length == 0)
				throw new Exception();
			this.chs = chs;
			this.font = font;
			Bitmap bitmap = new Bitmap(100, 100);
			bms = new Bitmap[chs.Length];
			Graphics g = Graphics.FromImage(bitmap);
			Splitter splitter = new Splitter();
			Brush brush = new SolidBrush(Color.Black);
			AvgHeight = 0;
			for (int t = 0; t < chs.Length; t++)
			{
				g.Clear(Color.White);
				g.DrawString(new string(chs[t], 1), font, brush, 0, 0);

				// Each template is trimmed to its ink, so AvgHeight is the mean glyph ink height
				// in pixels.
				bms[t] = splitter.CutEdge(bitmap);
				AvgHeight += bms[t].Height;
			}
			AvgHeight /= bms.Length;
			g.Dispose();
			brush.Dispose();
			bitmap.Dispose();
		}

		public Font Font
		{
			get
			{
				return font;
			}
		}

		public char Recognise(Bitmap bm, out double matchRate)
		{
			char matchedCh = chs[0];

			int w = bm.Width;
			int h = bm.Height;
			// Templates are skipped unless each dimension is within 2/3 to 3/2 of the query's: a
			// 12x18 query allows widths 8..18 and heights 12..27. If none passes, the result is
			// chs[0] with matchRate 0.
			int minWidth = w * 2 / 3;
			int maxWidth = w * 3 / 2;
			int minHeight = h * 2 / 3;
			int maxHeight = h * 3 / 2;

			matchRate = 0;

			for (int m = 0; m < chs.Length; m++)
			{
				Bitmap template = bms[m];
				int w2 = template.Width;
				int h2 = template.Height;
				if (w2 < minWidth || w2 > maxWidth || h2 < minHeight || h2 > maxHeight)
					continue;
				double crtMatchRate = 0;

				int left1, top1, left2, right2, top2, bottom2;
				if (w <= w2)
				{
					left1 = 0;
					left2 = (w2 - w) / 2;
					right2 = left2 + w;
					w2 = w;
				}
				else
				{
					left1 = (w - w2) / 2;
					right2 = w2;
					left2 = 0;
				}

				if (h <= h2)
				{
					top1 = 0;
					top2 = (h2 - h) / 2;
					bottom2 = top2 + h;
					h2 = h;
				}
				else
				{
					top1 = (h - h2) / 2;
					bottom2 = h2;
					top2 = 0;
				}

				for (int i1 = left1, i2 = left2; i2 < right2; i1++, i2++)
				{
					for (int j1 = top1, j2 = top2; j2 < bottom2; j1++, j2++)
					{
						// A pixel counts only when the two colours are equal.
						if (bm.GetPixel(i1, j1) == template.GetPixel(i2, j2))
						{
							crtMatchRate++;
						}
					}
				}

				crtMatchRate /= w2 * h2;

				if (crtMatchRate > matchRate)
				{
					matchRate = crtMatchRate;
					matchedCh = chs[m];
				}
			}

			return matchedCh;
		}
	}
}
