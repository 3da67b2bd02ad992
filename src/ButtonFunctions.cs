/*
 * Gives UI buttons and other events set up in the editor simple public methods to call, and each
 * method passes the call to a singleton or static manager. Returning to the lobby, returning to
 * the main menu and quitting go through a confirmation popup, and the action runs only inside the
 * popup's confirm callback. Objective messages are broadcast only while a Mirror server is active.
 * Outside links open either in the system browser or in the Steam overlay.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ButtonFunctions : MonoBehaviour
{
    public void OpenSettings_Btn()
    {
        StaticInstance<InitUI>.Instance.OpenSettings_Btn();
    }

    public void Continue_Btn()
    {
        StaticInstance<InGameUI>.Instance.SetPauseStatus(false);
    }
    public void InviteFriends_Btn()
    {
        // Inviting needs a current lobby; with none, the button does nothing and shows nothing.
        if (SteamManager.CurrentLobby.HasValue)
        {
            SteamFriends.ActivateGameOverlayInviteDialog(SteamManager.CurrentLobby.Value);
        }
    }

    public void ReturnToLobby_Btn()
    {
        InitUI.PopupManager.ShowPopup(AllPopups.SureYouWantToReturnToLobby, () =>
        {
            // The pause is lifted only when ReturnToLobby reports success, so a refused return
            // leaves the pause menu open.
            if (MultiplayerNetworkManager.ReturnToLobby())
            {
                StaticInstance<InGameUI>.Instance.SetPauseStatus(false);
            }
        });
    }

    public void ReturnToMainMenu_Btn()
    {
        InitUI.PopupManager.ShowPopup(AllPopups.SureYouWantToReturnToMenu, () => MultiplayerNetworkManager.ReturnToMainMenu());
    }

    public void QuitGame_Btn()
    {
        InitUI.PopupManager.ShowPopup(AllPopups.SureYouWantToQuitGame, () =>
        {
            Debug.Log("oyun kapandi!");
            Application.Quit();
        });
    }

    public void FadeIn(float duration)
    {
        StaticInstance<InitUI>.Instance.CustomFadeIn(duration);
    }

    public void FadeOut(float duration)
    {
        StaticInstance<InitUI>.Instance.CustomFadeOut(duration);
    }

    public void ExecuteMapEvent(string mapEventName)
    {
        StaticInstanceNetworked<MapEvents>.Instance.ExecuteMapEvent(mapEventName);
    }

    public void PlayAmbienceDontThink(string ambienceName)
    {
        StaticInstance<AmbienceManager>.Instance.ActivateLayer(ambienceName, false);
    }

    public void PlayAmbienceThink(string ambienceName)
    {
        StaticInstance<AmbienceManager>.Instance.ActivateLayer(ambienceName, true);
    }

    public void StopAmbienceDontThink(string ambienceName)
    {
        StaticInstance<AmbienceManager>.Instance.DeactivateLayer(ambienceName, false);
    }

    public void StopAmbienceThink(string ambienceName)
    {
        StaticInstance<AmbienceManager>.Instance.DeactivateLayer(ambienceName, true);
    }

    public void ActivateNewObjectiveOnServer(string objectiveName)
    {
        // On a peer without an active server this is a no-op, so the same event can be bound on
        // every peer and only the host sends.
        if (!Mirror.NetworkServer.active)
        {
            return;
        }

        // SendToReady reaches only clients marked ready; complete set to false means the objective
        // is being activated rather than finished.
        Mirror.NetworkServer.SendToReady(new ObjectiveMessage()
        {
            complete = false,
            objectiveName = objectiveName,
        });
    }

    public void CompleteObjectiveOnServer(string objectiveName)
    {
        if (!Mirror.NetworkServer.active)
        {
            return;
        }

        Mirror.NetworkServer.SendToReady(new ObjectiveMessage()
        {
            complete = true,
            objectiveName = objectiveName,
        });
    }

    public void Play3DSoundAtThisPoint(AudioClip clip)
    {
        // The sound plays at this object's position as read at call time, so it does not follow
        // the object afterwards.
        AudioPooling.UseVfx().PlaySound(transform.position, clip);
    }
    public void PlayUISFX(AudioClip clip)
    {
        InitUI.PlayUISFX(clip);
    }

    public void ShakeScreen(float mag)
    {
        CameraBasics.ShakeOnce(mag);
    }

    public void SocialMedia_Plushie_Btn()
    {
        // This link opens in the operating system's default browser rather than through the Steam
        // overlay used by the buttons below.
        Application.OpenURL("https://www.makeship.com/petitions/example-plushie");
    }

    public void SocialMedia_Feedback_Btn()
    {
        Application.OpenURL(@"https://forms.gle/ExampleFeedbackForm");
    }
    public void SocialMedia_Discord_Btn()
    {
        OpenLinkThroughSteam(@"https://discord.gg/ExampleInvite");
    }
    public void SocialMedia_Youtube_Btn()
    {
        OpenLinkThroughSteam(@"https://www.youtube.com/@ExampleStudio");
    }
    public void SocialMedia_X_Btn()
    {
        OpenLinkThroughSteam(@"https://x.com/example_dev");
    }
    public void SocialMedia_LinkedIn_Btn()
    {
        OpenLinkThroughSteam(@"https://www.linkedin.com/company/example-studio");
    }

    /// <summary>
    /// Opens the page inside the Steam overlay in the default overlay mode, so it depends on the
    /// overlay being available.
    /// </summary>
    private void OpenLinkThroughSteam(string link)
    {
        SteamFriends.ActivateGameOverlayToWebPage(link, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }

}
