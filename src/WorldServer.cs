/*
 * Networked singleton for shared world state: money, collectibles, a static chaos scale, and
 * static events through which server code reports sounds, projectile hits and explosions. Money
 * and collectibles change only where the server is active. Their setters push the new value to
 * clients by ClientRpc, and the RPC mirrors the value and raises an InstantEvent. The initial
 * spawn data carries the chaos value and money but not collectibles. CanHearThat decides whether a
 * listener at a position hears a reported sound.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

public class WorldServer : StaticInstanceNetworked<WorldServer>
{
    /// <summary>
    /// These are frequency tags for reported sounds. CanHearThat matches FREQ_ALARM by exact float
    /// equality, so alarm sounds must pass this constant unchanged.
    /// </summary>
    public const float FREQ_FOOTSTEP = 0.05f;
    public const float FREQ_VOICECHAT = 0.08f;
    public const float FREQ_FART = 0.09f;
    public const float FREQ_ITEM_PICKUP = 0.1f;
    public const float FREQ_ITEM_PICKUP_SPIDER_MIMIC = 0.2f;
    public const float FREQ_WEB_COLLISION = 0.3f;
    public const float FREQ_GRAMOPHONE = 0.8f;
    public const float FREQ_PROJECTILEHIT = 1f;
    public const float FREQ_CABINET = 1.05f;
    public const float FREQ_ALARM = 1.1f;
    public const float FREQ_INSTRUMENT = 1.15f;
    public const float FREQ_AIRHORN = 1.2f;
    public const float FREQ_VENDINGMACHINE = 1.25f;
    public const float FREQ_DRILL = 1.3f;
    public const float FREQ_GIANTSTOMP = 1.5f;

    /// <summary>
    /// The event is built with a check that the instance exists and a getter for the current money.
    /// </summary>
    public readonly static InstantEvent<int> OnMoneyChanged = new(() => StaticInstanceNetworked<WorldServer>.Instance != null, () => StaticInstanceNetworked<WorldServer>.Instance.Money);

    public static event Action<EnemyHearableSoundData> OnSoundHeard;
    public static event Action<ProjectileHitData> OnProjectileHit;

    /// <summary>
    /// Mathf.Lerp clamps its factor to [0, 1], so the derived values stay between their ends. For
    /// example, at 0.25, ChaosValue_1_5 is 2 and ChaosValue_1u_2u is RoundToInt(1.25) = 1.
    /// </summary>
    public static float ChaosValueNormalized { get; set; } = 0;
    public static float ChaosValue_1_025 => Mathf.Lerp(1, .25f, ChaosValueNormalized);
    public static float ChaosValue_1_05 => Mathf.Lerp(1, .5f, ChaosValueNormalized);
    public static float ChaosValue_1_15 => Mathf.Lerp(1, 1.5f, ChaosValueNormalized);
    public static float ChaosValue_1_2 => Mathf.Lerp(1, 2, ChaosValueNormalized);
    public static float ChaosValue_1_3 => Mathf.Lerp(1, 3, ChaosValueNormalized);
    public static float ChaosValue_1_5 => Mathf.Lerp(1, 5, ChaosValueNormalized);
    public static float ChaosValue_1_10 => Mathf.Lerp(1, 10, ChaosValueNormalized);
    public static int ChaosValue_1u_2u => Mathf.RoundToInt(Mathf.Lerp(1, 2, ChaosValueNormalized));
    public static int ChaosValue_1u_3u => Mathf.RoundToInt(Mathf.Lerp(1, 3, ChaosValueNormalized));
    public static int ChaosValue_1u_5u => Mathf.RoundToInt(Mathf.Lerp(1, 5, ChaosValueNormalized));
    public static float ChaosValue_Lerped(float max) => Mathf.Lerp(1, max, ChaosValueNormalized);

    public static event Action<ExplosionMessage> OnExplosionHappened;

    public static void OnExplosionHappenedOnServer(in ExplosionMessage data)
    {
        OnExplosionHappened?.Invoke(data);
    }

    public static void IMadeSoundOnServer(in EnemyHearableSoundData data)
    {
        OnSoundHeard?.Invoke(data);
    }

    public static void IHitProjectileOnServer(in ProjectileHitData data)
    {
        OnProjectileHit?.Invoke(data);
    }

    public static bool CanHearThat(NoiseListener listener, Vector3 position, in EnemyHearableSoundData data, float hearDistanceSqr)
    {
        // Monster listeners hear alarms and drills at any distance.
        if (listener == NoiseListener.MONSTER)
        {
            if (data.frequency == FREQ_ALARM || data.source == NoiseSource.DRILL)
            {
                return true;
            }
        }

        // Amplitude scales the squared range, and values below 1 do not shrink it. For example,
        // with hearDistanceSqr 100 (10 units) and amplitude 4, the limit is 400, which is 20
        // units.
        return (position - data.position).sqrMagnitude < hearDistanceSqr * Mathf.Max(data.amplitude, 1f);
    }

    int _money;
    /// <summary>
    /// This is the last amount seen by the RPC on each machine and is used to work out gains.
    /// </summary>
    int lastMoney;

    public int Money
    {
        get => _money;
        set
        {
            // On clients the setter returns silently; changes must come from the server.
            if (!NetworkServer.active)
            {
                return;
            }

            _money = value;
            OnMoneyChangeRpc(value);
        }
    }

    public bool TryTransaction(int cost)
    {
        // Spending is allowed when money equals the cost. For example, 50 with a cost of 50 leaves
        // 0.
        if (_money < cost)
        {
            return false;
        }

        Money -= cost;
        return true;
    }

    [ClientRpc]
    void OnMoneyChangeRpc(int newAmount)
    {
        // Only increases are shown. For example, going from 120 to 150 shows +30.
        if (newAmount > lastMoney)
        {
            InGameUI.Instance.ShowMoneyAddition(newAmount - lastMoney);
        }

        lastMoney = newAmount;

        // On the server, the setter has already stored the value.
        if (!isServer)
        {
            _money = newAmount;
        }

        OnMoneyChanged.Invoke();
    }

    /// <summary>
    /// The payload pairs the current collectibles with MapThinkBase's maximum, or 10 when no
    /// MapThinkBase exists.
    /// </summary>
    public readonly static InstantEvent<(int, int)> OnCollectiblesChanged = new(() => StaticInstanceNetworked<WorldServer>.Instance != null, () => (StaticInstanceNetworked<WorldServer>.Instance.Collectibles, StaticInstanceNetworked<MapThinkBase>.Instance != null ? StaticInstanceNetworked<MapThinkBase>.Instance.MaxCollectibles : 10));

    int _collectibles;

    public int Collectibles
    {
        get => _collectibles;
        set
        {
            if (!NetworkServer.active)
            {
                return;
            }

            _collectibles = value;
            OnCollectiblesChangeRpc(value);
        }
    }

    [ClientRpc]
    void OnCollectiblesChangeRpc(int newAmount)
    {
        if (!isServer)
        {
            _collectibles = newAmount;
        }

        OnCollectiblesChanged.Invoke();
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        // This runs only for initial state; later money changes travel by RPC. The write order
        // (float, then int, before base) must match OnDeserialize.
        if (initialState)
        {
            writer.WriteFloat(ChaosValueNormalized);
            writer.WriteInt(Money);
        }

        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            ChaosValueNormalized = reader.ReadFloat();
            _money = reader.ReadInt();
            // Clients otherwise hear about money only through the RPC, so the event is raised here
            // after the initial sync.
            OnMoneyChanged.Invoke();
        }

        base.OnDeserialize(reader, initialState);
    }
}
