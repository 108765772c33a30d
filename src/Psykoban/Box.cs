using System;
using Microsoft.Xna.Framework;

namespace Psykoban
{
	/// <summary>
	/// A box the player pushes. Move starts a slide of one tile at the pusher's speed; Update steps it
	/// each frame as the player steps, so both arrive together, then snaps it to the grid.
	/// </summary>
	public class Box
	{
		public Vector2 Location;
		public Vector2 OldLocation;
		public int TileID;
		public bool bMoving;

		private Vector2 Speed;
		private int LevelWidth;

		public Box(Vector2 spawnLoc, int spawnTileID, int levelWidth)
		{
			Location = spawnLoc;
			TileID = spawnTileID;
			LevelWidth = levelWidth;
			bMoving = false;
		}

		/// <summary>
		/// Starts a slide of one 32-pixel tile in the direction of speed.
		/// </summary>
		public void Move(Vector2 speed)
		{
			OldLocation = Location;
			Speed = speed;
			bMoving = true;
		}

		/// <summary>
		/// Runs once per frame after the player's update.
		/// </summary>
		public void Update()
		{
			if (bMoving)
			{
				if (Vector2.Distance(Location, OldLocation) < 32)
					Location += Speed;
				else
				{
					// Snap to the tile and take its id: ±1 across a row, ± the row width across rows.
					Location = OldLocation + Vector2.Normalize(Speed) * 32;
					TileID += Speed.X != 0 ? Math.Sign(Speed.X) : Math.Sign(Speed.Y) * LevelWidth;
					bMoving = false;
				}
			}
		}
	}
}
