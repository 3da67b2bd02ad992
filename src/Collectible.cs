/*
 * A plushie pickup: Awake shows either the seasonal or the normal model, and Activate adds one to
 * the networked WorldServer collectible count.
 */
using Mirror;
using UnityEngine;

public class Collectible : MonoBehaviour, IActivatable
{
	[SerializeField]
	private GameObject plushieNormal;
	[SerializeField]
	private GameObject plushieChristmas;

	private void Awake()
	{
		if (ChristmasManager.IsChristmasTime)
		{
			// The seasonal model reuses the normal model's material.
			plushieChristmas.GetComponent<MeshRenderer>().sharedMaterial = plushieNormal.GetComponent<MeshRenderer>().sharedMaterial;
			plushieChristmas.SetActive(true);
			plushieNormal.SetActive(false);
		}
		else
		{
			plushieChristmas.SetActive(false);
			plushieNormal.SetActive(true);
		}
	}


	public void Activate()
	{
		StaticInstanceNetworked<WorldServer>.Instance.Collectibles++;
	}
}
