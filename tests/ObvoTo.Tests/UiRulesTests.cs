/*
 * Checks the small rules the menus depend on, each test on its own objects. They cover settings
 * persisting through Save and Restart, RepeatButton and RepeatAdapter press counting,
 * HorizontalAnimator's hidden and home positions, and GameUtil's distance and visibility helpers.
 */
using UnityEngine.EventSystems;

/// <summary>
/// Rules of the settings, the UI controls and GameUtil that the menus rest on.
/// </summary>
public class UiRulesTests : EngineTest
{
    [Fact]
    public void GameSettingsKeepTheOptionsAcrossARestart()
    {
        // Fresh settings default to music on at volume 7; Save must run before Restart for the
        // changes to come back.
        Assert.True(GameSettings.Bgm);
        Assert.Equal(7, GameSettings.BgmVolume);
        GameSettings.Bgm = false;
        GameSettings.BgmVolume = 3;
        GameSettings.Save();
        Restart();
        Assert.False(GameSettings.Bgm);
        Assert.Equal(3, GameSettings.BgmVolume);
    }

    [Fact]
    public void RepeatButtonRepeatsWhileHeldByItsOwnPointer()
    {
        var button = new GameObject("Repeat").AddComponent<RepeatButton>();
        Assert.NotNull(button.Button);
        int presses = 0;
        button.AddOnPressedListener(() => presses++);
        var press = new PointerEventData { pointerId = 1 };
        button.OnPointerDown(press);
        Assert.Equal(1, presses);
        EngineLoop.Run(40);
        // A release from another pointer, id 2, is ignored, so the repeat keeps running.
        button.OnPointerUp(new PointerEventData { pointerId = 2 });
        EngineLoop.Run(40);
        Assert.True(presses >= 4, "repeats every 0.5 s while held: " + presses);
        button.OnPointerUp(press);
        int held = presses;
        EngineLoop.Run(60);
        Assert.Equal(held, presses);

        // Released and pressed again within the delay, it repeats in one loop, not two.
        presses = 0;
        // Two presses with a short release between them each count once, and a single repeat loop
        // adds only one more, for 3.
        button.OnPointerDown(press);
        button.OnPointerUp(press);
        EngineLoop.Run(3);
        button.OnPointerDown(press);
        EngineLoop.Run(30);
        button.OnPointerUp(press);
        Assert.Equal(3, presses);

        // The gun joystick's adapter, hidden while held (a weapon swap), fires again on the next press.
        var adapter = new GameObject("Adapter").AddComponent<RepeatAdapter>();
        int fired = 0;
        adapter.Pressed += () => fired++;
        adapter.OnPointerDown(press);
        // Deactivating and reactivating while held must not block the next press, so two presses
        // give two fires.
        adapter.gameObject.SetActive(false);
        adapter.gameObject.SetActive(true);
        adapter.OnPointerDown(press);
        Assert.Equal(2, fired);
    }

    [Fact]
    public void HorizontalAnimatorSlidesBetweenHomeAndItsExitPosition()
    {
        new GameObject("UIHelper").AddComponent<UIHelper>();
        var panel = new GameObject("Panel");
        var rt = panel.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(100, 50);
        rt.anchoredPosition = new Vector2(10, 0);
        var animator = panel.AddComponent<HorizontalAnimator>();
        animator.HideOnStart = true;
        EngineLoop.Frame();
        // Hidden on start, the panel sits at -40, which is 50 left of its home x of 10, half its
        // 100 width.
        Assert.Equal(-40f, rt.anchoredPosition.x, 3);

        animator.Enter();
        Assert.True(animator.Animating);
        EngineLoop.Run(60);
        Assert.False(animator.Animating);
        Assert.Equal(10f, rt.anchoredPosition.x, 3);

        animator.Exit();
        EngineLoop.Run(60);
        Assert.Equal(-40f, rt.anchoredPosition.x, 3);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void GameUtilMeasuresFlatDistanceAndCountsViewportEdgesAsSeen()
    {
        // The y difference is ignored, so the result is 3² + 4² = 25 from x and z alone.
        Assert.Equal(25f, GameUtil.GetSqDistance(new Vector3(0, 5, 0), new Vector3(3, 0, 4)));
        Assert.True(GameUtil.IsSeen(new Vector3(0, 1, -5)));
        Assert.False(GameUtil.IsSeen(new Vector3(1.01f, 0.5f, 0)));
    }
}
