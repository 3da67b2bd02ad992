/*
 * Networked hold-to-adjust control whose float Value moves between 0 and maxValue while a player
 * holds the interaction. The server runs a coroutine that steps Value every updateRate seconds,
 * raising OnValueChanged locally and sending each change to clients over an RPC. Late joiners get
 * the current Value in the initial serialization.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class HoldUpdateInteractable : HoldInteraction
{
    [SerializeField]
    private float maxValue = 1.0f;

    [SerializeField]
    private float moveSpeed = 0.2f;

    [SerializeField]
    private float updateRate = 0.1f;

    [SerializeField]
    private bool pingPong;

    [SerializeField]
    private bool changeDirectionEveryInteractionStart;

    public UnityEvent<float> OnValueChanged;

    public virtual float Value { get; protected set; }

    public override Vector3? ShowAt => transform.position;

    protected virtual void Awake()
    {
        // HoldLifetime flips the direction before the first step, so starting at -1 makes the
        // first hold move upward.
        if (changeDirectionEveryInteractionStart)
        {
            moveDirection = -1.0f;
        }
        else
        {
            moveDirection = 1.0f;
        }
    }

    private IEnumerator holdLifetime;

    private float moveDirection;

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Pushes the value deserialized on spawn out to listeners so visuals match from the start.
        OnValueChanged.Invoke(Value);
    }

    protected override void OnInteractionStartedOnServer()
    {
        base.OnInteractionStartedOnServer();

        holdLifetime = HoldLifetime();
        StartCoroutine(holdLifetime);
    }

    protected override void OnInteractionStoppedOnServer()
    {
        if (holdLifetime != null)
        {
            // Stopping the coroutine freezes Value at its last step, and the final value is sent
            // again so clients end up in sync.
            StopCoroutine(holdLifetime);
        }

        OnValueChanged.Invoke(Value);
        UpdateValueRpc(Value);

        base.OnInteractionStoppedOnServer();
    }

    private IEnumerator HoldLifetime()
    {
        var updateWaiter = new WaitForSeconds(updateRate);

        float tempValue = Value;

        if (changeDirectionEveryInteractionStart)
        {
            moveDirection *= -1.0f;
        }
        else
        {
            // Without toggling, a value at either end turns toward the other end; a value in
            // between keeps the last direction.
            if (tempValue == 0)
            {
                moveDirection = 1.0f;
            }
            else if (tempValue == maxValue)
            {
                moveDirection = -1.0f;
            }
        }

        while (true)
        {
            // Example: updateRate 0.1 and moveSpeed 0.2 add 0.02 per tick, so 0 to 1 takes 50
            // ticks, about 5 seconds.
            tempValue += updateRate * moveSpeed * moveDirection;

            float lastValue = Value;

            if (pingPong)
            {
                // tempValue keeps growing past the ends while Value bounces between 0 and
                // maxValue.
                Value = Mathf.PingPong(tempValue, maxValue);
            }
            else
            {
                Value = Mathf.Clamp(tempValue, 0.0f, maxValue);
            }

            // Nothing is sent once a clamped value sits at an end.
            if (lastValue != Value)
            {
                OnValueChanged.Invoke(Value);
                UpdateValueRpc(Value);
            }



            yield return updateWaiter;
        }
    }

    [ClientRpc]
    private void UpdateValueRpc(float value)
    {
        // On a host, Value and the event were already updated by the server coroutine.
        if (NetworkServer.active)
        {
            return;
        }

        Value = value;
        OnValueChanged.Invoke(value);
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            // Value is written before base data, and OnDeserialize reads in the same order;
            // changing one without the other shifts the stream.
            writer.WriteFloat(Value);
        }
        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            Value = reader.ReadFloat();
            OnValueChanged.Invoke(Value);
        }
        base.OnDeserialize(reader, initialState);
    }
}
