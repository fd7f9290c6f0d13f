/*
 * Exercises player movement, attack firing and the pause menu by driving simulated keyboard,
 * gamepad and touch input and stepping the engine loop between input changes and assertions. Most
 * tests begin with Play.StartRun, which returns the player's transform, and compare the position
 * before and after input against PlayerStats' move speed inside a tolerance window. Shared
 * singletons such as PauseManager, GameManager and PlayerController3D are read directly to check
 * pause state, time scale and the reported move direction. Several tests also require that no line
 * in the Play log starts with "Exception".
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Presses and releases a key with one engine step after each change, so the press gets a frame
    /// of its own before the release and the release is seen on the frame after it.
    /// </summary>
    private static void Tap(Key key)
    {
        Keyboard.current.Press(key);
        EngineLoop.Step(1);
        Keyboard.current.Release(key);
        EngineLoop.Step(1);
    }

    [Fact]
    public void HoldingDMovesThePlayerAlongXAtItsMoveSpeed()
    {
        Transform player = Play.StartRun();
        Vector3 start = player.position;
        float speed = PlayerStats.Instance.GetMoveSpeed();

        Play.Hold(1f, Key.D);

        Vector3 moved = player.position - start;
        // A one-second hold should cover about one second of move speed along x; the window takes
        // 10% less to 5% more, so a speed of 5 accepts 4.5 to 5.25.
        Assert.InRange(moved.x, speed * 0.9f, speed * 1.05f);
        // y and z are compared to three decimal places, so D must move the player only along x.
        Assert.Equal(0f, moved.z, 3);
        Assert.Equal(0f, moved.y, 3);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void StandingStillGivesNoMoveDirectionAndKeepsTheHeading()
    {
        Transform player = Play.StartRun();
        Keyboard.current.Press(Key.D);
        // Half a second of D gives the controller a direction that points almost wholly along +x.
        EngineLoop.RunSeconds(0.5f);
        Assert.True(PlayerController3D.Instance.GetMoveDirection().x > 0.9f);

        Keyboard.current.Release(Key.D);
        // Two frames after the release let the controller see the key up before the still position
        // is taken.
        EngineLoop.Step(2);

        Vector3 still = player.position;
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(Vector3.zero, PlayerController3D.Instance.GetMoveDirection());
        Assert.Equal(still, player.position);
        // Attacks aim along the player's forward when it stands still.
        Assert.True(player.forward.x > 0.99f);
    }

    [Fact]
    public void PausedGameDoesNotMoveThePlayer()
    {
        Transform player = Play.StartRun();
        // The pause is pushed under the "test" reason before D goes down; a full second of held
        // input must then leave both position and direction unchanged.
        PauseManager.Instance.PushPause("test");
        Vector3 start = player.position;

        Keyboard.current.Press(Key.D);
        EngineLoop.RunSeconds(1f);

        Assert.Equal(start, player.position);
        Assert.Equal(Vector3.zero, PlayerController3D.Instance.GetMoveDirection());
    }

    [Fact]
    public void GamepadLeftStickMovesThePlayer()
    {
        Transform player = Play.StartRun();
        Gamepad pad = Gamepad.Connect();
        Vector3 start = player.position;
        float speed = PlayerStats.Instance.GetMoveSpeed();

        // Full forward on the left stick (y = 1) should move the player along world z, with the
        // same one-second speed window as the keyboard test and x held at zero.
        pad.SetLeftStick(new Vector2(0f, 1f));
        EngineLoop.RunSeconds(1f);
        // The stick is zeroed and two frames run before measuring, so movement has stopped when
        // the delta is read.
        pad.SetLeftStick(Vector2.zero);
        EngineLoop.Step(2);

        Vector3 moved = player.position - start;
        Assert.InRange(moved.z, speed * 0.9f, speed * 1.05f);
        Assert.Equal(0f, moved.x, 3);
    }

    [Fact]
    public void TouchJoystickOnTheLeftHalfMovesThePlayer()
    {
        Transform player = Play.StartRun();
        Touchscreen screen = Touchscreen.Connect();
        Vector3 start = player.position;

        // A touch on the right half is the attack tap, not the stick.
        screen.BeginTouch(2, new Vector2(Screen.width * 0.8f, 300f));
        EngineLoop.Step(2);
        screen.MoveTouch(2, new Vector2(Screen.width * 0.8f + 300f, 300f));
        EngineLoop.RunSeconds(0.5f);
        screen.EndTouch(2);
        EngineLoop.Step(2);
        // The right-half drag of 300 pixels must not have moved the player at all.
        Assert.Equal(start, player.position);

        // Finger 1 starts at x = 300, which lies in the left half on any screen wider than 600
        // pixels, and is dragged 300 pixels to the right for one second, which should work like
        // the stick held toward +x.
        screen.BeginTouch(1, new Vector2(300f, 300f));
        EngineLoop.Step(2);
        screen.MoveTouch(1, new Vector2(600f, 300f));
        EngineLoop.RunSeconds(1f);
        screen.EndTouch(1);
        EngineLoop.Step(2);

        Vector3 moved = player.position - start;
        Assert.InRange(moved.x, PlayerStats.Instance.GetMoveSpeed() * 0.9f, PlayerStats.Instance.GetMoveSpeed() * 1.05f);
        // After the touch ends the direction is back to zero, so the virtual stick does not stay
        // pushed.
        Assert.Equal(Vector3.zero, PlayerController3D.Instance.GetMoveDirection());
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void ANewRunPutsThePlayerBackAtItsSpawn()
    {
        Transform player = Play.StartRun();
        Vector3 spawn = player.position;
        // Half a second of W moves the player away from spawn, so a later reset can be seen.
        Play.Hold(0.5f, Key.W);
        Assert.NotEqual(spawn, player.position);

        // The run is ended as a death and a new run started with 0; the test waits up to 2 seconds
        // for GameManager to stop reporting a pause before comparing positions.
        GameManager.Instance.AbandonRunAsDeath();
        GameManager.Instance.StartRun(0);
        Assert.True(EngineLoop.RunUntil(() => !GameManager.Instance.IsPaused(), 2f));

        Assert.Equal(spawn, player.position);
        Assert.Equal(Vector3.zero, PlayerController3D.Instance.GetMoveDirection());
    }

    [Fact]
    public void SpacePressFiresTheSlotZeroAttackOnce()
    {
        Transform player = Play.StartRun();
        // The attack is added to the player and set up in slot 0, and the counter listens to
        // OnAttackFired.
        FireBurstAttack attack = player.gameObject.AddComponent<FireBurstAttack>();
        attack.Initialize(player, 0);
        int fired = 0;
        attack.OnAttackFired += _ => fired++;
        // Two idle frames must fire nothing, so firing comes only from input.
        EngineLoop.Step(2);
        Assert.Equal(0, fired);

        // Held past the cooldown: only the press counts.
        Play.Hold(attack.GetCooldown() + 0.5f, Key.Space);

        Assert.Equal(1, fired);
    }

    [Fact]
    public void GamepadAInTheHubPressesTheSelectedFreshRun()
    {
        // Booting and choosing PLAY OFFLINE lands in the hub, where the FRESH RUN button is
        // selected.
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        Gamepad pad = Gamepad.Connect();

        // South is held for one frame and released; the run counts as started once GameManager
        // stops reporting a pause within 2 seconds, and the hub's FRESH RUN button is gone.
        pad.Press(GamepadButton.South);
        EngineLoop.Step(1);
        pad.Release(GamepadButton.South);

        Assert.True(EngineLoop.RunUntil(() => !GameManager.Instance.IsPaused(), 2f));
        Assert.Empty(Play.Buttons("FRESH RUN"));
    }

    [Fact]
    public void EscapeShowsThePauseMenuAndResumeResumes()
    {
        Play.StartRun();

        // Escape must pause, set Time.timeScale to 0 and show the pause menu, which has exactly
        // one ABANDON RUN button.
        Tap(Key.Escape);

        Assert.True(PauseManager.Instance.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.Single(Play.Buttons("ABANDON RUN"));

        // RESUME must lift the pause, put Time.timeScale back to 1 and remove the menu.
        Play.Click("RESUME");

        Assert.False(PauseManager.Instance.IsPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Play.Buttons("RESUME"));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void GamepadStartPausesAndPressingItAgainResumes()
    {
        Play.StartRun();
        Gamepad pad = Gamepad.Connect();

        // A full press and release of Start opens the menu; the second press is checked one frame
        // later, before any release, so pressing alone must close it.
        pad.Press(GamepadButton.Start);
        EngineLoop.Step(1);
        pad.Release(GamepadButton.Start);
        EngineLoop.Step(1);
        Assert.Single(Play.Buttons("RESUME"));
        Assert.True(PauseManager.Instance.IsPaused);

        pad.Press(GamepadButton.Start);
        EngineLoop.Step(1);

        Assert.Empty(Play.Buttons("RESUME"));
        Assert.False(PauseManager.Instance.IsPaused);
    }

    [Fact]
    public void AbandonRunEndsTheRunAsADeath()
    {
        Play.StartRun();
        Tap(Key.Escape);

        Play.Click("ABANDON RUN");

        // Abandoning closes the pause menu but leaves GameManager paused for the run's end.
        Assert.Empty(Play.Buttons("ABANDON RUN"));
        Assert.True(GameManager.Instance.IsPaused());
        // The run end's own pause is the only one left: the menu's pause was lifted.
        PauseManager.Instance.PopPause("runEnded");
        Assert.False(PauseManager.Instance.IsPaused);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void EscapeOnTheTitleOrInTheHubShowsNoPauseMenu()
    {
        // On the title screen Escape opens no pause menu.
        Play.Boot();
        Tap(Key.Escape);
        Assert.Empty(Play.Buttons("RESUME"));

        Play.Click("PLAY OFFLINE");
        // In the hub Escape neither opens the pause menu nor leaves the hub, whose FRESH RUN
        // button is still there.
        Tap(Key.Escape);
        Assert.Empty(Play.Buttons("RESUME"));
        Assert.Single(Play.Buttons("FRESH RUN"));
    }
}
