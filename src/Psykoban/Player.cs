/*
 * Moves a grid-based player one tile at a time from keyboard or gamepad input, pushing boxes and
 * stopping at walls. Each frame Update first calls CheckInput, which starts a move only when no
 * move is in progress, saving OldLocation and setting Speed. Update then either turns Angle toward
 * the new heading in RotAccel steps or, once facing it, advances Location by Speed until a full
 * tile is covered, then commits TileID and the move counter. Walls are CollisionLayer cells equal
 * to "1", and BoxCanMove checks the tile beyond a pushed box. TileID is a row-major index, so
 * vertical steps shift it by LevelSize.X.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Psykoban
{
	public class Player
	{
		public Vector2 Location;
		/// <summary>
		/// Position at the start of the current move; the move ends once Location is one tile
		/// (Rect.Width or Rect.Height) away from it.
		/// </summary>
		public Vector2 OldLocation;
		/// <summary>
		/// Index into CollisionLayer; up subtracts LevelSize.X, down adds it, left subtracts 1,
		/// right adds 1.
		/// </summary>
		private int TileID;

		public Rectangle Rect;
		public Vector2 Center;

		private Vector2 LevelSize;
		/// <summary>
		/// Allocated with levelLength empty entries, so the caller must fill it; unset entries do
		/// not equal "1" and are therefore walkable.
		/// </summary>
		public string[] CollisionLayer;

		/// <summary>
		/// Pixels moved per update; Update zeroes the axis not being travelled so only one
		/// component acts.
		/// </summary>
		private Vector2 Speed;
		private float MaxSpeed;

		private bool bUpKey;
		private bool bDownKey;
		private bool bLeftKey;
		private bool bRightKey;

		private bool bMoveUp;
		private bool bMoveDown;
		private bool bMoveLeft;
		private bool bMoveRight;
		/// <summary>
		/// True from the moment CheckInput starts a move until Update finishes or blocks it; no new
		/// direction is accepted meanwhile.
		/// </summary>
		public bool bMoving;

		public int iMoves;
		public int iPushes;

		public bool bRotate;
		/// <summary>
		/// Degrees, with targets 0 up, 90 right, 180 down, 270 left as used in Update; starts at
		/// 90.
		/// </summary>
		public int Angle;
		public int RotAccel;

		private KeyboardState keybState;
		private GamePadState padState;

		private bool bUseRotation;

		public Player(Vector2 spawnLoc, int spawnTileID, Vector2 thisLevelSize, int levelLength)
		{
			Location = spawnLoc;
			TileID = spawnTileID;

			LevelSize = thisLevelSize;
			CollisionLayer = new string[levelLength];

			// Tiles are 32 pixels, so at MaxSpeed 2 a move takes 16 updates once rotation is done.
			Rect = new Rectangle(96, 96, 32, 32);
			Center = new Vector2(16, 16);
            
			MaxSpeed = 2;
			Speed = new Vector2(0,0);

			Angle = 90;
			RotAccel = 10;

			bUseRotation = true;

			bRotate = false;
			bMoving = false;
		}

		public void Update(Box[] Boxes)
		{
			// Input is read first so a newly started move begins in the same update.
			CheckInput();

			bool bCantMove = false;

			if (bMoveUp)
			{
				//Apply movement
				Speed.X = 0;

				// Turning phase: Location does not change until Angle reaches 0. From 90 it drops
				// 80, 70 … 0 in nine updates; from 270 it rises to 360, which is wrapped to 0.
				if (bUseRotation && Angle != 0)
				{
					if (Angle <= 180)
						Angle = Angle - RotAccel;
					if (Angle > 180)
						Angle = Angle + RotAccel;
					if (Angle == -RotAccel)
						Angle = 360 - RotAccel;
					else if (Angle == 360)
						Angle = 0;
				}
				else
				{
					// Still short of a full tile, so the target tile is rechecked on every step.
					// The bounds test uses > 0, so index 0 is never treated as a wall.
					if (Location.Y > OldLocation.Y - Rect.Height)
					{
						//Check for potential collisions
						if (TileID - Convert.ToInt32(LevelSize.X) > 0 && TileID - Convert.ToInt32(LevelSize.X) < CollisionLayer.Length && CollisionLayer[TileID - Convert.ToInt32(LevelSize.X)] == "1")
						{
							//Collision found, stop the player
							bMoveUp = false;
							bMoving = false;
						}
						else
						{
							// Only stationary boxes on the target tile are considered; each one is
							// pushed with the player's Speed if the tile beyond it is free.
							foreach (Box b in Boxes)
							{
								if (b != null)
								{
									if (b.bMoving == false && b.TileID == TileID - Convert.ToInt32(LevelSize.X))
									{
										if (BoxCanMove(Boxes, b.TileID, 0))
										{
											iPushes++;
											b.Move(Speed);
										}
										else
										{
											bCantMove = true;
											bMoveUp = false;
											bMoving = false;
										}
									}
								}
							}
							// A blocked push cancels the step and snaps the player back to where
							// the move began.
							if (bCantMove == false)
								Location.Y += Speed.Y;
							else
							{
								Location.Y = OldLocation.Y;
								Speed.Y = 0;
							}
						}
					}
					else
					{
						// The full tile is covered: Location is snapped to exactly one tile from
						// OldLocation to drop any overshoot. Example: OldLocation.Y 128 at speed
						// -2 reaches 96, and the test 96 > 96 fails here.
						iMoves++;
						TileID -= Convert.ToInt32(LevelSize.X);
						Location.Y = OldLocation.Y - Rect.Height;
						Speed.Y = 0;
						bMoveUp = false;
						bMoving = false;
					}
				}
			}
			else if (bMoveDown)
			{
				//Apply movement
				Speed.X = 0;

				// Turns toward 180: angles below it rise and angles above it fall, so from 90 it
				// takes nine updates.
				if (bUseRotation && Angle != 180)
				{
					if (Angle < 180)
						Angle = Angle + RotAccel;
					if (Angle > 180)
						Angle = Angle - RotAccel;
					if (Angle == -RotAccel)
						Angle = 360 - RotAccel;
					else if (Angle == 360 + RotAccel)
						Angle = RotAccel;
				}
				else
				{
					// Mirrors the up branch with +LevelSize.X and direction code 1.
					if (Location.Y < OldLocation.Y + Rect.Height)
					{
						//Check for potential collisions
						if (TileID + Convert.ToInt32(LevelSize.X) > 0 && TileID + Convert.ToInt32(LevelSize.X) < CollisionLayer.Length && CollisionLayer[TileID + Convert.ToInt32(LevelSize.X)] == "1")
						{
							//Collision found, stop the player
							bMoveDown = false;
							bMoving = false;
						}
						else
						{
							foreach (Box b in Boxes)
							{
								if (b != null)
								{
									if (b.bMoving == false && b.TileID == TileID + Convert.ToInt32(LevelSize.X))
									{
										if (BoxCanMove(Boxes, b.TileID, 1))
										{
											iPushes++;
											b.Move(Speed);
										}
										else
										{
											bCantMove = true;
											bMoveDown = false;
											bMoving = false;
										}
									}
								}
							}
							if (bCantMove == false)
								Location.Y += Speed.Y;
							else
							{
								Location.Y = OldLocation.Y;
								Speed.Y = 0;
							}
						}
					}
					else
					{
						iMoves++;
						TileID += Convert.ToInt32(LevelSize.X);
						Location.Y = OldLocation.Y + Rect.Height;
						Speed.Y = 0;
						bMoveDown = false;
						bMoving = false;
					}
				}
			}
			else if (bMoveLeft)
			{
				//Apply movement
				Speed.Y = 0;

				// Turns toward 270. Example from 0: 0 <= 90 gives -10, which is wrapped to 350,
				// then it falls by 10 until 270.
				if (bUseRotation && Angle != 270)
				{
					if (Angle <= 90 || Angle > 270)
						Angle = Angle - RotAccel;
					if (Angle < 270 && Angle > 90)
						Angle = Angle + RotAccel;
					if (Angle == -RotAccel)
						Angle = 360 - RotAccel;
					else if (Angle == 360 + RotAccel)
						Angle = RotAccel;
				}
				else
				{
					// Mirrors the up branch along X with TileID - 1 and direction code 2.
					if (Location.X > OldLocation.X - Rect.Width)
					{
						//Check for potential collisions
						if (TileID - 1 > 0 && TileID - 1 < CollisionLayer.Length && CollisionLayer[TileID - 1] == "1")
						{
							//Collision found, stop the player
							bMoveLeft = false;
							bMoving = false;
						}
						else
						{
							foreach (Box b in Boxes)
							{
								if (b != null)
								{
									if (b.bMoving == false && b.TileID == TileID - 1)
									{
										if (BoxCanMove(Boxes, b.TileID, 2))
										{
											iPushes++;
											b.Move(Speed);
										}
										else
										{
											bCantMove = true;
											bMoveLeft = false;
											bMoving = false;
										}
									}
								}
							}
							if (bCantMove == false)
								Location.X += Speed.X;
							else
							{
								Location.X = OldLocation.X;
								Speed.X = 0;
							}
						}
					}
					else
					{
						// Commits the leftward move by one tile index.
						iMoves++;
						TileID -= 1;
						Location.X = OldLocation.X - Rect.Width;
						Speed.X = 0;
						bMoveLeft = false;
						bMoving = false;
					}
				}
			}
			else if (bMoveRight)
			{
				//Apply movement
				Speed.Y = 0;

				// Turns toward 90: angles in (90, 270] fall, others rise, and 370 wraps to
				// RotAccel.
				if (bUseRotation && Angle != 90)
				{
					if (Angle > 90 && Angle <= 270)
						Angle = Angle - RotAccel;
					if (Angle > 270 || Angle < 90)
						Angle = Angle + RotAccel;
					if (Angle == -RotAccel)
						Angle = 360 - RotAccel;
					else if (Angle == 360 + RotAccel)
						Angle = RotAccel;
				}
				else
				{
					// Mirrors the left branch with TileID + 1 and direction code 3.
					if (Location.X < OldLocation.X + Rect.Width)
					{
						//Check for potential collisions
						if (TileID + 1 > 0 && TileID + 1 < CollisionLayer.Length && CollisionLayer[TileID + 1] == "1")
						{
							//Collision found, stop the player
							bMoveRight = false;
							bMoving = false;
						}
						else
						{
							foreach (Box b in Boxes)
							{
								if (b != null)
								{
									if (b.bMoving == false && b.TileID == TileID + 1)
									{
										if (BoxCanMove(Boxes, b.TileID, 3))
										{
											iPushes++;
											b.Move(Speed);
										}
										else
										{
											bCantMove = true;
											bMoveRight = false;
											bMoving = false;
										}
									}
								}
							}
							if (bCantMove == false)
								Location.X += Speed.X;
							else
							{
								Location.X = OldLocation.X;
								Speed.X = 0;
							}
						}
					}
					else
					{
						// Commits the rightward move by one tile index.
						iMoves++;
						TileID += 1;
						Location.X = OldLocation.X + Rect.Width;
						Speed.X = 0;
						bMoveRight = false;
						bMoving = false;
					}
				}
			}
		}

		/// <summary>
		/// A direction counts as held from the arrow keys, WASD, the first gamepad's D-pad, or the
		/// left stick past 0.25. A move starts only when exactly one direction is held and none is
		/// in progress, so diagonals and opposing keys do nothing.
		/// </summary>
		private void CheckInput()
		{
			keybState = Keyboard.GetState();
			padState = GamePad.GetState(PlayerIndex.One);

			if (keybState.IsKeyDown(Keys.Up) || keybState.IsKeyDown(Keys.W) || padState.DPad.Up == ButtonState.Pressed || padState.ThumbSticks.Left.Y > 0.25)
				bUpKey = true;
			else
				bUpKey = false;

			if (keybState.IsKeyDown(Keys.Down) || keybState.IsKeyDown(Keys.S) || padState.DPad.Down == ButtonState.Pressed || padState.ThumbSticks.Left.Y < -0.25)
				bDownKey = true;
			else
				bDownKey = false;

			if (keybState.IsKeyDown(Keys.Left) || keybState.IsKeyDown(Keys.A) || padState.DPad.Left == ButtonState.Pressed || padState.ThumbSticks.Left.X < -0.25)
				bLeftKey = true;
			else
				bLeftKey = false;

			if (keybState.IsKeyDown(Keys.Right) || keybState.IsKeyDown(Keys.D) || padState.DPad.Right == ButtonState.Pressed || padState.ThumbSticks.Left.X > 0.25)
				bRightKey = true;
			else
				bRightKey = false;

			if (bUpKey && !bDownKey && !bLeftKey && !bRightKey && !bMoving)
			{
				bMoveUp = true;
				bMoving = true;
				// This snapshot is the anchor that Update measures tile completion against.
				OldLocation = Location;
				Speed.Y = -MaxSpeed;
				// bRotate is set here only when the heading differs; this method does not clear
				// it.
				if (bUseRotation && Angle != 0)
					bRotate = true;
			}
			else if (!bUpKey && bDownKey && !bLeftKey && !bRightKey && !bMoving)
			{
				bMoveDown = true;
				bMoving = true;
				OldLocation = Location;
				Speed.Y = MaxSpeed;
				if (bUseRotation && Angle != 180)
					bRotate = true;
			}
			else if (!bUpKey && !bDownKey && bLeftKey && !bRightKey && !bMoving)
			{
				bMoveLeft = true;
				bMoving = true;
				OldLocation = Location;
				Speed.X = -MaxSpeed;
				if (bUseRotation && Angle != 270)
					bRotate = true;
			}
			else if (!bUpKey && !bDownKey && !bLeftKey && bRightKey && !bMoving)
			{
				bMoveRight = true;
				bMoving = true;
				OldLocation = Location;
				Speed.X = MaxSpeed;
				if (bUseRotation && Angle != 90)
					bRotate = true;
			}
		}

		/// <summary>
		/// Direction codes are 0 up, 1 down, 2 left, 3 right, matching the calls in Update. It
		/// returns false if any box sits on the tile beyond tileID or that tile is a wall; with
		/// LevelSize.X 10, a box at 25 pushed up checks tile 15.
		/// </summary>
		private bool BoxCanMove(Box[] Boxes, int tileID, int Direction)
		{
			foreach (Box box in Boxes)
			{
				if (box != null)
				{
					if (Direction == 0 && box.TileID == tileID - Convert.ToInt32(LevelSize.X))
						return false;
					if (Direction == 1 && box.TileID == tileID + Convert.ToInt32(LevelSize.X))
						return false;
					if (Direction == 2 && box.TileID == tileID - 1)
						return false;
					if (Direction == 3 && box.TileID == tileID + 1)
						return false;
				}
			}

			// Out-of-range indices and index 0 fail the bounds test and so count as free, not as
			// walls.
			if (Direction == 0 && tileID - Convert.ToInt32(LevelSize.X) > 0 && tileID - Convert.ToInt32(LevelSize.X) < CollisionLayer.Length && CollisionLayer[tileID - Convert.ToInt32(LevelSize.X)] == "1")
				return false;
			else if (Direction == 1 && tileID + Convert.ToInt32(LevelSize.X) > 0 && tileID + Convert.ToInt32(LevelSize.X) < CollisionLayer.Length && CollisionLayer[tileID + Convert.ToInt32(LevelSize.X)] == "1")
				return false;
			else if (Direction == 2 && tileID - 1 > 0 && tileID - 1 < CollisionLayer.Length && CollisionLayer[tileID - 1] == "1")
				return false;
			else if (Direction == 3 && tileID + 1 > 0 && tileID + 1 < CollisionLayer.Length && CollisionLayer[tileID + 1] == "1")
				return false;

			return true;
		}
	}
}
