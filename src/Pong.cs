#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.Events;
using TMPro;
using System;
using System.Linq;
using Mirror;

public class Pong : ArcadeBase
{
    private const float TICK_INTERVAL = 0.05f;

    #region Variables
    #region Serialized Variables
    [SerializeField, Range(0f, 1f)] private float ballClampY = 0.5f;
    [SerializeField] private int winAt = 10;
    [Space]
    [SerializeField] private float screenMinMaxY = 205f;
    [Space]
    [SerializeField] private float minMaxAnchorPoint = 165f;
    [SerializeField] private float playerWinMinMax = 270f;
    [Space]
    [SerializeField] private float playerWidth = 50f;
    [SerializeField] private float playerHeight = 200f;
    [SerializeField] private float ballSize = 16f;
    [SerializeField] private AudioClip goalClip;

    [SerializeField] private AudioClip collisionClip;
    [SerializeField] private AudioSource collisionSource;

    [Space]
    [SerializeField] private GameObject player1Tutorial;
    [SerializeField] private GameObject player2Tutorial;

    [SerializeField] private RectTransform player1;
    [SerializeField] private RectTransform player2;
    [SerializeField] private RectTransform ball;
    [SerializeField] private TMP_Text player1PointsText;
    [SerializeField] private TMP_Text player2PointsText;
    [SerializeField] private TMP_Text player1ScoreText;
    [SerializeField] private TMP_Text player2ScoreText;
    [SerializeField] private TMP_Text gameoverSituationText;

    [Space]
    [SerializeField] private bool controllingPlayer1;
    [SerializeField] private PlayType playType;

    [Space]
    [SerializeField, ShowOnly] private ulong player1Score = 0;
    [SerializeField, ShowOnly] private ulong player2Score = 0;
    [SerializeField, ShowOnly] private int player1Points = 0;
    [SerializeField, ShowOnly] private int player2Points = 0;
    private int player1GoalStreak = 0;
    private int player2GoalStreak = 0;
    private int player1SaveStreak = 0;
    private int player2SaveStreak = 0;

    [Space]
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private float ballMoveSpeed = 200f;
    [SerializeField] private float botErrorMargin = 16f;

    [SerializeField] private Vector2 ballMoveDirection; 
    #endregion
    #region Private Variables
    [SerializeField] private Vector2 playerSizeHalf;
    [SerializeField] private Vector2[] lastPositions;
    [SerializeField] private Vector2[] knownPositions;
    [SerializeField] private Vector2[] serverPositions;
    private float lerpTimer = 0f;
    [SerializeField] private int iterations = 4;
    private Vector2 player1StartPosition;
    private Vector2 player2StartPosition;

    public enum PlayType
    {
        AllBots, BotsVsPlayers, AllPlayers
    }
    PongSyncDetails syncDetails;
    [System.Flags]
    enum PongSyncDetails
    {
        None = 0,
        Collision = 1 << 0,
        Goal = 1 << 1,

    } 
    #endregion
    #endregion
    #region Core
    protected override float TickInterval => TICK_INTERVAL;
    #region Initialization
    protected override void Initialize()
    {
        playerSizeHalf = new Vector2(playerWidth * 0.5f, playerHeight * 0.5f);
        player1StartPosition = player1.anchoredPosition;
        player2StartPosition = player2.anchoredPosition;
        lastPositions = new Vector2[] { player1StartPosition, player2StartPosition, Vector2.zero };
        knownPositions = new Vector2[] { player1StartPosition, player2StartPosition, Vector2.zero };
        serverPositions = new Vector2[] { player1StartPosition, player2StartPosition, Vector2.zero };
    } 
    #endregion
    #region Player Assignment
    private void UpdateControllables()
    {
        switch (playType)
        {
            case PlayType.AllBots:
                break;
            case PlayType.BotsVsPlayers:
                break;
            case PlayType.AllPlayers:
                break;
            default:
                break;
        }
    } 
    #endregion
    #region Game Logic
    protected override void StartGameLogic()
    {
        ResetGameState();
        ResetBallVelocity(controllingPlayer1);
        UpdateControllables();
        player1Tutorial.SetActive(false);
        player2Tutorial.SetActive(false);

        if (playType == PlayType.AllPlayers)
        {
            player1Tutorial.SetActive(true);
            player2Tutorial.SetActive(true);
        }
        else
        {
            if (controllingPlayer1)
            {
                player1Tutorial.SetActive(true);
            }
            else
            {
                player2Tutorial.SetActive(true);
            }
        }

        TryUtils.InvokeIn(this, 2.5f, delegate
        {
            player1Tutorial.SetActive(false);
            player2Tutorial.SetActive(false);
        });

        player1PointsText.text = player1Points.ToString();
        player2PointsText.text = player2Points.ToString();
        player1ScoreText.text = player1Score.ToString();
        player2ScoreText.text = player2Score.ToString();
        player1.anchoredPosition = knownPositions[0];
        player2.anchoredPosition = knownPositions[1];
        ball.anchoredPosition = knownPositions[2];
        lerpTimer = 0f;
    }

