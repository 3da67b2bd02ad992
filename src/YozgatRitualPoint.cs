/*
 * A ritual pad that plays a start effect when first occupied and a chosen effect on request, then
 * clears both and plays an end effect when vacated. Each transition method returns whether the
 * occupied state actually changed.
 */
using UnityEngine;

public class YozgatRitualPoint : MonoBehaviour
{
	[SerializeField]
	private BoxCollider col;

	[SerializeField]
	private ParticleSystem start;

	[SerializeField]
	private ParticleSystem end;

	[SerializeField]
	private ParticleSystem chosen;

	private bool hasCharacter;

	public BoxCollider Collider => col;

	public bool OnCharacterGotOn()
	{
		bool flag = hasCharacter;
		if (!hasCharacter)
		{
			start.Play();
		}
		hasCharacter = true;
		return !flag;
	}

	public void OnChosen()
	{
		chosen.Play();
	}

	public bool OnNoCharacterLeft()
	{
		bool result = hasCharacter;
		if (hasCharacter)
		{
			chosen.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			start.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			end.Play();
		}
		hasCharacter = false;
		return result;
	}
}
