/*
 * Runs a networked basketball minigame in which the server decides who holds the ball, applies
 * throws and awards points, then pushes each outcome to clients through ClientRpc calls that
 * update the holder, ball physics, scoreboards and local UI. OnStartClient links the hoops,
 * triggers and ball back to this component, while OnStartServer creates the cooldowns and
 * subscribes to game events that make the holder drop the ball. A pickup travels from the pick
 * trigger through IPickedTheBallCmd to OnPlayerEnteredBallTrigger, and a throw goes through
 * ThrowBallCmd, optional aim assist and ThrowRpc. Hoops report goals to OnBallGotInOnServer, which
 * scores by flat distance from the last throw point.
 */
using System;
using UnityEngine;
using Mirror;
using System.Linq;

public class Basketball : NetworkBehaviour
{
    [SerializeField]
    private Transform fieldCenterTransform = null;

    [SerializeField]
    private AudioSource source = null;
    public AudioSource Source => source;

    [SerializeField]
    private BasketballHoop[] hoops = null;
    [SerializeField]
    private BasketballBall ball = null;
    [SerializeField]
    private DigitalScoreboard[] scoreboards = null;
    [SerializeField]
    private GameObject[] winnerParticles = null;
    [SerializeField]
    private BasketballThrowTrigger throwTrigger;
    [SerializeField]
    private BasketballPickTrigger pickTrigger;
    [SerializeField]
    private float consideredAsOnePointsDistance;
    [SerializeField]
    private float consideredAsTwoPointsDistance;
    /// <summary>
    /// Aim assist only runs when the dot product of the player's facing and the flat direction to
    /// the chosen hoop is above this; 0.995 is about 5.7 degrees off target.
    /// </summary>
    [SerializeField]
    [Range(0, 1f)]
    private float assistWhenLookingDot = 0.995f;
    [Space]
    public AudioClip basketOnePointClip;
    [SerializeField]
    private AudioClip basketTwoPointsClip;
    [SerializeField]
    private AudioClip basketThreePointsClip;

    /// <summary>
    /// When either team's total reaches or passes this, OnScoredRpc shows that team's winner
    /// particles and resets the game.
    /// </summary>
    [SerializeField]
    private int winThreshold = 30;
    /// <summary>
    /// These totals are not synced fields; each client adds to them in OnScoredRpc, so a client's
    /// tally reflects the score RPCs it has received.
    /// </summary>
    [Space]
    [SerializeField, ShowOnly]
    private int team1Score = 0;
    [SerializeField, ShowOnly]
    private int team2Score = 0;

    public PlayerController ControllingPlayer => controllingPlayer;
    /// <summary>
    /// Null means nobody holds the ball. The server sets it in OnPlayerEnteredBallTrigger, clients
    /// get it from OnControllingPlayerChangedRpc, and ThrowRpc and ResetGame clear it.
    /// </summary>
    private PlayerController controllingPlayer;

    /// <summary>
    /// Both are created only in OnStartServer, so only server paths may use them; pickCooldown
    /// blocks pickups for 0.5 s after a throw and 0.8 s after a pickup.
    /// </summary>
    private Cooldown pickCooldown;
    /// <summary>
    /// Stops one basket from scoring twice within 1 s.
    /// </summary>
    private Cooldown hoopCooldown;

    /// <summary>
    /// Static, so it counts local pickups across instances; the interaction hint appears only on
    /// the first.
    /// </summary>
    private static int ballPickedByMe = 0;
    
    public override void OnStartServer()
    {
        base.OnStartServer();
        hoopCooldown = new Cooldown();
        pickCooldown = new Cooldown();
        
        // These subscriptions exist only on the server; each handler makes the current holder lose
        // the ball by throwing it straight up at 3 units per second.
        MultiplayerNetworkManager.EndGamePointOfNoReturn += MultiplayerNetworkManager_EndGamePointOfNoReturn;
        
        PlayerController.OnPlayerDied += DropBall;
        PlayerController.OnPlayerLeft += DropBall;
        PlayerController.OnPlayerFallenToBackrooms += DropBall;

        GameData.OnPushed += OnPushHappened;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        MultiplayerNetworkManager.EndGamePointOfNoReturn -= MultiplayerNetworkManager_EndGamePointOfNoReturn;
        
        PlayerController.OnPlayerDied -= DropBall;
        PlayerController.OnPlayerLeft -= DropBall;
        PlayerController.OnPlayerFallenToBackrooms -= DropBall;

        GameData.OnPushed -= OnPushHappened;
    }

    /// <summary>
    /// Repeats the OnStopServer unsubscribes so the static events hold no reference to a destroyed
    /// object; removing a handler that was never added has no effect.
    /// </summary>
    private void OnDestroy()
    {
        MultiplayerNetworkManager.EndGamePointOfNoReturn -= MultiplayerNetworkManager_EndGamePointOfNoReturn;

        PlayerController.OnPlayerDied -= DropBall;
        PlayerController.OnPlayerLeft -= DropBall;
        PlayerController.OnPlayerFallenToBackrooms -= DropBall;

        GameData.OnPushed -= OnPushHappened;
    }
    
