/*
 * Tests drive the menu manager's stack by showing a base menu, pushing dialogs and popups over it,
 * and pressing back through the input system. Each test advances the engine one frame at a time
 * with Step so that queued menu changes take effect. Menus are built on inactive objects, so the
 * manager decides when they become active. The dialog test clones a wired prefab and checks three
 * things: button callbacks run after the dialog has left the stack, the clone is destroyed a frame
 * later, and the prefab survives.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuFrameworkTests : EngineTest
{
    /// <summary>
    /// Adds nothing, so tests see only base menu behaviour.
    /// </summary>
    class TestMenu : GameEngineMenu { }

    /// <summary>
    /// Counts back clicks so a test can tell whether the back key reached this menu.
    /// </summary>
    class MenuWithBack : GameEngineMenu
    {
        public UnityEngine.UI.Button buttonBack;
        public int backs;
        public void OnBackClicked() { backs++; }
    }

    readonly GameEngineMenuManager manager;

    public MenuFrameworkTests()
    {
        // xUnit builds the class anew for each fact, so every test gets its own manager.
        manager = new GameObject("MenuManager").AddComponent<MenuManager>();
    }

    // A menu object as a scene gives it: every reference wired, no header.
    static T NewWired<T>(string name) where T : Menu
    {
        GameObject go = new GameObject(name);
        // Deactivating first keeps the component's Awake from running until the manager activates
        // the object.
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        SceneWiring.Wire(go);
        menu.menuHeader = null;
        return menu;
    }

    static TestMenu NewMenu(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<TestMenu>();
    }

    static void Step()
    {
        // One frame at 60 frames per second.
        EngineLoop.Step(1 / 60f);
    }

    [Fact]
    public void DialogButtonsCallBackAfterClosingAndTheCloneIsDestroyed()
    {
        TestMenu below = NewMenu("Below");
        manager.ShowMenu(below);
        Step();
        Dialog prefab = NewWired<Dialog>("Dialog");

        Dialog dialog = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<Dialog>();
        Dialog answered = null;
        // Asserting inside the callback proves the dialog was already popped when its button
        // handler ran.
        dialog.onRightButton = d => { answered = d; Assert.Same(below, manager.CurrentMenu); };
        manager.PushMenu(dialog);
        Step();
        Assert.False(dialog.panelButtonLeft.activeSelf);
        Assert.True(dialog.panelButtonRight.activeSelf);
        dialog.OnRightButtonClicked();
        Assert.Same(dialog, answered);
        Assert.Same(below, manager.CurrentMenu);
        Step();
        // Unity's overloaded equality reports a destroyed object as null.
        Assert.True(dialog == null);
        Assert.True(prefab != null);

        // Back counts as the right button when onCloseIsRight.
        Dialog retry = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<Dialog>();
        bool left = false, right = false;
        retry.onLeftButton = d => left = true;
        retry.onRightButton = d => right = true;
        retry.onCloseIsRight = true;
        manager.PushMenu(retry);
        Step();
        Assert.True(retry.panelButtonLeft.activeSelf);
        retry.OnBackClicked();
        Assert.True(right);
        Assert.False(left);
        Assert.Same(below, manager.CurrentMenu);

        // A dialog that does not close on its buttons stays, on back too.
        Dialog gate = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<Dialog>();
        int clicks = 0;
        gate.onRightButton = d => clicks++;
        gate.dontCloseOnButtonClick = true;
        manager.PushMenu(gate);
        Step();
        gate.OnRightButtonClicked();
        // Back does not reach the right handler here because onCloseIsRight is unset, so clicks
        // stays 1 and the dialog remains current.
        gate.OnBackClicked();
        Assert.Equal(1, clicks);
        Assert.Same(gate, manager.CurrentMenu);
    }

    [Fact]
    public void AMenuOnTheStackIsNotPushedAgainAndTheBackKeyWaitsWhileTheMenuHidesItsBack()
    {
        TestMenu below = NewMenu("Below");
        manager.ShowMenu(below);
        Step();
        TestMenu popup = NewMenu("Popup");
        manager.PushMenu(popup);
        Step();
        // A second push of the same popup must not stack it twice, so one PopMenu returns to
        // below.
        manager.PushMenu(popup);
        Step();
        manager.PopMenu();
        Assert.Same(below, manager.CurrentMenu);

        GameObject go = new GameObject("Result");
        go.SetActive(false);
        MenuWithBack result = go.AddComponent<MenuWithBack>();
        result.buttonBack = new GameObject("buttonBack").AddComponent<UnityEngine.UI.Button>();
        result.buttonBack.transform.SetParent(go.transform, false);
        result.buttonBack.gameObject.SetActive(false);
        manager.ShowMenu(result);
        Step();
        Step();
        // With buttonBack inactive, the press is ignored and backs stays 0.
        PressBack();
        Assert.Equal(0, result.backs);
        result.buttonBack.gameObject.SetActive(true);
        PressBack();
        Assert.Equal(1, result.backs);
    }

    static void PressBack()
    {
        // The button is held for one frame and released for the next, so the press and the release
        // each get their own frame.
        Rewired.ReInput.SetButton("UICancel", true);
        Step();
        Rewired.ReInput.SetButton("UICancel", false);
        Step();
    }
}
