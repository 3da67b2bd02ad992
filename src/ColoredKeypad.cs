/*
 * Renders keypad input as rich text, turning the letters r, g, b and y into coloured squares and
 * padding the unused slots with dots.
 */
using System.Text;

public class ColoredKeypad : Keypad
{
	protected override string GetVisualText(string input)
	{
		var leftoverLength = MaxDigits - input.Length;
		// Capacity is only a size hint for the builder.
		var builder = new StringBuilder((MaxDigits + 2) * 24);

		builder.Append("<color=white>[");

		foreach(char letter in input)
		{
			switch(letter)
			{
				case 'r':
					builder.Append("<color=red>■</color>");
					// continue moves on to the next letter, so the raw letter append below is
					// skipped.
					continue;
				case 'g':
					builder.Append("<color=green>■</color>");
					continue;
				case 'b':
					builder.Append("<color=#009EFF>■</color>");
					continue;
				case 'y':
					builder.Append("<color=yellow>■</color>");
					continue;
			}

			builder.Append(letter);
		}


		// Example: input "rg" with MaxDigits 4 gives two squares then two dots; longer input gives
		// a negative count and no padding.
		for (int i = 0; i < leftoverLength; i++)
		{
			builder.Append('●');
		}

		builder.Append("]</color>");
		return builder.ToString();
	}
}
