using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Imported;

namespace Psykoban
{
    /// <summary>
    /// The game: loads a level from Content\Levels, runs the player and the boxes while a level is
    /// played, and draws the level, its HUD line and the menu over all.
    /// </summary>
    class Game1 : Game
    {
        GraphicsDeviceManager graphics;                     //Graphics device manager
        SpriteBatch spriteBatch;                            //Sprite batch for the level
        BitmapFont hudFont;                                 //Font for the HUD line
        Texture2D FloorTexture, WallTexture, GoalTexture, BoxTexture, PlayerTexture;
        public Menu menu;                                   //Main and pause menu
        public Player player;                               //The player of the current level
        public Box[] Boxes;                                 //The boxes of the current level
        List<int> Goals;                                    //Tile ids of the goals
        string[] Map;                                       //Rows of the current level
        int LevelWidth;                                     //Tiles in the widest row

        public bool bRun;                                   //Is a game running
        public bool bGamePaused;                            //Is the game paused
        public bool bLevelComplete;                         //Are all boxes on goals
        public int CurrentLevel;                            //Index into Levels
        public string[] Levels;                             //Level files
        public Stopwatch GameClock;                         //Time spent on the level

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // LoadNextLevel wraps the index modulo this length, so the last entry is followed by
            // the first.
            Levels = new string[] { @"Content\Levels\level1.txt", @"Content\Levels\level2.txt", @"Content\Levels\level3.txt" };
            GameClock = new Stopwatch();
        }

        /// <summary>
        /// Creates the menu and loads the font and the art.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            menu = new Menu(GraphicsDevice, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), this);
            hudFont = new BitmapFont(@"Content\Fonts\calibri.xml");
            hudFont.Reset(GraphicsDevice);
            FloorTexture = LoadTexture("floor");
            WallTexture = LoadTexture("wall");
            GoalTexture = LoadTexture("goal");
            BoxTexture = LoadTexture("box");
            PlayerTexture = LoadTexture("player");
        }

        Texture2D LoadTexture(string name)
        {
            // The stream is disposed once the texture has been built from it.
            using (Stream stream = TitleContainer.OpenStream(@"Content\Textures\" + name + ".png"))
                return Texture2D.FromStream(GraphicsDevice, stream);
        }

        /// <summary>
        /// (Re)loads Levels[CurrentLevel] and starts it with the clock at zero. Serves Start Game
        /// and Reset Level.
        /// </summary>
        public void StartGame()
        {
            List<string> rows = new List<string>();
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(Levels[CurrentLevel])))
                while (!reader.EndOfStream) rows.Add(reader.ReadLine());
            Map = rows.ToArray();
            // Tile ids use the widest row as the row stride, so short rows still get distinct ids;
            // with a width of 6, tile (3,2) is 2*6+3 = 15.
            LevelWidth = 0;
            foreach (string row in Map) LevelWidth = Math.Max(LevelWidth, row.Length);

            List<Box> boxList = new List<Box>();
            // Walls are gathered first and written to the player's collision layer after the scan,
            // because the player may be created after some walls have been read.
            List<int> walls = new List<int>();
            Goals = new List<int>();
            for (int y = 0; y < Map.Length; y++)
                for (int x = 0; x < Map[y].Length; x++)
                {
                    int tileID = y * LevelWidth + x;
                    // Tiles are 32 pixels square, so the pixel location is the tile position times
                    // 32.
                    Vector2 location = new Vector2(x * 32, y * 32);
                    switch (Map[y][x])
                    {
                        case '#': walls.Add(tileID); break;
                        case '.': Goals.Add(tileID); break;
                        case '$': boxList.Add(new Box(location, tileID, LevelWidth)); break;
                        // A box on a goal records the goal and then falls through to create the
                        // box.
                        case '*': Goals.Add(tileID); goto case '$';
                        // A player on a goal records the goal and then falls through to create the
                        // player.
                        case '+': Goals.Add(tileID); goto case '@';
                        // The collision layer has room for every tile of the widest row times the
                        // row count.
                        case '@': player = new Player(location, tileID, new Vector2(LevelWidth, Map.Length), LevelWidth * Map.Length); break;
                    }
                }
            // Boxes are not written here; they are passed to the player on every update instead.
            foreach (int tileID in walls) player.CollisionLayer[tileID] = "1";
            Boxes = boxList.ToArray();

            bRun = true;
            bGamePaused = false;
            bLevelComplete = false;
            // Restart zeroes the clock and starts it, so a reset level times from nothing.
            GameClock.Restart();
        }

        /// <summary>
        /// Starts the next level, from the last back to the first.
        /// </summary>
        public void LoadNextLevel()
        {
            CurrentLevel = (CurrentLevel + 1) % Levels.Length;
            StartGame();
        }

        /// <summary>
        /// Ends the run and shows the main menu on its first item, with the first level next.
        /// </summary>
        public void EndGame()
        {
            bRun = false;
            bGamePaused = false;
            bLevelComplete = false;
            // Reset stops the clock and zeroes it, so the HUD shows no stale time.
            GameClock.Reset();
            CurrentLevel = 0;
            menu.bVisible = true;
            // Menu items count from 1, and 1 is the item that starts a game.
            menu.CurrentItem = 1;
        }

        protected override void Update(GameTime gameTime)
        {
            // The menu is updated every frame, even during play, because pause, resume and next
            // level come through it.
            menu.Update();

            // A level is played: the player and then the boxes step, and the level is complete
            // once nothing moves and every box stands on a goal.
            if (bRun && !bGamePaused && !bLevelComplete && !menu.bVisible)
            {
                player.Update(Boxes);
                // A player still sliding keeps the level open, even when every box already stands
                // on a goal.
                bool bAllOnGoals = !player.bMoving;
                foreach (Box b in Boxes)
                {
                    b.Update();
                    if (b.bMoving || !Goals.Contains(b.TileID)) bAllOnGoals = false;
                }
                if (bAllOnGoals)
                {
                    bLevelComplete = true;
                    // The clock is stopped so the HUD keeps the finishing time.
                    GameClock.Stop();
                }
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // Map is empty until StartGame has run, so nothing of a level is drawn before that.
            if (bRun)
            {
                spriteBatch.Begin();
                for (int y = 0; y < Map.Length; y++)
                    for (int x = 0; x < Map[y].Length; x++)
                        spriteBatch.Draw(Map[y][x] == '#' ? WallTexture : Goals.Contains(y * LevelWidth + x) ? GoalTexture : FloorTexture, new Vector2(x * 32, y * 32), Color.White);
                // Boxes are drawn after the tiles and the player after the boxes, so each lies on
                // top of the one before.
                foreach (Box b in Boxes) spriteBatch.Draw(BoxTexture, b.Location, Color.White);
                // Angle is in degrees, 0 facing up; the texture turns about its centre.
                spriteBatch.Draw(PlayerTexture, player.Location + player.Center, null, Color.White, MathHelper.ToRadians(player.Angle), player.Center, 1f, SpriteEffects.None, 0f);
                spriteBatch.End();

                // The HUD sits one line height above the bottom edge, and the level number is
                // shown counting from 1.
                hudFont.DrawString(0, GraphicsDevice.Viewport.Height - hudFont.LineHeight, Color.White, string.Format("Level {0}   Moves: {1}   Pushes: {2}   Time: {3:mm\\:ss}", CurrentLevel + 1, player.iMoves, player.iPushes, GameClock.Elapsed));
            }

            // The menu is drawn last so it covers the level.
            menu.Draw(GraphicsDevice);

            base.Draw(gameTime);
        }
    }
}
