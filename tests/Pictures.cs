using System.Drawing;

namespace CharacterImageMatching.Tests
{
	/// <summary>
	/// Few-pixel pictures written as rows of text: '#' black, '.' white, 'r' red, 'b' blue,
	/// 'd' dark grey and 'l' light grey.
	/// </summary>
	public static class Pictures
	{
		private const string Keys = "#.rbdl";

		private static readonly Color[] Colors = new Color[]
		{
			Color.FromArgb(0, 0, 0),
			Color.FromArgb(255, 255, 255),
			Color.FromArgb(255, 0, 0),
			Color.FromArgb(0, 0, 255),
			Color.FromArgb(100, 100, 100),
			Color.FromArgb(200, 200, 200)
		};

		public static Bitmap Draw(params string[] rows)
		{
			Bitmap bm = new Bitmap(rows[0].Length, rows.Length);
			for (int j = 0; j < rows.Length; j++)
			{
				for (int i = 0; i < rows[j].Length; i++)
				{
					bm.SetPixel(i, j, Colors[Keys.IndexOf(rows[j][i])]);
				}
			}
			return bm;
		}

		public static string[] Text(Bitmap bm)
		{
			string[] rows = new string[bm.Height];
			for (int j = 0; j < bm.Height; j++)
			{
				for (int i = 0; i < bm.Width; i++)
				{
					int k = System.Array.IndexOf(Colors, Color.FromArgb(bm.GetPixel(i, j).ToArgb()));
					rows[j] += k < 0 ? '?' : Keys[k];
				}
			}
			return rows;
		}
	}
}