    private void MultiplayerNetworkManager_EndGamePointOfNoReturn()
    {
        if (ControllingPlayer != null && NetworkServer.active)
        {
            ThrowRpc(ball.transform.position, Vector3.up * 3);
        }
    }

    /// <summary>
    /// Only subscribed on the server. Random.value at or above 0.6666667 gives the pushed holder
    /// about one chance in three of dropping the ball.
    /// </summary>
    private void OnPushHappened(ITelvivanCharacter pusher, ITelvivanCharacter pushed)
    {
        if (pushed == ControllingPlayer)
        {
            if (UnityEngine.Random.value >= 0.6666667f)
            {
                ThrowRpc(ball.transform.position, Vector3.up * 3);
            }
        }
    }

    private void DropBall(PlayerController ply)
    {
        if (ControllingPlayer == ply && NetworkServer.active)
        {
            ThrowRpc(ball.transform.position, Vector3.up * 3);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        int i = 0;
        // Each hoop receives its array index; index 0 scores for team 1 and is also the reference
        // direction in AimAssist.
        foreach (var hoop in hoops)
        {
            hoop.Initialize(this, i++);
        }

        throwTrigger.Initialize(this);
        pickTrigger.Initialize(this);

        ball.Initialize(this);
    }
    
    public void OnBallGotInOnServer(BasketballBall ball, int hoopIndex)
    {
        if (hoopCooldown.InCooldown())
            return;

        // Every targettable player within 15 units of the ball gains 50 sanity per counted basket.
        foreach (var ply in EntityUtils.GetTargettablePlayersInRange(ball.transform.position, 15))
        {
            ply.Syncer.Sanity += 50;
        }

        hoopCooldown.SetCooldown(1f);

        // Example with limits 3 and 6: a throw point 5 units from the hoop horizontally gives 25,
        // which is not below 9 but is below 36, so the basket scores 2.
        float distanceSqr = (hoops[hoopIndex].transform.position - ball.LastThrownPosition).WithoutYAxisSqrMgntd();

        OnScoredRpc(hoopIndex == 0, CalculatePointsToAdd(distanceSqr));
    }

    [Command(requiresAuthority = false)]
    public void ThrowBallCmd(float realPower, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController ply))
            return;
        
        ply.PlayPushAnimationRpc();

        if (controllingPlayer != ply)
        {
            Debug.LogError("top sende degil ki bohohohohohy...");
            return;
        }
        
        var throwPosition = GetThrowPosition(ply);
        
        var ang1 = ply.data.pitch;
        // Level aim (pitch 0) subtracts 50 degrees and straight up or down subtracts 0;
        // subtracting lowers the Euler x angle, which in Unity tilts the throw upward. Pitch 45
        // gives 25, so the throw angle becomes 20.
        float reducerDegree = 50 * (90 - Mathf.Abs(ply.data.pitch)) / 90;
        var force = (Quaternion.Euler(ang1 - reducerDegree, ply.data.yaw, 0) * Vector3.forward * realPower);

        // Aim assist is attempted on about 85 percent of throws.
        if (UnityEngine.Random.value >= 0.15f)
        {
            AimAssist(ref force, ply, throwPosition);
        }

        pickCooldown.SetCooldown(0.5f);

