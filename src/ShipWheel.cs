/*
 * Turns player input on a wheel into a clamped yaw on the server and mirrors it to clients for the
 * wheel visual and the boat's turn. The server coroutine accumulates the occupant's horizontal
 * input into targetYawServer. Every HALF_SECOND_DIVIDED_BY_SIX seconds it sends the value over an
 * unreliable RPC, but only if it changed. Each received value shifts the previous target into the
 * "from" slot, and the client coroutine interpolates between the two over the gap between their
 * arrival times. SetInstantlyOnServer bypasses interpolation and teleports the wheel on every
 * client.
 */
using Mirror;
using System.Collections;
using UnityEngine;
using static BoxVisual;

public class ShipWheel : ForceLookInteractable
{
    public float? ForceXAxis = null;

    [SerializeField] private float minValue = -90;
    [SerializeField] private float maxValue = 90;
    [SerializeField] private float loops = 2;
    [Space]
    [SerializeField] private float turnSpeed = 2f;
    
    [SerializeField] private bool snapping = true;

    [Space]

    [SerializeField] private Boat ship;
    [SerializeField] private Cabinet wheel;
    
    private float targetYawServer;
    private float lastYawClient;
    private float targetYawClient;
    private float lastUpdateTime;
    private float targetUpdateTime;
    private float timePassed;

    public Cabinet Wheel => wheel;

    private void Start()
    {
        wheel.SetThisAsHalfState();
    }

    protected override IEnumerator LifetimeServer(ITelvivanCharacter owner)
    {
        float syncTimer = 0f;
        float lastSentValue = 0f;
        while (true)
        {
            // Input is added every server frame, as turnSpeed per 60th of a second, and clamped to
            // the wheel's yaw range.
            targetYawServer = Mathf.Clamp(targetYawServer + owner.LastInputOnServer.x * turnSpeed * 60f * Time.deltaTime, minValue, maxValue);
            
            syncTimer += Time.deltaTime;
            // Throttles sends to one per interval instead of one per frame.
            if (syncTimer >= HALF_SECOND_DIVIDED_BY_SIX)
            {
                float valueToSend = targetYawServer;

                // Values within ±0.5 are sent as exactly 0 so the wheel rests centred.
                if (snapping && Mathf.Abs(valueToSend) < 0.5f) // snap to 0
                {
                    valueToSend = 0f;
                }
                
                if (lastSentValue != valueToSend)
                {
                    SetTargetYawAndPitchRpc(valueToSend);
                }
                
                lastSentValue = valueToSend; // so we don't snap with the client and the server state clashing!
                syncTimer = 0f;
            }
            
            yield return null;
        }
    }
    
    
    protected override IEnumerator LifetimeClient()
    {
        while (true)
        {
            timePassed += Time.deltaTime;
            
            float normalizedValueFrom = CalculateWheelNormalizedRotation(lastYawClient);
            float normalizedValueTo = CalculateWheelNormalizedRotation(targetYawClient);
            
            // The interpolation span is the time between the last two packets; the floor stops
            // division by zero when both times match, as after an instant set.
            float divider = Mathf.Max(targetUpdateTime - lastUpdateTime, 0.00001f);

            // Packets 0.1 s apart with 0.05 s elapsed give 0.5, halfway; the fraction grows past 1
            // if the next packet is late.
            float whateverTheFuckThisIs = timePassed / divider;
            wheel.MoveToState(normalizedValueFrom, normalizedValueTo, whateverTheFuckThisIs);
            
            yield return null;
        }
    }

    [ClientRpc(channel = Channels.Unreliable)]
    private void SetTargetYawAndPitchRpc(float yaw)
    {
        // Shifting the old target into the "from" end makes the new motion continue from where the
        // wheel was heading.
        timePassed = 0f;
        lastUpdateTime = targetUpdateTime;
        lastYawClient = targetYawClient;
        targetUpdateTime = Time.time;
        targetYawClient = yaw;
        
        // The boat's turn is set in the RPC, so it follows the value received on each client.
        if (ship != null) ship.CurrentTurn = yaw;
    }

    public void SetInstantlyOnServer(float value)
    {
        targetYawServer = value;

        SetInstantlyOnClientsRpc(value);
    }

    [ClientRpc]
    private void SetInstantlyOnClientsRpc(float value)
    {
        timePassed = 0f;
        lastYawClient = value;
        targetYawClient = value;
        lastUpdateTime = Time.time;
        targetUpdateTime = Time.time;

        // Both interpolation ends equal the value, so the client loop holds the wheel there after
        // this teleport.
        wheel.TeleportToStateSilent(CalculateWheelNormalizedRotation(value));
        
        if (ship != null) ship.CurrentTurn = value;
    }

    /// <summary>
    /// Maps yaw to 0..loops: with −90..90 and 2 loops, −90 → 0, 0 → 1, 90 → 2.
    /// </summary>
    private float CalculateWheelNormalizedRotation(float val) => loops * Mathf.InverseLerp(minValue, maxValue, val);

    public override bool Weaved() { return true; }
}
