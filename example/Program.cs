using System;
using System.Drawing;
using CharacterImageMatching;

namespace Example
{
	public class Program
	{
		/// <summary>
		/// Example.exe PICTURE CHARS [FAMILY]: prints the characters read from PICTURE, dark on a
		/// light background, as the closest of CHARS drawn in FAMILY or the generic sans serif.
		/// </summary>
		public static void Main(string[] args)
		{
			Bitmap[] pieces = new Splitter(new BrightnessColorMatcher(0.5F, true)).Split(new Bitmap(args[0]));
			int height = 0;
			foreach (Bitmap piece in pieces)
			{
				if (piece.Height > height)
					height = piece.Height;
			}

			FontFamily fontFamily = args.Length > 2 ? new FontFamily(args[2]) : FontFamily.GenericSansSerif;
			Font font = CharacterImageMatcher.FindFontByHeight(fontFamily, FontStyle.Regular, height);
			CharacterImageMatcher matcher = new CharacterImageMatcher(args[1].ToCharArray(), font);
			foreach (Bitmap piece in pieces)
			{
				double matchRate;
				Console.Write(matcher.Recognise(piece, out matchRate));
			}
			Console.WriteLine();
		}
	}
}
