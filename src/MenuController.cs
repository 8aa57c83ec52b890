/*
 * Controls the game's UI: start screen, HUD, level-passed banner, reward panel and floating combo
 * texts. FadeIn and FadeOut coroutines show and hide panels by driving a CanvasGroup's alpha and
 * toggling the GameObject. They can chain a callback when done, which is how the start menu hands
 * over to the HUD and the level-passed banner hides itself after appearing. GameManager feeds it
 * level, score and progress values.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MySingleton<MenuController>
{
    [Header("START MENU")]
    public GameObject startMenu;
    public TextMeshProUGUI totalScore;
    public TextMeshProUGUI curLevel;
    [Header("LEVEL PASS MENU")]
    public GameObject levelPassedMenu;
    public TextMeshProUGUI levelPassedInfo;
    /// <summary>
    /// Used only as a format template; its text goes to string.Format with the level number.
    /// </summary>
    StringBuilder sb = new StringBuilder("LEVEL {0} PASSED", 10);

    [Header("HUD MENU")]
    public GameObject hudMenu;
    public TextMeshProUGUI hudScore;
    public TextMeshProUGUI hudLevel;
    public Slider hudLevelProgress;

    [Header("COMBO")]
    [SerializeField] GameObject ComboBoxPanel = null;
    [SerializeField] GameObject prebafComboTxt = null;
    public string[] MotivationString;
    public string[] ShortPointCombox;

    [Header("REWARD MENU")]
    [SerializeField]
    GameObject RewardPanel = null;
    [SerializeField]
    CanvasGroup RewardPanelCanvasGrp = null;


    public void SetTotalScoreStart(int val)
    {
        totalScore.text = "TOTAL SCORE\n" + val;
    }
    public void SetStartLevel(int val)
    {
        curLevel.text = val.ToString();
    }

    public void SetLevelProgressMax(int val)
    {
        // The slider is optional; without one, progress calls do nothing.
        if (hudLevelProgress)
        {
            hudLevelProgress.maxValue = val;
        }
    }

    public void UpdateLevelProgress(int val)
    {
        if (hudLevelProgress)
        {
            hudLevelProgress.value = val;
        }
    }
    public void SetHudLevel(int levelNum)
    {
        hudLevel.text = "Level " + levelNum;
    }

    public void UpdateHudScore(int score)
    {
        hudScore.text = score.ToString();
        // Scale is set back to 1 when the punch finishes.
        hudScore.transform.DOPunchScale(new Vector3(.5f, .5f, .5f), 0.1f).OnComplete(() => { hudScore.transform.localScale = Vector3.one; });
    }

    public void HideStartMenu()
    {
        // Fades only a start menu that is showing. The HUD is shown after the fade, because
        // ShowHUDMenu does nothing while the start menu is active.
        if (startMenu.activeInHierarchy) { StartCoroutine(FadeOut(0.3f, startMenu, startMenu.GetComponent<CanvasGroup>(), () => { ShowHUDMenu(); })); }
    }

    public void ShowStartMenu()
    {
        StartCoroutine(FadeIn(1f, startMenu, startMenu.GetComponent<CanvasGroup>()));
    }

    public void HideLevelPassMenu(float time = 1f)
    {
        if (levelPassedMenu.activeInHierarchy) { StartCoroutine(FadeOut(time, levelPassedMenu, levelPassedMenu.GetComponent<CanvasGroup>())); }
    }

    public void ShowLevelPassMenu(string levelNum, float timeIn = 1f, float timeOut = 1f)
    {
        levelPassedInfo.text = string.Format(sb.ToString(), levelNum);
        StartCoroutine(FadeIn(timeIn, levelPassedMenu, levelPassedMenu.GetComponent<CanvasGroup>(), () => { HideLevelPassMenu(timeOut); }));
    }

    public void HideHUDMenu()
    {
        StartCoroutine(FadeOut(0.5f, hudMenu, hudMenu.GetComponent<CanvasGroup>()));
    }

    public void ShowHUDMenu()
    {
        if (!startMenu.activeInHierarchy) { StartCoroutine(FadeIn(0.5f, hudMenu, hudMenu.GetComponent<CanvasGroup>())); }
    }

    public void ShowRewardMenu()
    {
        // Without a ready reward, the panel is simply deactivated rather than faded.
        if (LanteroAdsMgr.Instance.isRewardReady())
        {
            StartCoroutine(FadeIn(0.3f, RewardPanel, RewardPanelCanvasGrp));
        }
        else
        {
            RewardPanel.SetActive(false);
        }
    }

    public void HideReward()
    {
        StartCoroutine(FadeOut(0.3f, RewardPanel, RewardPanelCanvasGrp));
    }

    /// <summary>
    /// Alpha falls from 1 to 0 over time seconds; the last frame can push the factor past 1, which
    /// Mathf.Lerp clamps. The object is deactivated and the callback run after the fade, or at once
    /// when time is 0.
    /// </summary>
    IEnumerator FadeOut(float time, GameObject go, CanvasGroup canvasGrp, Action onFinishEvent = null)
    {
        float t = 0;

        while (t < time)
        {
            t += Time.deltaTime;
            float factor = t / time;
            canvasGrp.alpha = Mathf.Lerp(1, 0, factor);
            yield return null;
        }

        go.SetActive(false);
        onFinishEvent?.Invoke();
    }

    /// <summary>
    /// Activates the object first so the fade can be seen. With time 0 the loop is skipped and
    /// alpha is left as it was.
    /// </summary>
    IEnumerator FadeIn(float time, GameObject go, CanvasGroup canvasGrp, Action onFinishEvent = null)
    {
        go.SetActive(true);
        float t = 0;

        while (t < time)
        {
            t += Time.deltaTime;
            float factor = t / time;
            canvasGrp.alpha = Mathf.Lerp(0, 1, factor);
            yield return null;
        }
        onFinishEvent?.Invoke();
    }

    /// <summary>
    /// Spawns a combo text at a random spot within ±120 by ±220 with a random bright colour, and
    /// shakes it half the time. It is destroyed after its current animation clip's length, or after
    /// 0.5 seconds if no clip is playing. An empty _text keeps the prefab's text.
    /// </summary>
    public void ShowCombo(string _text = "", int scoreEarned = 2)
    {
        Vector3 comboPos = new Vector3(UnityEngine.Random.Range(-120, 120), UnityEngine.Random.Range(-220, 220), prebafComboTxt.transform.position.z);
        GameObject go = Instantiate(prebafComboTxt, comboPos, prebafComboTxt.transform.rotation);
        // Passing false keeps the local values, so comboPos ends up as a position relative to the
        // panel.
        go.transform.SetParent(ComboBoxPanel.transform, false);
        go.GetComponent<TextMeshProUGUI>().color = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f);
        Animator comboPanelAnimator = go.GetComponent<Animator>();
        if (_text.Length > 0)
        {
            go.GetComponent<TextMeshProUGUI>().text = _text;
        }

        if (UnityEngine.Random.Range(0, 2) == 1)
        {
            go.transform.DOShakeRotation(.5f, 90, 10, 90, true);
        }

        if (comboPanelAnimator.GetCurrentAnimatorClipInfo(0).Length > 0)
        {
            Destroy(go, comboPanelAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        }
        else
        {
            Destroy(go, 0.5f);
        }
    }
}
