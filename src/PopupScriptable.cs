/*
 * Asset describing one popup: its identifier, its localized texts, which buttons appear and
 * whether it is a notification.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PopupManager/New Popup")]
public class PopupScriptable : ScriptableObject
{
    public AllPopups popup;
    public LocalizedString titleText;
    public LocalizedString descriptionText;
    public LocalizedString yesText;
    public LocalizedString noText;
    public bool haveYesButton = false;
    public bool haveNoButton = false;
    public bool haveCloseButton = false;
    public bool isNotification = false;
}
