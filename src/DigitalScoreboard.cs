/*
 * Shows an integer as one digit per panel, left-padded with zeros.
 */
using Mirror;
using UnityEngine;

public class DigitalScoreboard : MonoBehaviour
{
	[SerializeField]
	private AdPanel[] panels;

	public void Visualize(int value)
	{
		// Example: 42 on three panels becomes 042.
		string valueString = value.ToString().PadLeft(panels.Length, '0');

		for (int i = 0; i < valueString.Length; i++)
		{
			int number = valueString[i] - '0';

			panels[i].SetAdIndexAndUpdate(number);
		}
	}
}