    protected override void EndGameLogic()
    {

    }

    public float GetBotInput(bool isPlayer1)
    {
        float verticalDistance;
        Vector2 playerPosition = isPlayer1 ? serverPositions[0] : serverPositions[1];
        if (ballMoveDirection.x > 0f && !isPlayer1 || ballMoveDirection.x < 0.0f & isPlayer1)
        {
            verticalDistance = (serverPositions[2].y - playerPosition.y);
            verticalDistance = Mathf.Abs(verticalDistance) < (playerHeight * 0.5f) + botErrorMargin ? 0f : verticalDistance;
        }
        else
        {
            verticalDistance = 0f;
        }
        return verticalDistance;
    }

    /// <summary>
    /// Server step for one tick: paddles move by their player's vertical input (bots by GetBotInput),
    /// then the ball moves in `iterations` sub-steps so it cannot pass through a paddle. Returns true
    /// on a bounce or a goal, which OnSerialize sends with syncDetails.
    /// </summary>
    protected override bool TickServer(PlayerInput[] inputs, float deltaTime)
    {
        syncDetails = PongSyncDetails.None;
        // Against bots, seat 0 steers the paddle chosen by controllingPlayer1.
        bool player1IsBot = playType == PlayType.AllBots || playType == PlayType.BotsVsPlayers && !controllingPlayer1;
        bool player2IsBot = playType == PlayType.AllBots || playType == PlayType.BotsVsPlayers && controllingPlayer1;
        float player1Input = player1IsBot ? GetBotInput(true) : inputs[0].z;
        float player2Input = player2IsBot ? GetBotInput(false) : inputs[playType == PlayType.AllPlayers ? 1 : 0].z;
        MovePlayer(ref serverPositions[0], player1Input, deltaTime);
        MovePlayer(ref serverPositions[1], player2Input, deltaTime);
        ulong[] gameOverScores = null;
        int gameOverSituation = 0;

        for (int i = 0; i < iterations; i++)
        {
            serverPositions[2] += ballMoveSpeed * deltaTime / iterations * ballMoveDirection;
            if (Mathf.Abs(serverPositions[2].y) > screenMinMaxY && Math.Sign(serverPositions[2].y) == Math.Sign(ballMoveDirection.y))
            {
                ballMoveDirection.y = -ballMoveDirection.y;
                syncDetails |= PongSyncDetails.Collision;
            }

            // Only the paddle the ball moves toward can return it, and only from its front.
            bool towardPlayer1 = ballMoveDirection.x < 0f;
            if (CheckCollision(serverPositions[towardPlayer1 ? 0 : 1], out Vector2 newDirection) && newDirection.x * ballMoveDirection.x < 0f)
            {
                newDirection.y = Mathf.Clamp(newDirection.y, -ballClampY, ballClampY);
                ballMoveDirection = newDirection.normalized * ballMoveDirection.magnitude;
                if (towardPlayer1)
                {
                    AddScore(ref player1Score, (ulong)(10 * ++player1SaveStreak));
                }
                else
                {
                    AddScore(ref player2Score, (ulong)(10 * ++player2SaveStreak));
                }
                syncDetails |= PongSyncDetails.Collision;
            }

            if (Mathf.Abs(serverPositions[2].x) > playerWinMinMax)
            {
                bool player1Win = serverPositions[2].x > 0f;
                if (player1Win)
                {
                    player1Points++;
                    AddScore(ref player1Score, (ulong)(100 * ++player1GoalStreak));
                }
                else
                {
                    player2Points++;
                    AddScore(ref player2Score, (ulong)(100 * ++player2GoalStreak));
                }
                syncDetails |= PongSyncDetails.Goal;
                if (Math.Max(player1Points, player2Points) < winAt)
                {
                    ResetBall(player1Win);
                }
                else
                {
                    // Against bots seat 0 holds the human's paddle, so its score comes first.
                    gameOverScores = playType != PlayType.AllPlayers && !controllingPlayer1 ? new[] { player2Score, player1Score } : new[] { player1Score, player2Score };
                    gameOverSituation = playType == PlayType.BotsVsPlayers ? (player1Win == controllingPlayer1 ? 2 : 3) : (player1Win ? 0 : 1);
                }
                break;
            }
        }

        UpdatePlayerPositionsRpc(serverPositions[0], serverPositions[1], serverPositions[2]);
        if (syncDetails == PongSyncDetails.None)
        {
            return false;
        }

        // The host gets no OnDeserialize, so it plays this tick's sounds and shows the texts here.
        if ((syncDetails & PongSyncDetails.Goal) == PongSyncDetails.Goal)
        {
            arcadeSource.PlayOneShot(goalClip);
        }
        if ((syncDetails & PongSyncDetails.Collision) == PongSyncDetails.Collision)
        {
            PlayCollisionSound();
        }
        player1PointsText.text = player1Points.ToString();
        player2PointsText.text = player2Points.ToString();
        player1ScoreText.text = player1Score.ToString();
        player2ScoreText.text = player2Score.ToString();
        // The final goal reaches the texts first; the game over then resets the game.
        if (gameOverScores != null)
        {
            GameOverRpc(interactingPlayersRef, gameOverScores, gameOverSituation);
        }
        return true;
    }
    #endregion
    #region Local Logic
    #region Interpolation
    protected override void Interpolate(float deltaTime)
    {
        lerpTimer += deltaTime;
        float lerpValue = lerpTimer / TICK_INTERVAL;
        this.player1.anchoredPosition = Vector2.Lerp(lastPositions[0], knownPositions[0], lerpValue);
        this.player2.anchoredPosition = Vector2.Lerp(lastPositions[1], knownPositions[1], lerpValue);
        this.ball.anchoredPosition = Vector2.Lerp(lastPositions[2], knownPositions[2], lerpValue);
    }
    #endregion
    #region Physics
    private void PlayCollisionSound()
    {
        collisionSource.pitch = UnityEngine.Random.Range(0.9f, 1.2f);
        collisionSource.clip = collisionClip;
        collisionSource.Play();
    }

