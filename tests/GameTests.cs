/*
 * Drives a fresh Game1 through whole frames while holding keys, by writing into the keyboard's
 * private key list so that MonoGame's own keyboard state reports them as down. Press holds keys
 * for three frames and then releases them for one. Play turns move letters into arrow presses and
 * waits out each slide. The tests then check menu, movement, push, level and clock state through
 * Game1's public fields.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Imported;
using Psykoban;
using Xunit;

/// <summary>
/// Drives the real Game1 frame by frame, with keys held through MonoGame's own keyboard state.
/// </summary>
public class GameTests : System.IDisposable
{
    /// <summary>
    /// Any letter other than U, D or L is played as Right.
    /// </summary>
    const string Level1 = "RRLLDRR", Level2 = "LLDRRRURULLL", Level3 = "LLUURDLDDRRULRRRURULL";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a new game on the main
    /// menu.
    /// </summary>
    readonly Game1 game = new Game1();
    bool bExited;

    public GameTests()
    {
        // Records that the game asked to exit, so the exit tests can assert it.
        game.Exiting += (sender, e) => bExited = true;
        // The first RunOneFrame initializes the game and loads its content, so the menu, font and
        // art exist before any test step.
        game.RunOneFrame();
        // Each later RunOneFrame updates at once rather than pacing itself to the fixed step.
        game.IsFixedTimeStep = false;
    }

    public void Dispose()
    {
        game.Dispose();
    }

    /// <summary>
    /// Holds the keys for three frames, then releases them for one.
    /// </summary>
    void Press(params Keys[] keys)
    {
        // Keys added here stay down until they are cleared.
        List<Keys> held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        held.AddRange(keys);
        // The released frame lets the next Press count as a new press rather than as the same held
        // key.
        for (int i = 0; i < 3; i++) game.RunOneFrame();
        held.Clear();
        game.RunOneFrame();
    }

    /// <summary>
    /// Plays moves such as "RRLD", each to the end of its slide.
    /// </summary>
    void Play(string moves)
    {
        foreach (char move in moves)
        {
            // Once the press ends, frames run until the player stops sliding, so the next move
            // starts from a tile.
            Press(move == 'U' ? Keys.Up : move == 'D' ? Keys.Down : move == 'L' ? Keys.Left : Keys.Right);
            while (game.player.bMoving) game.RunOneFrame();
        }
    }

    [Fact]
    public void MainMenuMovesTheHighlightOncePerPressAndStartsTheFirstLevel()
    {
        Press(Keys.Down);
        // The highlight toggles between items 1 and 2 whichever of Down, S, Up or W is pressed.
        Assert.Equal(2, game.menu.CurrentItem);
        Press(Keys.S);
        Assert.Equal(1, game.menu.CurrentItem);
        Press(Keys.Up);
        Assert.Equal(2, game.menu.CurrentItem);
        Press(Keys.W);
        Assert.Equal(1, game.menu.CurrentItem);
        Press(Keys.Enter);
        Assert.True(game.bRun);
        Assert.False(game.menu.bVisible);
        // StartGame places tiles at 32 pixels each, so (32, 32) is column 1 of row 1.
        Assert.Equal(new Vector2(32, 32), game.player.Location);
        Assert.False(bExited);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void ExitOrEscapeOnTheMainMenuEndsTheRun(bool bEscape)
    {
        // Escape, or Enter on item 2, makes the game exit.
        if (bEscape) Press(Keys.Escape);
        else
        {
            Press(Keys.Down);
            Press(Keys.Enter);
        }
        Assert.True(bExited);
    }

    [Fact]
    public void HeldDirectionTurnsThenSlidesOneTileAndAWallStopsIt()
    {
        Press(Keys.Enter);
        Press(Keys.Down);
        // After three held frames the player is still turning toward down, 180 degrees with 0
        // facing up, and has not yet left its tile.
        Assert.InRange(game.player.Angle, 91, 179);
        Assert.Equal(new Vector2(32, 32), game.player.Location);
        while (game.player.bMoving) game.RunOneFrame();
        Assert.Equal(new Vector2(32, 64), game.player.Location);
        Assert.Equal(1, game.player.iMoves);
        Play("L");
        // Left faces a wall, so the player only turns and the move count stays at 1.
        Assert.Equal(270, game.player.Angle);
        Assert.Equal(new Vector2(32, 64), game.player.Location);
        Assert.Equal(1, game.player.iMoves);
    }

    [Fact]
    public void PushMovesABoxOneTileUnlessAWallOrABoxIsBehindIt()
    {
        Press(Keys.Enter);
        Play("DDRU");
        Assert.Equal(new Vector2(64, 96), game.player.Location);
        // Box 1 at (64, 64) has tile 14, and after a push to (96, 64) it has tile 15, so 15 = 2 ×
        // width + 3 gives a level width of 6. The U move was blocked because box 0 at tile 8
        // stands behind it.
        Assert.Equal(new[] { 8, 14 }, new[] { game.Boxes[0].TileID, game.Boxes[1].TileID });
        Assert.Equal(0, game.player.iPushes);
        Play("LUR");
        Assert.Equal(15, game.Boxes[1].TileID);
        Assert.Equal(new Vector2(96, 64), game.Boxes[1].Location);
        Assert.Equal(new Vector2(64, 64), game.player.Location);
        Assert.Equal(1, game.player.iPushes);
        Play("RR");
        Assert.Equal(16, game.Boxes[1].TileID);
        Assert.Equal(new Vector2(128, 64), game.Boxes[1].Location);
        Assert.Equal(new Vector2(96, 64), game.player.Location);
        Assert.Equal(2, game.player.iPushes);
        // Pushes count as moves but blocked tries do not: D, D, R, L, U, R and R make 7, and the
        // second R, which would push against a wall, does not count.
        Assert.Equal(7, game.player.iMoves);
    }

    [Fact]
    public void LevelCompletesWithEveryBoxOnAGoalAndEnterLoadsTheNext()
    {
        Press(Keys.Enter);
        Play(Level1.Substring(0, 6));
        Assert.False(game.bLevelComplete);
        Play("R");
        Assert.True(game.bLevelComplete);
        Assert.False(game.GameClock.IsRunning);
        Press(Keys.Enter);
        // LoadNextLevel moved to index 1 and restarted the clock.
        Assert.Equal(1, game.CurrentLevel);
        Assert.False(game.bLevelComplete);
        Assert.True(game.GameClock.IsRunning);
        Assert.Equal(new Vector2(96, 64), game.player.Location);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void AfterTheLastLevelEnterStartsOverAndEscapeReturnsToTheMenu(bool bEscape)
    {
        Press(Keys.Enter);
        Play(Level1);
        Press(Keys.Enter);
        Play(Level2);
        Press(Keys.Enter);
        Play(Level3);
        Assert.True(game.bLevelComplete);
        Press(bEscape ? Keys.Escape : Keys.Enter);
        // Enter wraps round to level 1 through the modulo, while Escape calls EndGame, which also
        // sets the index back to 0.
        Assert.Equal(0, game.CurrentLevel);
        Assert.Equal(!bEscape, game.bRun);
        Assert.Equal(bEscape, game.menu.bVisible);
        Assert.False(game.bLevelComplete);
        Assert.False(bExited);
    }

    [Fact]
    public void PauseMenuStopsTheClockResumesResetsAndExitsToTheMenu()
    {
        Press(Keys.Enter);
        Play(Level1);
        Press(Keys.Enter);
        Play("L");
        Press(Keys.Enter);
        Assert.True(game.bGamePaused);
        Assert.True(game.menu.bVisible);
        Assert.False(game.GameClock.IsRunning);
        Press(Keys.Enter);
        Assert.False(game.bGamePaused);
        Assert.False(game.menu.bVisible);
        Assert.True(game.GameClock.IsRunning);

        Press(Keys.Escape);
        Assert.True(game.bGamePaused);
        Press(Keys.Down);
        // Item 2 of the pause menu resets the level to its start, with both counters at zero.
        Press(Keys.Enter);
        Assert.False(game.bGamePaused);
        Assert.Equal(new Vector2(96, 64), game.player.Location);
        Assert.Equal(0, game.player.iMoves + game.player.iPushes);

        Press(Keys.Enter);
        Press(Keys.Up);
        // Up from the pause menu's first item reaches the item that ends the run.
        Press(Keys.Enter);
        Assert.True(game.menu.bVisible);
        Assert.False(game.bRun);
        Assert.Equal(1, game.menu.CurrentItem);
        Press(Keys.Enter);
        Assert.Equal(0, game.CurrentLevel);
        Assert.Equal(new Vector2(32, 32), game.player.Location);
    }

    [Fact]
    public void FontMeasuresLongerTextWiderAndTheMenuDrawsItsText()
    {
        BitmapFont font = new BitmapFont(@"Content\Fonts\calibri.xml");
        Assert.True(font.MeasureString("Start Game") > font.MeasureString("Start"));
        Color[] screen = new Color[game.GraphicsDevice.Viewport.Width * game.GraphicsDevice.Viewport.Height];
        game.GraphicsDevice.GetBackBufferData(screen);
        // The menu is drawn on every frame, so some pixel of the back buffer is expected to be
        // exactly Color.Gold.
        Assert.Contains(Color.Gold, screen);
    }
}
