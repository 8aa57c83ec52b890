/*
 * Tests the game's level flow through a Scene harness. Every test starts from Load, which wipes
 * saved settings and builds a fresh Scene, and most then step the engine until the game is Playing
 * before checking walls, obstacles, menus and saved prefs. Reaching the finish is faked by sending
 * the player an OnTriggerEnter carrying the finish collider. Timed effects such as fades, the
 * score punch and combo copies are checked by running fixed frame counts. PlayerPrefs, singletons,
 * the static GameStateChanged event and SystemInfo outlive a test, so handlers are unsubscribed
 * and values restored inside the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's scene and saved settings are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static Scene Load(int savedLevel = 0)
    {
        // Clearing first means a value saved by an earlier test cannot leak in; with savedLevel 0
        // the game falls back to its own starting level.
        PlayerPrefs.DeleteAll();
        if (savedLevel > 0) { PlayerPrefs.SetInt("MaxPassedLevel", savedLevel); }
        return new Scene();
    }

    // The used walls, top down.
    static Transform[] Walls(Scene scene)
    {
        // The zone section's container also carries a WallController, so it is dropped by name;
        // inactive pooled walls are skipped because GetComponentsInChildren leaves out inactive
        // objects by default.
        return scene.walls.GetComponentsInChildren<WallController>().Where(w => w.gameObject.name != "Section").Select(w => w.transform).ToArray();
    }

    static void Finish(Scene scene)
    {
        // Drives the player's trigger handler directly, as if it had touched the finish, so no
        // physics step is needed.
        scene.player.gameObject.SendMessage("OnTriggerEnter", scene.game.finishTrans.GetComponent<Collider>());
    }

    static Color Background() => ChangeBackColor.Instance.GetComponent<Camera>().backgroundColor;

    [Fact]
    public void StartGame_SavesLevelOneAndPlaysItsWalls()
    {
        Scene scene = Load();
        scene.RunUntilPlaying();

        Assert.Equal(1, PlayerPrefs.GetInt("MaxPassedLevel"));
        Assert.Equal("TOTAL SCORE\n0", scene.menu.totalScore.text);
        Assert.Equal("1", scene.menu.curLevel.text);
        Assert.Equal("Level 1", scene.menu.hudLevel.text);
        Assert.Equal("0", scene.menu.hudScore.text);
        Assert.Equal(GameState.Playing, scene.game.GameState);
        Assert.NotEqual(default(Color), Background());
        Transform[] walls = Walls(scene);
        // With 8 walls the y values run -6, -10 … -34, so the finish sits at -34, the progress bar
        // max is 34 and the obstacle step is (-34 + 2) / 3, about -10.67.
        Assert.InRange(walls.Length, 6, 8);
        Assert.Equal(walls.Select((w, i) => -6f - 4 * i), walls.Select(w => w.localPosition.y));
        float finishY = scene.game.finishTrans.localPosition.y;
        Assert.Equal(walls.Last().localPosition.y, finishY);
        Assert.Equal(-finishY, scene.menu.hudLevelProgress.maxValue);
        float step = (finishY + 2) / 3;
        Assert.Equal(new[] { step, 2 * step, 3 * step }, scene.obstacles.GetComponentsInChildren<Collider>().Select(o => o.transform.localPosition.y));
        Assert.All(walls, w => Assert.Equal(new Color(0.3f, 0.3f, 0.9f), w.GetComponentsInChildren<Renderer>()[0].materials[1].color));
    }

    [Fact]
    public void FinishLevel_SavesTheScoreResetsTheLevelAndPlaysTheNext()
    {
        Scene scene = Load();
        scene.RunUntilPlaying();
        scene.game.ScoreIncrease(5);
        scene.feverEffect.SetActive(true);
        // A fragment is moved and hidden so the test can check that finishing the level puts it
        // back at the origin and shows it again.
        Transform fragment = scene.game.finishTrans.GetComponentsInChildren<FraggedController>()[0].transform.GetChild(0);
        fragment.localPosition = new Vector3(3f, 1f, 0f);
        fragment.gameObject.SetActive(false);
        Color background = Background();
        List<GameState> states = new List<GameState>();
        // The event is static, so the handler is removed straight after the call to keep later
        // tests from appending to this list.
        GameManager.GameStateChanged += states.Add;

        Finish(scene);
        GameManager.GameStateChanged -= states.Add;

        // Finishing fires PassLevel and then Prepare; Playing only follows once the engine runs
        // again.
        Assert.Equal(new[] { GameState.PassLevel, GameState.Prepare }, states);
        Assert.Equal(5, PlayerPrefs.GetInt("GlobalScore"));
        Assert.Equal(0, scene.game.GetCurScore());
        Assert.Equal("0", scene.menu.hudScore.text);
        Assert.False(scene.feverEffect.activeSelf);
        Assert.True(fragment.gameObject.activeSelf);
        Assert.Equal(Vector3.zero, fragment.localPosition);
        Assert.Equal(2, PlayerPrefs.GetInt("MaxPassedLevel"));
        Assert.True(scene.game.finishTxtInfo.activeSelf);
        scene.RunUntilPlaying();
        Assert.Equal("Level 2", scene.menu.hudLevel.text);
        Assert.Equal(10, Walls(scene).Length);
        Assert.NotEqual(background, Background());
    }

    [Fact]
    public void Score_AddsUpAndThePunchSettlesBackToScaleOne()
    {
        Scene scene = Load();
        scene.RunUntilPlaying();
        Transform hudScore = scene.menu.hudScore.transform;

        scene.game.ScoreIncrease(3);
        Engine.RunFrames(2);
        // Two frames in, the punch is still mid-animation; the second increase and ten more frames
        // must settle it back to exactly 1.
        Assert.NotEqual(1f, hudScore.localScale.x);
        scene.game.ScoreIncrease(4);
        Engine.RunFrames(10);

        Assert.Equal(7, scene.game.GetCurScore());
        Assert.Equal("7", scene.menu.hudScore.text);
        Assert.Equal(new Vector3(1f, 1f, 1f), hudScore.localScale);
    }

    [Fact]
    public void Menus_FadeInAndOut()
    {
        Scene scene = Load();
        scene.RunUntilPlaying();
        MenuController menu = scene.menu;
        // StartGame asked for the HUD while the start menu was up.
        Assert.False(menu.hudMenu.activeSelf);

        menu.HideStartMenu();
        Engine.RunFrames(50);
        Assert.False(menu.startMenu.activeSelf);
        Assert.True(menu.hudMenu.activeSelf);
        Assert.Equal(1f, menu.hudMenu.GetComponent<CanvasGroup>().alpha);

        menu.ShowLevelPassMenu("4", 0.2f, 0.2f);
        Engine.RunFrames(5);
        Assert.Equal("LEVEL 4 PASSED", menu.levelPassedInfo.text);
        Assert.True(menu.levelPassedMenu.activeSelf);
        Engine.RunFrames(20);
        Assert.False(menu.levelPassedMenu.activeSelf);

        menu.HideHUDMenu();
        menu.ShowStartMenu();
        Engine.RunFrames(60);
        Assert.False(menu.hudMenu.activeSelf);
        Assert.True(menu.startMenu.activeSelf);

        menu.UpdateLevelProgress(12);
        Assert.Equal(12f, menu.hudLevelProgress.value);
        // With the slider removed, both calls must still return without throwing, or the test
        // fails.
        menu.hudLevelProgress = null;
        menu.SetLevelProgressMax(5);
        menu.UpdateLevelProgress(5);
    }

    [Fact]
    public void RewardPrompt_ShowsOnlyWhenARewardedAdIsReady()
    {
        Scene scene = Load();
        scene.rewardPanel.SetActive(true);

        // With no rewarded ad ready, the call hides a panel that was already showing instead of
        // leaving it up.
        scene.menu.ShowRewardMenu();
        Assert.False(scene.rewardPanel.activeSelf);

        LanteroAdsMgr.Instance.rewardReady = true;
        scene.menu.ShowRewardMenu();
        Engine.RunFrames(20);
        Assert.True(scene.rewardPanel.activeSelf);
        Assert.Equal(1f, scene.rewardPanel.GetComponent<CanvasGroup>().alpha);

        scene.menu.HideReward();
        Engine.RunFrames(20);
        Assert.False(scene.rewardPanel.activeSelf);
    }

    [Fact]
    public void Combo_ShowsAColouredCopyForItsClipLength()
    {
        Scene scene = Load();

        scene.menu.ShowCombo("PERFECT");
        scene.menu.ShowCombo();
        TextMeshProUGUI[] combos = scene.comboPanel.GetComponentsInChildren<TextMeshProUGUI>();
        Assert.Equal(new[] { "PERFECT", "COMBO" }, combos.Select(c => c.text));
        Assert.All(combos, c => Assert.Equal(1f, c.color.a));
        // Both copies still exist after 35 frames and are gone after 41, so their lifetime falls
        // between those frame counts.
        Engine.RunFrames(35);
        Assert.Equal(2, scene.comboPanel.transform.childCount);
        Engine.RunFrames(6);
        Assert.Equal(0, scene.comboPanel.transform.childCount);

        // With no clip playing, it is gone after 0.5 s.
        scene.comboText.GetComponent<Animator>().clip = null;
        scene.menu.ShowCombo();
        Engine.RunFrames(26);
        Assert.Equal(0, scene.comboPanel.transform.childCount);
    }

    [Fact]
    public void Singletons_FindTheSceneObjectAndStateChangesFireOnce()
    {
        Scene scene = Load();
        Assert.Same(scene.menu, MenuController.Instance);
        List<GameState> states = new List<GameState>();
        GameManager.GameStateChanged += states.Add;
        scene.RunUntilPlaying();
        GameManager.GameStateChanged -= states.Add;
        Assert.Equal(new[] { GameState.Prepare, GameState.Playing }, states);

        // Console.Error is swapped out so the missing-singleton message can be read, then restored
        // for the remaining tests.
        TextWriter stderr = Console.Error;
        StringWriter error = new StringWriter();
        Console.SetError(error);
        UnityEngine.Object.Destroy(TriggerFever.Instance.gameObject);
        // After the object is destroyed, Instance finds nothing in the scene, returns null and
        // writes the error checked below.
        Assert.Null(TriggerFever.Instance);
        Console.SetError(stderr);
        Assert.Contains("TriggerFever is needed in the scene", error.ToString());
    }

    [Fact]
    public void ZoneLevel_PushesObstaclesOutOfTheGapAndTurnsTheSection()
    {
        Scene scene = Load(2);
        scene.RunUntilPlaying();

        Transform[] walls = Walls(scene);
        // The fifth to eighth walls are the section's first four children, so the section starts
        // at index 4.
        Transform section = walls[4].parent;
        Assert.Equal(walls.Skip(4).Take(4), Enumerable.Range(0, 4).Select(section.GetChild));
        // Rounding hides float noise in the Euler angle; either a left or a right quarter turn is
        // accepted.
        Assert.Contains(MathF.Round(section.localRotation.eulerAngles.y), new[] { 90f, 270f });
        // Zone walls take the zone colour, the others the level's.
        Assert.Equal(new[] { 5, 6, 7 }, Enumerable.Range(0, walls.Length)
            .Where(i => walls[i].GetComponentsInChildren<Renderer>()[0].materials[1].color.Equals(new Color(1f, 0.8f, 0f))));
        // Finish -42 and three obstacles: -13.3 falls in the empty wall's gap (-14 to -10) and is
        // pushed 5 down; -26.7 falls in the section.
        float[] free = scene.obstacles.GetComponentsInChildren<Collider>().Select(o => o.transform.localPosition.y).ToArray();
        Assert.Equal(-18.33f, free[0], 2);
        Assert.Equal(-40f, free[1], 2);
        // Walls 4 to 7 sit at -22, -26, -30 and -34, so -26.67 falls inside the section and that
        // obstacle is moved under it, which is why only two obstacles remain free.
        Assert.Equal(-26.67f, section.GetComponentsInChildren<Collider>().Single().transform.localPosition.y, 2);
    }

    [Fact]
    public void ZoneLevel_AfterAsManyPlainWallsAndWithNoObstacles_StillBuildsAndTurnsItsSection()
    {
        Scene scene = Load();
        // Reads the private level table through reflection and changes the entry at index 2 before
        // the first level starts, so the level played after finishing level 1 is built from this
        // data.
        LevelData level2 = ((LevelData[])typeof(GameManager).GetField("levelsData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene.game))[2];
        // No empty walls, 8 to 9 walls and no obstacles leave the section as the only special
        // part, and it must still be built at the fifth wall and rotated.
        level2.emptyWalls = new EmtpyWallData[0];
        level2.MinWalls = 8;
        level2.MaxWalls = 9;
        level2.Obstacles = new ObstacleData[0];
        scene.RunUntilPlaying();
        Finish(scene);
        scene.RunUntilPlaying();

        Transform section = Walls(scene)[4].parent;
        Assert.Equal("Section", section.gameObject.name);
        Assert.Contains(MathF.Round(section.localRotation.eulerAngles.y), new[] { 90f, 270f });
    }

    [Fact]
    public void LastLevel_StaysTheLastAndTheTotalScoreAddsUp()
    {
        Scene scene = Load(2);
        scene.RunUntilPlaying();
        scene.game.ScoreIncrease(4);
        Finish(scene);
        scene.RunUntilPlaying();
        // After level 2 is finished, the finish info object is not shown while level 3 plays.
        Assert.False(scene.game.finishTxtInfo.activeSelf);
        // Includes inactive walls, so the assertion below proves that replaying the last level
        // reuses the same pooled objects instead of creating new ones.
        WallController[] pooled = scene.walls.GetComponentsInChildren<WallController>(true);

        scene.game.ScoreIncrease(6);
        Finish(scene);
        scene.RunUntilPlaying();

        Assert.Equal("Level 3", scene.menu.hudLevel.text);
        Assert.Equal(3, PlayerPrefs.GetInt("MaxPassedLevel"));
        Assert.Equal(pooled, scene.walls.GetComponentsInChildren<WallController>(true));
        // The totals from both finished levels add up: 4 + 6 = 10.
        Assert.Equal(10, PlayerPrefs.GetInt("GlobalScore"));
    }

    [Fact]
    public void StartOptions_TestingLevelDeletedPrefsAndLowMemoryShadows()
    {
        Scene scene = Load(3);
        PlayerPrefs.SetInt("GlobalScore", 9);
        // Forces level 2 to be played even though level 3 was saved.
        Scene.Set(scene.game, "testingLevel", 2);
        // Deleting prefs at start drops the saved GlobalScore of 9 and level 3, so the total score
        // reads 0 and MaxPassedLevel falls back to 1 while the testing level plays.
        scene.game.deletePlayerPrefs = true;
        // 512 MB of graphics memory counts as low memory, which turns shadows off; the value is
        // set back right after start because SystemInfo is shared by all tests.
        SystemInfo.graphicsMemorySize = 512;
        scene.RunUntilPlaying();
        SystemInfo.graphicsMemorySize = 2048;

        Assert.Equal(0f, QualitySettings.shadowDistance);
        Assert.Equal("TOTAL SCORE\n0", scene.menu.totalScore.text);
        Assert.Equal(1, PlayerPrefs.GetInt("MaxPassedLevel"));
        Assert.Equal("Level 2", scene.menu.hudLevel.text);
        Finish(scene);
        Assert.Equal(2, PlayerPrefs.GetInt("MaxPassedLevel"));
    }
}
