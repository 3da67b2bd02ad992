/*
 * A networked money pickup: the server sets its amount and spawn index, and the initial Mirror
 * snapshot carries both to clients. Each client then picks a mesh by amount and registers the
 * object with SpawnManager. Activating it on the server adds the amount to WorldServer.Money,
 * broadcasts a pickup sound and destroys it.
 */
using Mirror;
using UnityEngine;

public class DroppedMoney : NetworkBehaviour, IActivatable, IHasFakeParent, IOverrideShowInteraction
{
	[SerializeField]
	private FakeParent fakeParent;
	public FakeParent FakeParent => fakeParent;

	[SerializeField]
	private Mesh[] moneyMeshes;
	[SerializeField]
	private Material[] materialsPreset0;
	[SerializeField]
	private Material[] materialsPreset1;

	[SerializeField]
	private MeshFilter moneyFilter;
	[SerializeField]
	private MeshRenderer mRenderer;

	private int money;
	private int uniqueIndex;

	public void InitializeOnServer(int money, int uniqueIndex)
	{
		this.money = money;
		this.uniqueIndex = uniqueIndex;

		// A host is also a client, so it builds its visuals here instead of through OnDeserialize.
		if (NetworkClient.active)
		{
			InitializeOnClient();
		}
	}

	private void InitializeOnClient()
	{
		int meshIndex = 0;

		// Picks the highest mesh index i with money above 3*i; with four meshes, 10 gives 3, 7
		// gives 2, and 3 or less gives 0.
		for (int i = moneyMeshes.Length - 1; i >= 1; i--)
		{
			if (money > i * 3)
			{
				meshIndex = i;
				break;
			}
		}

		GetComponent<InteractHoldOnce>().HoldFor *= WorldServer.ChaosValue_1_05;

		moneyFilter.sharedMesh = moneyMeshes[meshIndex];
		mRenderer.sharedMaterials = meshIndex == 3 ? materialsPreset1 : materialsPreset0;

		SpawnManager.OnRandomItemSpawned_C?.Invoke(this, uniqueIndex);

		// Indexes of -1 and int.MaxValue are not tracked in SpawnedButDoesntHaveParents.
		if (uniqueIndex != -1 && uniqueIndex != int.MaxValue)
		{
			SpawnManager.SpawnedButDoesntHaveParents[uniqueIndex] = this;
		}
	}

	private void OnDestroy()
	{
		try
		{
			SpawnManager.SpawnedButDoesntHaveParents.Remove(uniqueIndex);
		}
		catch
		{
		}
	}

	public void Activate()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		StaticInstanceNetworked<WorldServer>.Instance.Money += money;

		Audio3DMessage message = new Audio3DMessage(transform.position, 28, 1f, Random.Range(0.7f, 1.4f), 24f);

		NetworkServer.SendToReady(message);

		NetworkServer.Destroy(gameObject);
	}

	public override void OnSerialize(NetworkWriter writer, bool initialState)
	{
		// Sent only in the initial snapshot; later updates carry neither the amount nor the index.
		if (initialState)
		{
			writer.WriteInt(money);
			writer.WriteInt(uniqueIndex);
		}

		base.OnSerialize(writer, initialState);
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			money = reader.ReadInt();
			uniqueIndex = reader.ReadInt();

			InitializeOnClient();
		}

		base.OnDeserialize(reader, initialState);
	}

	public void OnStartedLooking(PlayerController player)
	{
		StaticInstance<InGameUI>.Instance.ShowInteraction(new LocalizedString("interact_collect", new LocalizedString("item_zcoin", money.ToString()).SimpleLocalize()));
	}

	public void OnStoppedLooking()
	{
		StaticInstance<InGameUI>.Instance.StopShowingInteraction();
	}
	public override bool Weaved()
	{
		return true;
	}
}