    private void MovePlayer(ref Vector2 vec, float moveInput, float deltaTime)
    {
        vec += deltaTime * moveSpeed * new Vector2(0f, Math.Sign(moveInput));
        vec = new Vector2(vec.x, Mathf.Clamp(vec.y, -minMaxAnchorPoint, minMaxAnchorPoint));
    }

    private void ResetBall(bool player1Win)
    {
        if (player1Win)
        {
            player2GoalStreak = 0;
            player2SaveStreak = 0;
        }
        else
        {
            player1GoalStreak = 0;
            player1SaveStreak = 0;
        }
        knownPositions[2] = lastPositions[2] = serverPositions[2] = Vector2.zero;

        ballMoveDirection = Vector2.zero;

        ResetBallVelocity(player1Win);
    }

    private void ResetBallVelocity(bool moveToSide)
    {
        ballMoveDirection.x = Mathf.Abs((UnityEngine.Random.value * 2f) - 1f) * (moveToSide ? -1f : 1f);
        ballMoveDirection.y = Mathf.Clamp((UnityEngine.Random.Range(0.5f, 1f) * Mathf.Sign((UnityEngine.Random.value * 2f) - 1f)), -ballClampY, ballClampY);
        ballMoveDirection = ballMoveDirection.normalized * 0.5f;
    }
    #endregion
    #region Reset
    public override void ResetGameState()
    {
        ballMoveDirection = Vector2.zero;
        
        player1Points = player2Points = 0;
        player1Score = player2Score = 0;
        player1GoalStreak = player2GoalStreak = player1SaveStreak = player2SaveStreak = 0;
        knownPositions[0] = lastPositions[0] = serverPositions[0] = player1StartPosition; knownPositions[1] = lastPositions[1] = serverPositions[1] = player2StartPosition; knownPositions[2] = lastPositions[2] = serverPositions[2] = Vector2.zero;
        lerpTimer = 0f;
        player1.anchoredPosition = knownPositions[0];
        player2.anchoredPosition = knownPositions[1];
        ball.anchoredPosition = knownPositions[2];
    }
    #endregion
    #region Collision Checks
    private bool CheckCollision(Vector2 targettedPlayerPosition, out Vector2 newDirection)
    { 
        Bounds player1AABB = new();
        player1AABB.SetMinMax(targettedPlayerPosition - playerSizeHalf, targettedPlayerPosition + playerSizeHalf);
        Bounds ballAABB1 = new(serverPositions[2], new Vector3(ballSize, ballSize));
        if (ballAABB1.Intersects(player1AABB))
        {
            newDirection = (ballAABB1.center - player1AABB.center).normalized;
            return true;
        }
        else
        {
            newDirection = Vector2.zero;
            return false;
        } 
    }
    #endregion 
    #endregion
    #region RPCS
    [ClientRpc]
    private void GameOverRpc(PlayerController[] players, ulong[] scores, int situationIndex)
    {
        GameOver(players.Zip(scores, (player, score) => (player, score))
            .Where(x => x.player != null)
            .Select(x => (x.player.PlayerData.username, x.score)), situationIndex);
    }

