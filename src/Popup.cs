using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// One popup on screen, filled from its PopupScriptable; the buttons call ClickYes_Btn and
/// ClickNo_Btn. It closes on an answer and runs that answer's action.
/// </summary>
public class Popup : MonoBehaviour
{
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private TMP_Text yesText;
    [SerializeField] private TMP_Text noText;
    [SerializeField] private GameObject yesButton;
    [SerializeField] private GameObject noButton;
    [SerializeField] private GameObject closeButton;

    private Action onYes;
    private Action onNo;
    private bool isLoading;
    private bool closed;

    public void Show(PopupScriptable data, Action onYes, Action onNo, float time, bool noOnTimeout, string[] args)
    {
        this.onYes = onYes;
        this.onNo = onNo;

        FontManager.ApplyGameFontToCurrent(titleText, descriptionText, yesText, noText);
        titleText.text = data.titleText.SimpleLocalize();
        descriptionText.text = new LocalizedString(data.descriptionText.Key, args).SimpleLocalize();
        yesText.text = data.yesText.SimpleLocalize();
        noText.text = data.noText.SimpleLocalize();

        yesButton.SetActive(data.haveYesButton);
        noButton.SetActive(data.haveNoButton);
        closeButton.SetActive(data.haveCloseButton);

        if (time > 0f)
        {
            StartCoroutine(AnswerAfter(time, noOnTimeout));
        }
    }

    private IEnumerator AnswerAfter(float time, bool no)
    {
        yield return new WaitForSeconds(time);

        if (no)
        {
            ClickNo_Btn();
        }
        else
        {
            ClickYes_Btn();
        }
    }

    /// <summary>
    /// Turns this into a loading popup without buttons, which ignores answers (Enter and Escape
    /// included) and closes itself once until is done, then calls onClosed.
    /// </summary>
    public void SetAsLoadingPopup(CustomYieldInstruction until, Action onClosed = null)
    {
        isLoading = true;
        yesButton.SetActive(false);
        noButton.SetActive(false);
        closeButton.SetActive(false);
        StartCoroutine(CloseWhenDone());

        IEnumerator CloseWhenDone()
        {
            yield return until;
            Close();
            onClosed?.Invoke();
        }
    }

    /// <summary>
    /// Appends a line to the description.
    /// </summary>
    public void AddToDescription(string text)
    {
        descriptionText.text += "\n" + text;
    }

    public void ClickYes_Btn()
    {
        if (isLoading || closed)
        {
            return;
        }

        Close();
        onYes?.Invoke();
    }

    public void ClickNo_Btn()
    {
        if (isLoading || closed)
        {
            return;
        }

        Close();
        onNo?.Invoke();
    }

    private void Close()
    {
        closed = true;
        InitUI.PopupManager.Remove(this);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        InitUI.PopupManager.Remove(this);
    }
}