        ThrowRpc(throwPosition, force);
    }

    [Command(requiresAuthority = false)]
    public void IPickedTheBallCmd(PlayerController from, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController ply))
            return;
        
        if (ply.StoppedByBlackScreen)
            return;

        if (controllingPlayer != from)
            return;
        
        OnPlayerEnteredBallTrigger(ply);
    }

    /// <summary>
    /// Picks hoop 0 when the player faces along the field-center-to-hoop-0 direction, otherwise
    /// hoop 1, then keeps the throw's apex height and rewrites the velocity so the ball lands on
    /// that hoop point.
    /// </summary>
    private void AimAssist(ref Vector3 force, PlayerController ply, Vector3 throwPosition)
    {
        Vector3 forward = (hoops[0].HoopPoint - fieldCenterTransform.position).WithoutYAxis().normalized;
        Vector3 lastTarget = (Vector3.Dot(ply.Forward, forward) > 0) ? hoops[0].HoopPoint : hoops[1].HoopPoint;

        if (Vector3.Dot(ply.Forward, (lastTarget - ply.Position).WithoutYAxis().normalized) <= assistWhenLookingDot)
            return;

        // Time to apex is vy / g, and throwHeight is the apex height above the throw point, vy
        // squared over 2g. Example: vy 10 and g 9.81 give about 1.02 s and 5.1 units.
        float throwTime = force.y / Mathf.Abs(Physics.gravity.y);
        float throwHeight = force.y * throwTime + 1f / 2 * Physics.gravity.y * Mathf.Pow(throwTime, 2);

        var deltaP = lastTarget - throwPosition;
        float requiredHeight = lastTarget.y - throwPosition.y;

        // Assist is skipped unless the apex clears the hoop height by more than one unit, so the
        // fall time computed below stays real.
        if (throwHeight - requiredHeight <= 1)
            return;

        float sqrt_dHm2g = Mathf.Sqrt((-2 * throwHeight) / Physics.gravity.y);
        // Total flight time is the rise to the apex plus the fall from the apex down to hoop
        // height; gravity.y is negative, so both square roots take positive values.
        float Tn = sqrt_dHm2g + Mathf.Sqrt((2 * (requiredHeight - throwHeight)) / Physics.gravity.y);
        // Horizontal velocity covers the offset in that time; the vertical part is reset to sqrt(2
        // g H), which reaches the same apex.
        force = (deltaP / Tn).AsOfY(Mathf.Sqrt(-2 * Physics.gravity.y * throwHeight));
    }

    [ClientRpc]
    public void ThrowRpc(Vector3 throwPosition, Vector3 force)
    {
        controllingPlayer = null;
        
        ball.Thrown(throwPosition, force);
        
        throwTrigger.StopFollowingPlayer();
        
        InGameUI.Instance.ChangeHaveBasketballState(false);
    }

    [ClientRpc]
    public void OnControllingPlayerChangedRpc(PlayerController newController)
    {
        controllingPlayer = newController;

        if (controllingPlayer != null)
        {
            ball.PickedUp();
        }

        // Only the holder's own client makes the throw trigger follow its player and shows the
        // have-ball UI; every other client hides both.
        if (controllingPlayer.isLocalPlayer)
        {
            throwTrigger.StartFollowingPlayer();
            InGameUI.Instance.ChangeHaveBasketballState(true);
            if (ballPickedByMe++ == 0)
            {
                InGameUI.Instance.ShowHint(UIHints.EToInteract);
            }
        }
        else
        {
            InGameUI.Instance.ChangeHaveBasketballState(false);
            throwTrigger.StopFollowingPlayer();
        }
    }
    
    private void OnPlayerEnteredBallTrigger(PlayerController ply)
    {
        // Ignores a player who already holds the ball, and any pickup during pickCooldown.
        if (controllingPlayer == ply || pickCooldown.InCooldown())
            return;

        if (ply != null)
        {
            if (ply.IsNotTargettable)
                return;

            // is the ball near enough to the direction the current holder is facing to be taken?
            // find the direction vector from the holder to the catcher
            // compare the vector with direction vector player is facing
     
            if (ControllingPlayer != null)
            {
                // A player can only take the ball from the holder while standing in front of them;
                // a negative dot product means behind.
                Vector3 catcherPosToThrowersPosDirection = (ply.Position - ControllingPlayer.Position).WithoutYAxis().normalized;

                if (Vector3.Dot(catcherPosToThrowersPosDirection, ControllingPlayer.Forward) < 0)
                {
                    return;
                }
            }
        }

        // Blocks the ball from changing hands again for 0.8 s.
        pickCooldown.SetCooldown(0.8f);

        controllingPlayer = ply;
        OnControllingPlayerChangedRpc(ply);
    }
    
    [ClientRpc]
    private void OnScoredRpc(bool team1, int scoreToAdd)
    {
        // The compound assignment adds to the chosen team and yields its new total.
        int score = team1 ? team1Score += scoreToAdd : team2Score += scoreToAdd;
        // Any value other than 1 or 2 plays the three-point clip.
        source.PlayOneShot(scoreToAdd == 1 ? basketOnePointClip : scoreToAdd == 2 ? basketTwoPointsClip : basketThreePointsClip);
        // Scoreboard and winner particles 0 belong to team 1, 1 to team 2.
        scoreboards[team1 ? 0 : 1].Visualize(score);
        if (score >= winThreshold)
        {
            winnerParticles[team1 ? 0 : 1].SetActive(true);
            ResetGame();
        }
    }

    private int CalculatePointsToAdd(float distanceSqr)
    {
        // Compares squared distances, so the limits are squared here.
        if (distanceSqr < consideredAsOnePointsDistance * consideredAsOnePointsDistance)
            return 1;
        if (distanceSqr < consideredAsTwoPointsDistance * consideredAsTwoPointsDistance)
            return 2;
        return 3;
    }

    public void ResetGame()
    {
        // Runs locally on each client when OnScoredRpc finds a winner; totals and scoreboards go
        // back to 0 and the ball returns to its start position.
        controllingPlayer = null;
        
        throwTrigger.StopFollowingPlayer();
        InGameUI.Instance.ChangeHaveBasketballState(false);

        team1Score = 0;
        team2Score = 0;
        
        ball.ResetBall();

        foreach (var scoreboard in scoreboards)
        {
            scoreboard.Visualize(0);
        }
    }

    /// <summary>
    /// Half a unit in front of the player and 1.5 units up; used both as the throw origin and as
    /// the carry point in BasketballBall.Lifetime.
    /// </summary>
    public Vector3 GetThrowPosition(PlayerController ply)
    {
        return ply.Position + ply.Forward * 0.5f + new Vector3(0, 1.5f, 0);
    }
}