    public override void GameOver(IEnumerable<(string, ulong)> scoresToUpdate, object data)
    {
        base.GameOver(scoresToUpdate, data);
        if (data is int situationIndex)
        {
            switch (situationIndex)
            {
                case 0:
                    gameoverSituationText.text = "PLAYER 1 WON!";
                    break;
                case 1:
                    gameoverSituationText.text ="PLAYER 2 WON!";
                    break;
                case 2:
                    gameoverSituationText.text = "YOU WON!";
                    break;
                case 3:
                    gameoverSituationText.text = "YOU LOST!";
                    break;
                default:
                    break;
            }
        }
    }

    [ClientRpc]
    private void UpdatePlayerPositionsRpc(Vector2 player1Pos, Vector2 player2Pos, Vector2 ballPosition)
    {
        for (int i = 0; i < 3; i++)
        {
            lastPositions[i] = knownPositions[i];
        }
        knownPositions[0] = player1Pos;
        knownPositions[1] = player2Pos;
        knownPositions[2] = ballPosition;
        lerpTimer = 0f;
    }
    #endregion
    #region Cabinet Settings
    public override void OnPlayerTypeSelection(int selectionIndex)
    {
        this.playType = selectionIndex == 0 ? PlayType.BotsVsPlayers : PlayType.AllPlayers;
    }
    #endregion
    #region Mirror
    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        base.OnSerialize(writer, initialState);
        if (!initialState && state == ArcadeState.InGame)
        {
            writer.WriteByte((byte)syncDetails);
            writer.WriteVector2(serverPositions[2]);
            writer.WriteVector2(ballMoveDirection);
            writer.WriteInt(player1Points);
            writer.WriteInt(player2Points);
            writer.WriteULong(player1Score);
            writer.WriteULong(player2Score);
        }
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (!initialState && state == ArcadeState.InGame)
        {
            syncDetails = (PongSyncDetails)reader.ReadByte();
            if ((syncDetails & PongSyncDetails.Goal) == PongSyncDetails.Goal)
            {
                arcadeSource.PlayOneShot(goalClip);
            }
            if ((syncDetails & PongSyncDetails.Collision) == PongSyncDetails.Collision)
            {
                PlayCollisionSound();
            }
            ball.anchoredPosition = reader.ReadVector2();
            ballMoveDirection = reader.ReadVector2();
            player1Points = reader.ReadInt();
            player2Points = reader.ReadInt();
            player1Score = reader.ReadULong();
            player2Score = reader.ReadULong();
            lastPositions[2] = knownPositions[2] = ball.anchoredPosition;
            player1PointsText.text = player1Points.ToString();
            player2PointsText.text = player2Points.ToString();
            player1ScoreText.text = player1Score.ToString();
            player2ScoreText.text = player2Score.ToString();
        }
    }
    #endregion
    #endregion
}
