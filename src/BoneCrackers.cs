using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BoneCrackers : ArcadeBase
{
    /// <summary>
    /// Seconds between server ticks; StartGameLogic also uses this value as the chance threshold
    /// for dinocan mode.
    /// </summary>
    private const float TICK_INTERVAL = 0.05f;
    protected override float TickInterval => TICK_INTERVAL;
    /// <summary>
    /// Running total kept on the server; clients only see it through AddScoreRpc and GameOverRpc.
    /// </summary>
    private ulong score;

    /// <summary>
    /// airTime counts seconds since the last grounded tick; the two angles hold the rotation at
    /// takeoff and the rotation accumulated in the air, and their difference gives the flip count
    /// on landing.
    /// </summary>
    float airTime, groundedStartAngle, groundedCurrentAngle;

    [SerializeField] private AudioClip landClip, highPointClip;

    [Space] [SerializeField] private TMP_Text playerNameText;

    [SerializeField] private TMP_Text scoreText, gameoverScoreText;

    [SerializeField] private RectTransform
        background,
        playerTransform,
        shadowTransform,
        scoreGainTransform,
        tutorialTransform;

    [SerializeField] private RectTransform[] tiresTransforms;
    
    private RectTransform fakeBackground;
    private Vector2 playerStartPosition, shadowStartPosition;

    private Vector3 defaultShadowScale;

    [SerializeField] private GameObject[] dinocan, motorbiker;

    [SerializeField] private AnimationCurve ground;
    [SerializeField] private float groundMultiplier = 5f;
    [SerializeField] private float playerRadius = 0.25f;

    [Range(0, 360)] [SerializeField] private float rotateToUpThreshold = 90f;

    [SerializeField] private float rotateUpSpeed = 5f;

    [SerializeField] private float gravityMultiplier = 50f;
    [SerializeField] private float noclipSpeed = 50f;
    [SerializeField] private float groundAngleMultiplier = 180f;

    [SerializeField] private Vector2 scoreGainOffset, tutorialOffset;

    [Space] [SerializeField] private float airTimeRequiredForPoints = 0.75f;
    [SerializeField] private ulong landScore = 50;
    [SerializeField] private ulong flipScoreMultiplier = 100;
    [SerializeField] private float flipScorePower = 0.3f;

    [SerializeField] private TMP_Text scoreGainText;

    [Space] [SerializeField] private float
        maximumYVelocity,
        maximumXVelocity,
        startXVelocity,
        velocityGainOverTime;

    [SerializeField] private AnimationCurve velocityGainOverVelocity;

    [SerializeField] private float tireRotationMultiplier, airRotationMultiplier, maxRotationSpeed;

    [SerializeField] private AnimationCurve trustForce;
    [SerializeField] private AnimationCurve groundTrustForceMultiplier;

    [SerializeField] private AudioSource engineSource;

    /// <summary>
    /// Only index 0 is used: x is distance along the track, y is height above the player's start
    /// and z is rotation in degrees. serverPositions is simulated by TickServer, knownPositions is
    /// the copy clients receive.
    /// </summary>
    [SerializeField] private Vector3[] lastPositions, knownPositions, serverPositions;
    /// <summary>
    /// Same layout as the positions, with z as rotation speed in degrees per second.
    /// </summary>
    [SerializeField] private Vector3 velocity;
    [SerializeField] private bool isGrounded;

    [SerializeField] private float backgroundWidth;

    /// <summary>
    /// Reads start positions, shadow scale and background width one frame after activating the game
    /// object, then hides it again. The background is cloned and placed one width to its right so
    /// the two tiles can scroll as an endless loop.
    /// </summary>
    protected override void Initialize()
    {
        gameplayerObject.SetActive(true);
        TryUtils.InvokeInFrames(this, 1, () =>
        {
            playerStartPosition = playerTransform.anchoredPosition;
            shadowStartPosition = shadowTransform.anchoredPosition;
            backgroundWidth = background.sizeDelta.x;

            defaultShadowScale = shadowTransform.localScale;

            fakeBackground = Instantiate(background, background.parent);

            fakeBackground.anchoredPosition =
                background.anchoredPosition + new Vector2(backgroundWidth, 0);

            fakeBackground.SetSiblingIndex(background.GetSiblingIndex() + 1);

            serverPositions = new Vector3[] { Vector3.zero };
            knownPositions = new Vector3[] { Vector3.zero };

            gameplayerObject.SetActive(false);
        });
    }

    /// <summary>
    /// Depends on Initialize's deferred setup having run, since it touches fakeBackground and the
    /// position arrays.
    /// </summary>
    public override void ResetGameState()
    {
        score = 0;
        scoreText.text = $"SCORE: {score}";

        background.anchoredPosition = new Vector2(0, background.anchoredPosition.y);

        fakeBackground.anchoredPosition =
            background.anchoredPosition + new Vector2(backgroundWidth, 0);

        scoreGainTransform.gameObject.SetActive(false);
        scoreGainText.text = string.Empty;
        scoreGainText.color = Color.black;


        knownPositions[0] = serverPositions[0] = Vector3.zero;

        velocity = Vector2.zero;

        engineSource.Stop();
    }

    protected override void EndGameLogic()
    {
    }

    protected override void Interpolate(float deltaTime)
    {
    }

    protected override void StartGameLogic()
    {
        ResetGameState();

        velocity = new Vector2(startXVelocity, 0);

        engineSource.Play();

        if (NetworkServer.active && interactingPlayersRef[0] != null)
        {
            // Random.value lies in [0, 1], so about one game in twenty shows the dinocan models
            // instead of the motorbiker ones.
            SetPlayersNameRpc(interactingPlayersRef[0], Random.value <= TICK_INTERVAL);
        }

        tutorialTransform.gameObject.SetActive(true);
        TryUtils.InvokeIn(this, 5f, () => { tutorialTransform.gameObject.SetActive(false); });
    }

    protected override bool TickServer(PlayerInput[] inputs, float deltaTime)
    {
        // Acceleration is scaled by a curve sampled at the current speed, then capped at
        // maximumXVelocity.
        velocity.x += velocityGainOverTime * deltaTime * velocityGainOverVelocity.Evaluate(velocity.x);
        velocity.x = Mathf.Min(velocity.x, maximumXVelocity);

        if (!isGrounded)
        {
            // In the air, gravity pulls down and horizontal input spins the player; an input x of
            // 1 lowers the rotation speed.
            velocity.y += Physics.gravity.y * deltaTime * gravityMultiplier;
            velocity.z += -inputs[0].x * deltaTime * airRotationMultiplier;
        }


        velocity.z = Mathf.Clamp(velocity.z, -maxRotationSpeed, maxRotationSpeed);

        // The ground curve spans one background width, so x is normalized by it; the second sample
        // 0.01 further on gives the slope direction.
        var normalizedXPosition = serverPositions[0].x / backgroundWidth;

        var currentGroundHeight =
            ground.Evaluate(normalizedXPosition);

        var nextGroundHeight =
            ground.Evaluate(normalizedXPosition + 0.01f);

        var offsetGroundHeight = currentGroundHeight * groundMultiplier;

        var goingUphill = nextGroundHeight >= ground.Evaluate(normalizedXPosition);

        // How far the bottom of the player has sunk below the ground, zero when above it.
        var distanceBelow =
            Mathf.Max(offsetGroundHeight - serverPositions[0].y - playerRadius, 0);

        var wasGrounded = isGrounded;

        isGrounded = serverPositions[0].y - playerRadius <= offsetGroundHeight;

        // On takeoff the current rotation is stored so that flips can be counted when the player
        // lands.
        if (wasGrounded && !isGrounded)
        {
            groundedStartAngle = serverPositions[0].z;
            groundedCurrentAngle = groundedStartAngle;
        }

        // Slope approximated as the height step times groundAngleMultiplier; the grounded player
        // is turned toward this angle.
        var normalAngle = (nextGroundHeight - currentGroundHeight) * groundAngleMultiplier;

        airTime += deltaTime;

        if (isGrounded)
        {
            // Landing pays out only after a long enough airborne stretch; airTime is reset on
            // every grounded tick, so short hops score nothing.
            if (airTime > airTimeRequiredForPoints)
            {
                // A full turn is 360 degrees either way; for example 800 degrees of spin gives
                // floor(800 / 360) = 2 flips.
                var flipCount = Mathf.FloorToInt(Mathf.Abs(groundedCurrentAngle - groundedStartAngle) / 360);

                // With the default fields, 2 flips give 50 + round(100^(1 + 2 * 0.3)) = 50 + 1585
                // = 1635, 1 flip gives 50 + 398 = 448, and no flip gives just landScore.
                var scoreGain = landScore + (ulong)(flipCount >= 1
                    ? Math.Round(Mathf.Pow(flipScoreMultiplier, 1 + flipCount * flipScorePower))
                    : 0);

                AddScore(ref score, scoreGain);

                AddScoreRpc(score, scoreGain);
            }

            airTime = 0f;

            velocity.y = 0;

            // Wraps the rotation speed into [0, 360) before easing it toward the slope angle.
            velocity.z = Mathf.Repeat(velocity.z, 360f);

            // The player survives while grounded only if its rotation is within
            // rotateToUpThreshold degrees of the slope; a larger mismatch, such as landing upside
            // down, ends the game on all clients.
            if (Mathf.Abs(Mathf.DeltaAngle(serverPositions[0].z, normalAngle)) <
                rotateToUpThreshold)
            {
                velocity.z =
                    Mathf.MoveTowardsAngle(velocity.z, normalAngle, deltaTime * rotateUpSpeed);
                serverPositions[0].z =
                    Mathf.MoveTowardsAngle(serverPositions[0].z, normalAngle, deltaTime * rotateUpSpeed);
            }
            else
            {
                GameOverRpc(interactingPlayersRef[0], score);

                return false;
            }
        }

        // Pushes the player out of the ground and adds an upward push shaped by the two curves, so
        // deeper contact bounces harder.
        serverPositions[0].y += distanceBelow;

        var velocitygainOverDistance =
            distanceBelow * trustForce.Evaluate(distanceBelow) * groundTrustForceMultiplier.Evaluate(offsetGroundHeight);

        velocity.y += velocitygainOverDistance;


        // Ground contact tips the player nose up on rising ground and nose down otherwise, in
        // proportion to how far it sank.
        if (goingUphill)
        {
            velocity.z += distanceBelow;
        }
        else
        {
            velocity.z -= distanceBelow;
        }

        velocity.y = Mathf.Min(velocity.y, maximumYVelocity);

        serverPositions[0] += velocity * deltaTime;

        groundedCurrentAngle += velocity.z * deltaTime;

        // Every tick ends by sending the new state to clients, which do all of the visual
        // updating.
        UpdateStatusRpc(serverPositions[0], velocity, goingUphill, offsetGroundHeight, normalAngle,
            deltaTime, isGrounded);

        return false;
    }

    [ClientRpc]
    private void UpdateStatusRpc(Vector3 position, Vector3 velocity, bool goingUphill, float currentGroundHeight,
        float normalAngle, float deltaTime, bool isGrounded)
    {
        knownPositions[0] = position;

        this.velocity = velocity;

        this.isGrounded = isGrounded;

        engineSource.mute = !isGrounded;

        // The player only moves vertically on screen; forward motion is shown by scrolling the
        // background the other way.
        playerTransform.anchoredPosition = playerStartPosition + new Vector2(0, knownPositions[0].y);

        scoreGainTransform.anchoredPosition = playerTransform.anchoredPosition + scoreGainOffset;

        tutorialTransform.anchoredPosition = playerTransform.anchoredPosition + tutorialOffset;

        playerTransform.localRotation = Quaternion.Euler(0, 0, knownPositions[0].z);

        // While the ground is falling away the shadow is moved 500 units down, out of view.
        shadowTransform.anchoredPosition = shadowStartPosition +
                                           new Vector2(0, goingUphill ? currentGroundHeight : -500);

        // Shadow shrinks with height and flattens with slope: at height 250 on flat ground it is
        // half its default size; at height 500 or a 90 degree slope it collapses to zero.
        shadowTransform.localScale = MultiplyAll(
            new Vector3(Mathf.Clamp01(1 - normalAngle / 90), 1f, 1f) *
            Mathf.Clamp01(1 - knownPositions[0].y / 500), defaultShadowScale);

        var horizontalVelocity = new Vector2(velocity.x * deltaTime, 0);

        background.anchoredPosition -= horizontalVelocity;

        fakeBackground.anchoredPosition -= horizontalVelocity;

        // Once the main tile has scrolled a full width left, both tiles jump right by one width,
        // keeping the copy directly behind it for a seamless loop.
        if (background.anchoredPosition.x < -backgroundWidth)
        {
            var fix = new Vector2(backgroundWidth, 0);
            background.anchoredPosition += fix;
            fakeBackground.anchoredPosition += fix;
        }

        foreach (var tire in tiresTransforms)
        {
            // Tires spin in proportion to the distance travelled this tick.
            tire.Rotate(Vector3.forward, velocity.x * deltaTime * tireRotationMultiplier);
        }
    }

    [ClientRpc]
    private void SetPlayersNameRpc(PlayerController player, bool dinocanMode)
    {
        playerNameText.text = player.PlayerData.username;

        for (int i = 0; i < motorbiker.Length; i++)
        {
            motorbiker[i].SetActive(!dinocanMode);
        }

        for (int i = 0; i < dinocan.Length; i++)
        {
            dinocan[i].SetActive(dinocanMode);
        }
    }

    [ClientRpc]
    private void AddScoreRpc(ulong score, ulong scoreGain)
    {
        scoreText.text = $"SCORE: {score}";

        scoreGainText.text = scoreGain.ToString();

        scoreGainText.color = Color.black;
        
        // The gain popup appears shortly after landing and hides about a second later.
        TryUtils.InvokeIn(this, 0.3f, () =>
        {
            scoreGainTransform.gameObject.SetActive(true);
        });

        TryUtils.InvokeIn(this, 1.4f, () =>
        {
            scoreGainTransform.gameObject.SetActive(false);
        });

        arcadeSource.PlayOneShot(landClip);

        // With the default scoring, a two-flip landing (1635) passes this threshold while a single
        // flip (448) does not.
        if (scoreGain > 500)
        {
            arcadeSource.PlayOneShot(highPointClip);
            scoreGainText.color = Color.yellow;
        }
    }

    [ClientRpc]
    private void GameOverRpc(PlayerController player, ulong score)
    {
        GameOver(new[] { (player.PlayerData.username, score) }, score);
    }

    public override void GameOver(IEnumerable<(string, ulong)> scoresToUpdate, object data)
    {
        base.GameOver(scoresToUpdate, data);

        // data is cast to ulong; GameOverRpc passes the score as data, so the cast holds on that
        // path.
        gameoverScoreText.text = $"SCORE: {(ulong)data}";
    }

    /// <summary>
    /// Component-wise product, used to apply the computed shadow factors to the default scale.
    /// </summary>
    private static Vector3 MultiplyAll(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
}
