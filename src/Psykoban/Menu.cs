/*
 * Runs the title menu and the pause menu on top of a shared Game1 instance. Update polls the
 * keyboard and the first gamepad each frame and routes input to CheckMenuInput while the menu is
 * visible, otherwise to CheckGameInput. Those methods open the pause menu, move CurrentItem or
 * call SelectItem, which changes Game1's pause flag, clock, level and run state. Two latches,
 * bKeyDown and bGameKeyDown, make each press act once until every watched input is released. Draw
 * renders level-completed banners and the items of whichever menu is active, with CurrentItem in
 * gold.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Imported;

namespace Psykoban
{
    class Menu
    {
        BitmapFont mainFont;                                //MainFont used to draw text to screen
        Texture2D Background;                               //Background image for the menu
        Texture2D ControlsScreen;                           //Controls screen image
        public bool bVisible;                               //Is the menu visible
        Vector2 ScreenSize;                                 //Screen size
        /// <summary>
        /// Index 0 is never drawn. Indexes 1–2 are the main menu and 3–5 the pause menu, so Draw
        /// shows pause item k from Items[k + 2].
        /// </summary>
        string[] Items;                                     //Array of strings for the menu items
        /// <summary>
        /// Stays in 1–2 on the main menu and 1–3 while paused, because MoveUp and MoveDown wrap at
        /// those bounds.
        /// </summary>
        public int CurrentItem;                             //Index of the current Item
        KeyboardState keybState;                            //Keyboard state
        GamePadState padState;                              //Game pad state
        Game1 Game;                                         //Game handle

        /// <summary>
        /// Latch for menu navigation: set on any handled press and cleared only in a frame where
        /// none of the menu's inputs is held.
        /// </summary>
        bool bKeyDown = false;                              //Menu key down                
        /// <summary>
        /// Latch for in-game Enter/Escape. Confirming a menu item also sets it, so the held confirm
        /// key does not trigger game actions when the menu closes.
        /// </summary>
        public bool bGameKeyDown = false;                   //Game key down

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphicDevice">The games graphics device</param>
        /// <param name="ViewportSize">The viewpoint size</param>
        public Menu(GraphicsDevice graphicDevice, Vector2 ViewportSize, Game1 thisGame)
        {
            // The font is loaded from its XML descriptor and then handed the graphics device
            // through Reset before Draw uses it.
            mainFont = new BitmapFont(@"Content\Fonts\calibri.xml");
            mainFont.Reset(graphicDevice);
			ScreenSize = ViewportSize;
            Game = thisGame;

            #region Set Text to array
            Items = new string[6];
            Items[0] = "MENU";
            Items[1] = "Start Game";
            Items[2] = "Exit";
            Items[3] = "Resume";
            Items[4] = "Reset Level";
            Items[5] = "Exit to menu";
			#endregion
            // A new menu starts visible on the main menu, with Start Game highlighted.
            bVisible = true;
            CurrentItem = 1;
            bGameKeyDown = false;
            bKeyDown = false;
        }

        /// <summary>
        /// Update the menu
        /// </summary>
        public void Update()
        {
            // Both states are read once per Update, so the check methods below test one consistent
            // snapshot.
            keybState = Keyboard.GetState();
            padState = GamePad.GetState(PlayerIndex.One);

            //Check inputs
            if (bVisible) CheckMenuInput();
            else CheckGameInput();
        }

        /// <summary>
        /// Check input while playing (menu closed, not paused)
        /// </summary>
        public void CheckGameInput()
        {
            // Guard repeated here because the method is public and may be called directly.
            if (!bVisible && !Game.bGamePaused)//We are playing, Not in menu, not Paused
            {
                if (keybState.IsKeyDown(Keys.Enter) || padState.Buttons.Start == ButtonState.Pressed)
                {
                    // Acts only on the first frame of a press; later frames wait for the else
                    // branch that clears the latch.
                    if (!bGameKeyDown)
                    {
                        bGameKeyDown = true;                        
                        // Mid-level, Start or Enter pauses and stops the game clock. On a
                        // completed level it loads the next one instead.
                        if (Game.bRun && !Game.bLevelComplete)                      // To Pause Menu
                        {
                            CurrentItem = 1;
                            bVisible = true;
                            Game.bGamePaused = true;
                            Game.GameClock.Stop();
                        }
                        else if (Game.bLevelComplete) Game.LoadNextLevel();         // Load next Level
                    }
                }
                else if (keybState.IsKeyDown(Keys.Escape) || padState.Buttons.B == ButtonState.Pressed || padState.Buttons.Back == ButtonState.Pressed)
                {
                    if (!bGameKeyDown)
                    {
                        bGameKeyDown = true;                        
                        // With Levels.Length 5, CurrentLevel 4 is the final level, so Escape calls
                        // EndGame there before the pause check runs.
                        if (Game.CurrentLevel == Game.Levels.Length - 1)            // Back to Main Menu
                            Game.EndGame();
                        if (Game.bRun && !Game.bLevelComplete)                      // To Pause Menu
                        {
                            CurrentItem = 1;
                            bVisible = true;
                            Game.bGamePaused = true;
                            Game.GameClock.Stop();

                        }                        

                        
                    }
                }
                else                                                        //Reset the game key down
                {
                    // All watched inputs are released, so the next press can act.
                    if (bGameKeyDown) bGameKeyDown = false;                
                }
            }
        }

        /// <summary>
        /// Update in the menu
        /// </summary>
        public void CheckMenuInput()
        {
            // Makes the menu visible if it is called for a running, paused game while the menu is
            // hidden.
            if (Game.bRun && Game.bGamePaused && !bVisible) bVisible = true;  // If in middle of game and menu not yet visible, request menu visibility
            //KeyDown
            if (bVisible)
            {
                // Enter, A or Start confirms the highlighted item.
                if (keybState.IsKeyDown(Keys.Enter) || padState.Buttons.A == ButtonState.Pressed || padState.Buttons.Start == ButtonState.Pressed)
                {
                    if (!bKeyDown)
                    {
                        SelectItem(CurrentItem);
                        bKeyDown = true;
                        bGameKeyDown = true;        // Need this if going back to game
                    }
                }
                //Back button
                else if (keybState.IsKeyDown(Keys.Escape) || padState.Buttons.B == ButtonState.Pressed || padState.Buttons.Back == ButtonState.Pressed)
                {
                    // When paused, Escape selects item 1, which resumes the game. Otherwise it
                    // selects item 2, which restarts through StartGame if Game.bRun is set and
                    // calls Game.Exit if not.
                    if (bVisible && !bKeyDown)
                    {
                        bKeyDown = true;
                        if (Game.bGamePaused) SelectItem(1);      //exit menu, go back to game
                        else SelectItem(2);                       // End game, exit to menu
                    }
                }

                //Move up
                else if (keybState.IsKeyDown(Keys.Up) || keybState.IsKeyDown(Keys.W) || padState.DPad.Up == ButtonState.Pressed || padState.ThumbSticks.Left.Y > 0.25)
                {
                    // The 0.25 dead zone keeps small stick drift from moving the highlight; the
                    // latch limits a held push to one step.
                    if (bVisible && !bKeyDown)
                    {
                        MoveUp();
                        bKeyDown = true;
                    }
                }
                //MoveDown
                else if (keybState.IsKeyDown(Keys.Down) || keybState.IsKeyDown(Keys.S) || padState.DPad.Down == ButtonState.Pressed || padState.ThumbSticks.Left.Y < -0.25)
                {
                    if (bVisible && !bKeyDown)
                    {
                        MoveDown();
                        bKeyDown = true;
                    }
                }
                //Reset KeyDown
                else
                {
                    // Nothing held, so the next press is accepted.
                    if (bKeyDown)
                        bKeyDown = false;
                }
            }
        }

        /// <summary>
        /// Draw the menu
        /// </summary>
        /// <param name="graphicDevice">The current graphics device to draw to</param>
        public void Draw(GraphicsDevice graphicDevice)
        {   //Display Level completed Message
            // Banners are drawn whether or not the menu is visible, on the second and third text
            // lines.
            if (Game.bLevelComplete)
            { //Are we at the final level?
                if (Game.CurrentLevel == Game.Levels.Length - 1)
                {
                    // Each line is centred: the half screen width minus half the text width. With
                    // a screen 800 wide and text 120 wide, x = 400 - 60 = 340.
                    mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString("All Levels Completed!") / 2, mainFont.LineHeight * 2, Color.LawnGreen, "All Levels Completed!");
                    mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString("Press Start to Continue or B to quit.") / 2, mainFont.LineHeight * 3, Color.White, "Press Start to Continue or B to quit.");
                }
                else
                {
                    mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString("Level Completed!") / 2, mainFont.LineHeight * 2, Color.LawnGreen, "Level Completed!");
                    mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString("Press Start to Continue") / 2, mainFont.LineHeight * 3, Color.White, "Press Start to Continue");
                }

            }

            if (bVisible)
            {
                if (Game.bGamePaused)
                {      
                    // The PAUSE title sits at 37.5% of the screen height, just above the item
                    // list.
                    mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString("PAUSE") / 2, Convert.ToInt32((ScreenSize.Y * .375f)), Color.Yellow, "PAUSE");
                    // Item k is placed at 0.4 × height + LineHeight × k × 1.02. With height 600
                    // and LineHeight 30, items 1, 2 and 3 land at 270.6, 301.2 and 331.8, which
                    // Convert.ToInt32 rounds to 271, 301 and 332.
                    if( CurrentItem == 1 )
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[3]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 1.02f), Color.Gold, Items[3]);
                    else
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[3]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 1.02f), Color.White, Items[3]);
                    if( CurrentItem == 2 )
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[4]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 2 * 1.02f), Color.Gold, Items[4]);
                    else
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[4]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 2 * 1.02f), Color.White, Items[4]);
                    if( CurrentItem == 3 )
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[5]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 3 * 1.02f), Color.Gold, Items[5]);
                    else
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[5]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 3 * 1.02f), Color.White, Items[5]);
                }
                else
                {
                    // The main menu uses the same layout with only two items, Start Game and Exit.
                    if (CurrentItem == 1)
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[1]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 1.02f), Color.Gold, Items[1]);
                    else
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[1]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 1.02f), Color.White, Items[1]);
                    if (CurrentItem == 2)
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[2]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 2 * 1.02f), Color.Gold, Items[2]);
                    else
                        mainFont.DrawString(Convert.ToInt32(ScreenSize.X) / 2 - mainFont.MeasureString(Items[2]) / 2, Convert.ToInt32(ScreenSize.Y * .4f + mainFont.LineHeight * 2 * 1.02f), Color.White, Items[2]);
                }
            }
        }

        /// <summary>
        /// Move the menu up one
        /// </summary>
        void MoveUp()
        {
            if (bVisible)
            {
                // Wraps from the top: 1 becomes 0, which is then replaced by 3 while paused or by
                // 2 on the main menu.
                CurrentItem--;
                if (Game.bGamePaused && CurrentItem == 0) CurrentItem = 3;
                else if (CurrentItem == 0) CurrentItem = 2;
            }
        }

        void MoveDown()
        {
            if (bVisible)
            {
                // Wraps from the bottom: paused 3 becomes 4 and then 1, and on the main menu 2
                // becomes 3 and then 1.
                CurrentItem++;
                if (Game.bGamePaused)
                {
                    if( CurrentItem >= 4 )
                        CurrentItem = 1;
                }
                else
                {
                    if( CurrentItem >= 3 )
                        CurrentItem = 1;

                }
            }
        }
        /// <summary>
        /// Selects a menu item
        /// </summary>
        /// <param name="menuID">The id of the menu item</param>
        public void SelectItem(int menuID)
        {
            // The meaning of an id depends on the pause state. 1 is Resume or Start Game, 2 is
            // Reset Level or Exit, and 3 (pause only) is Exit to menu.
            switch (menuID)
            {
                case 1:
                    if (Game.bGamePaused)
                    {
                        Game.bGamePaused = false;                        
                        Game.GameClock.Start();
                    }
                    else
                        Game.StartGame();
                    bVisible = false;
                    break;
                case 2:
                    // While a game is running, item 2 restarts through StartGame and hides the
                    // menu. On the title screen it exits the application.
                    if (Game.bRun)
                    {
                        Game.StartGame();
                        bVisible = false;
                    }
                    else
                        Game.Exit();
                    break;
                case 3:
                    // The menu stays visible with the first item highlighted, and the level
                    // counter returns to the first level.
                    Game.EndGame();
                    CurrentItem = 1;
                    Game.CurrentLevel = 0;
                    break;
            }
        }
    }
}
