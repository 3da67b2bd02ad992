/*
 * Decides whether the festive window is active and caches the answer in a static flag that other
 * scripts read through IsChristmasTime. On client start it shows or hides the festive UI and
 * destroys its own object out of season.
 */
using UnityEngine;

public class ChristmasManager : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private MassActivation activateWhenChristmasTime;

    [SerializeField] private bool forceBeInChristmas;
    [SerializeField] private bool forceNotBeInChristmas;


    private static bool? isChristmasTime = null;
    public static bool IsChristmasTime
    {
        get
        {
            // Until a client start runs, this lazy value comes from the date alone and ignores the
            // inspector overrides.
            if (isChristmasTime == null)
            {
                isChristmasTime = IsChristmas();
            }

            return (bool)isChristmasTime;
        }
    }

    private void Awake()
    {
        MultiplayerNetworkManager.OnClientStart.SubscribeToEvent(_OnClientStart);
    }

    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnClientStart.UnsubscribeToEvent(_OnClientStart);
    }

    private void _OnClientStart()
    {
        isChristmasTime = IsChristmas();

        // forceNotBeInChristmas wins when both overrides are ticked.
        if (forceNotBeInChristmas)
            isChristmasTime = false;
        else if (forceBeInChristmas)
            isChristmasTime = true;

        activateWhenChristmasTime.SetActive(IsChristmasTime);
        if (IsChristmasTime)
            return;
        
        Destroy(gameObject);
    }

    private static bool IsChristmas() => IsChristmas(System.DateTime.Now);

    private static bool IsChristmas(System.DateTime currentDate)
    {
        // The window runs from 1 December to 5 January of the next year; in January it started
        // on 1 December of the previous year.
        System.DateTime startDate = new System.DateTime(currentDate.Month == 1 ? currentDate.Year - 1 : currentDate.Year, 12, 1);
        // The end bound is exclusive, so the window closes as 5 January begins.
        System.DateTime endDate = new System.DateTime(startDate.Year + 1, 1, 5);

        return currentDate >= startDate && currentDate < endDate;
    }
}
