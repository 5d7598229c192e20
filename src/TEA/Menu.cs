/*
 * Runs the in-game pause menu as a state machine. Update reads the keyboard and gamepad each frame
 * and moves a cursor on the active layer. It also uses items, attaches gear, fires techs and
 * magicks, toggles support abilities, swaps party slots, nudges the screen rectangle and writes
 * save slots. Draw paints whichever screen current_state selects, from the same pos, layer and
 * current_state, so the cursor Update moves is the one Draw shows. A millisecond cooldown in timer
 * gates all input. Draw sorts the caller's player and item lists in place, which fixes the index
 * order both methods then rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using SpaceAdventure;
using StarCrossII;

/*
 * Menu.cs
 * -Handles the creation of the In-Game Menu
 * -Handles the options selected in the Menu
 */
namespace TEA
{
	/// <summary>
	/// Holds all menu state between frames. The game is expected to call UpdateTimer, Update and
	/// Draw on the same instance, passing the shared game lists each time.
	/// </summary>
	public class Menu
	{
		//Used to store the cursor and layer positions
		public Vector2[] pos = new Vector2[3];
		/// <summary>
		/// Index into pos of the layer the cursor currently edits. 0 is the first list (an item,
		/// gear slot, tech or party slot) and 1 is the second (a target player, an equip or a
		/// reserve slot), so pos[0] keeps the outer choice while pos[1] moves.
		/// </summary>
		protected int layer;

		//Timer tick increments
		public int timer;

		//Tex2D to hold our background graphic
		public string tex_path;
		/// <summary>
		/// Drawn full-size at the origin as the menu backdrop on every screen. Only tex_path is set
		/// in this class.
		/// </summary>
		public Texture2D tex;

		//State Machine Pointer
		public enum MenuState
		{
			/// <summary>
			/// The order here has no effect on navigation; the Hub screen maps cursor rows 0 to 9
			/// onto states explicitly in Update.
			/// </summary>
			Hub, Status, Items, Equip, Techs, Magicks, Special, Support, Party, Save, Config, Achievements
		}
		/// <summary>
		/// Starts at Hub from the constructor. Both Update and Draw branch on it, so setting it
		/// from outside switches the screen directly.
		/// </summary>
		public MenuState current_state;

		public List<Equip> fullEquips;

		/// <summary>
		/// These are effect names passed to sound.PlaySfx, for moving, confirming and cancelling
		/// respectively.
		/// </summary>
		public string sound_cursor = "cursor";
		public string sound_yes = "decision";
		public string sound_no = "cancel";
		/// <summary>
		/// Written by the save routine as the first line of the events file, followed by guildRank.
		/// </summary>
		public int gold;
		public int guildRank;

		/// <summary>
		/// All three play-time counters hold raw milliseconds, not hours, minutes or seconds; Draw
		/// divides them by 3600000, 60000 and 1000 to get the displayed clock parts.
		/// </summary>
		public int hours_played;
		public int minutes_played;
		public int seconds_played;
		public int milliseconds_played;

		/// <summary>
		/// Adds the frame's elapsed milliseconds to every counter. The smaller units wrap so their
		/// quotients stay within range. After 61000 ms, seconds_played has wrapped to 0, so the
		/// shown seconds restart while minutes_played / 60000 reads 1.
		/// </summary>
		public void UpdateTimer(GameTime gametime)
		{
			seconds_played += gametime.ElapsedGameTime.Milliseconds;

			// Wraps once the count passes a full minute, so seconds_played / 1000 shows at most
			// 60.
			if(seconds_played > 60000)
			{
				seconds_played = 0;
			}

			minutes_played += gametime.ElapsedGameTime.Milliseconds;

			// Wraps after a full hour of milliseconds, so minutes_played / 60000 stays at 60 or
			// below.
			if (minutes_played > 3600000)
			{
				minutes_played = 0;
			}

			// Never wraps. hours_played / 3600000 in Draw gives whole hours from the running
			// total.
			hours_played += gametime.ElapsedGameTime.Milliseconds;
		}

		/// <summary>
		/// Starts on the Hub screen with all cursors at zero.
		/// </summary>
		public Menu(string path)
		{
			tex_path = path;
			current_state = MenuState.Hub;
		}

		/// <summary>
		/// Set by the save routine when storage access throws, and cleared at the start of each
		/// save attempt.
		/// </summary>
		public bool saveFailed;

		/// <summary>
		/// One frame of menu input. Each call first refreshes player stats and narrows local views
		/// of the lists to what the current screen shows. Then, only when the cooldown has run out,
		/// it handles Down, Up, Right, Left, Enter and Back, in that order, all within the same
		/// frame. Each handled press resets timer, so the later checks that require timer == 0 stop
		/// a single press from cascading. screen and container are ref, so bounds changes and the
		/// opened storage container reach the caller.
		/// </summary>
		public void Update(
			GameTime gametime,
			PlayerIndex pIndex,
			Map map,
			Map_Handler map_handler,
			Sound sound,
			Sound_Handler sound_handler,
			List<Item> items,
			List<Player> players,
			List<Player> side_players,
			Item_Handler item_handler,
			List<Equip> equips,
			Equipment_Handler equipment_handler,
			List<Tech> techs,
			List<Magick> magicks,
			List<StatusEffect> statusEffects,
			Player_Handler player_handler,
			Tech_Handler tech_handler,
			Magick_Handler magick_handler,
			List<Enemy> enemies,
			List<Quest> quests,
			QuestHandler quest_handler,
			List<Location> locations,
			LocationHandler location_handler,
			List<Achievement> achievements,
			AchievementHandler achievementHandler,
			int[] event_handles,
			StorageDeviceManager deviceManager,
			GraphicsDevice device,
			SaveFile[] files,
			ref Rectangle screen,
			ref StorageContainer container,
			SpaceAdventure.System system,
			SpaceAdventure.SpaceShip miniGameSpaceShip)
		{
			//Capture our current keyboard and gamepad states
			KeyboardState state = Keyboard.GetState();
			GamePadState padState = GamePad.GetState(pIndex);

			//Tick is pretty much a cooldown counter used so that you don't flip between many options when you 
			//press the direction key or button. And also to fix up a putrid corner case on the equip menu
			timer -= gametime.ElapsedGameTime.Milliseconds;
			// Clamps the cooldown so the later timer == 0 tests can succeed. For example, 150
			// minus a 16 ms frame repeated ten times gives -10, which becomes 0.
			if(timer <= 0)
			{
			    timer = 0;
			}

            // Recomputes each player's stats every frame, so the support and gear bonuses read
            // below and in Draw reflect the latest equips.
            foreach(Player p1 in players)
            {
                p1.UpdateStats();
            }

			// List.FindAll returns a new list, so this filter only changes the items seen in this
			// call. Cursor bounds and item indices below count only stacks with quantity above
			// zero.
			items = items.FindAll(i1 => i1.quantity > 0);

			// In Equip, pos[0].X picks the player and pos[0].Y picks the slot, where 0 is Weapon,
			// 1 Armor, 2 Ring and 3 Necklace. The local list keeps only that slot type for that
			// player's name, so pos[1].Y indexes the same list Draw builds.
			if (current_state == MenuState.Equip)
			{
				if(pos[0].Y == 0)
				{
					equips = equips.FindAll(e1 => e1.type == "Weapon" && e1.who_can_use == players[(int)pos[0].X].name);
				}
				if(pos[0].Y == 1)
				{
					equips = equips.FindAll(e1 => e1.type == "Armor" && e1.who_can_use == players[(int)pos[0].X].name);
				}
				if(pos[0].Y == 2)
				{
					equips = equips.FindAll(e1 => e1.type == "Ring" && e1.who_can_use == players[(int)pos[0].X].name);
				}
				if(pos[0].Y == 3)
				{
					equips = equips.FindAll(e1 => e1.type == "Necklace" && e1.who_can_use == players[(int)pos[0].X].name);
				}
                // Sorts by quantity, highest first, so owned gear sits at the top and
                // zero-quantity entries collect at the end, where the down-bound check stops the
                // cursor.
                equips.Sort(delegate(Equip e1, Equip e2)
                {
                    return e2.quantity.CompareTo(e1.quantity);
                });
			}
			// Techs lists non-ultimate techs and Special lists ultimate techs, both for the player
			// at pos[0].X. These are the lists pos[0].Y indexes on Enter.
			if (current_state == MenuState.Techs)
			{
				techs = techs.FindAll(t1 => t1.player == players[(int)pos[0].X].name && t1.isUltimate == false);
			}
			if (current_state == MenuState.Special)
			{
				techs = techs.FindAll(t1 => t1.player == players[(int)pos[0].X].name && t1.isUltimate == true);
			}

			//If our cooldown has come to 0, we can then proceed to check for a state change
			if (timer == 0)
			{
				//Check to see if we want to scroll down
				if (state.IsKeyDown(Keys.Down) || padState.DPad.Down == ButtonState.Pressed || padState.ThumbSticks.Left.Y < -.5f)
				{
					//Play a cursor sound
					sound.PlaySfx(sound_cursor);

					//Move the cursor down
					pos[layer].Y++;

					//Restart the Cooldown
					timer = 150;

					// The hub has twelve rows, so row 11 is the last.
					if (current_state == MenuState.Hub)
					{
						if (pos[layer].Y > 11)
						{
							pos[layer].Y--;
						}
					}
					// Item rows stop at the last owned stack. With 3 stacks, pressing Down from
					// row 2 moves to 3 and is pulled back to 2.
					if (current_state == MenuState.Items && layer == 0)
					{
						if (pos[layer].Y > items.Count - 1)
						{
							pos[layer].Y--;

						}
					}
					if (current_state == MenuState.Items && layer == 1)
					{
						if (pos[layer].Y > players.Count - 1)
						{
							pos[layer].Y--;

						}
					}
					if (current_state == MenuState.Equip && layer == 0)
					{
						if (pos[layer].Y > 3) //Weapon, Armor, Ring, Necklace = 4 items
						{
							pos[layer].Y--;

						}
					}
					// The || short-circuits, so an out-of-range row is pulled back before equips
					// is indexed. A zero-quantity row also blocks movement, which works because
					// the sort put every owned item first.
					if (current_state == MenuState.Equip && layer == 1)
					{
						if (pos[layer].Y > equips.Count - 1 || equips[(int)pos[layer].Y].quantity <= 0) //Make sure we're not going outside of our size
						{
							pos[layer].Y--;

						}
					}
					// On layer 1 the cursor picks a target player, so it is bounded by party size
					// rather than by the tech count.
					if (current_state == MenuState.Techs && layer == 1 || current_state == MenuState.Special && layer == 1)
					{
						if (pos[layer].Y > players.Count -1)
						{
							pos[layer].Y--;

						}
					}
					if (current_state == MenuState.Techs && layer == 0 || current_state == MenuState.Special && layer == 0)
					{
						if (pos[layer].Y > techs.Count - 1)
						{
							pos[layer].Y--;

						}
					}
					// Bounded by the support list of the player at pos[0].X, which Right and Left
					// select on the same layer.
					if (current_state == MenuState.Support && layer == 0)
					{
						if (pos[layer].Y > players[(int)pos[layer].X].supportAbilities.Count -1)
						{
							pos[layer].Y--;

						}
					}
					if (current_state == MenuState.Magicks && layer == 0)
					{
						if (pos[layer].Y > magicks.Count - 1)
						{
							pos[layer].Y--;

						}
					}
					// Layer 0 covers active party slots 0 to 2 and wraps back to the top instead
					// of stopping. With only 2 players, moving past row 1 also wraps.
					if (current_state == MenuState.Party && layer == 0)
					{
						if (pos[layer].Y > 2 || pos[layer].Y > players.Count - 1)
						{
							pos[layer].Y = 0;
						}
					}
					// Layer 1 covers reserve slots, which start at party slot 3. With 5 players
					// there are 2 reserves, so Count - 4 = 1 is the last row and the cursor wraps
					// after it.
					if (current_state == MenuState.Party && layer == 1)
					{
						if (pos[layer].Y > 2 || pos[layer].Y > players.Count - 4)
						{
							pos[layer].Y = 0;
						}
					}
					// Matches the five save slots, 0 to 4, that Draw lists.
					if (current_state == MenuState.Save)
					{
						if (pos[layer].Y > 4)
						{
							pos[layer].Y--;

						}
					}
					// Config layer 1 with pos[0].X at 0 moves the screen origin down one pixel per
					// accepted press. Increments happen only while Y is at most 300.
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0)
					{
						if(screen.Y <= 300)
							screen.Y++;
					}
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1)
					{
						if (screen.Height <= 600)
							screen.Height++;
					}
					// Clamps to the last achievement instead of stepping back one, so any
					// overshoot lands on the final row.
					if(current_state == MenuState.Achievements)
					{
						if(pos[layer].Y > achievements.Count - 1)
						{
							pos[layer].Y = achievements.Count - 1;
						}
					}
				}

				//Check to see if we want to scroll up
				if (state.IsKeyDown(Keys.Up) || padState.DPad.Up == ButtonState.Pressed || padState.ThumbSticks.Left.Y > .5f)
				{
					//Play a cursor sound
					sound.PlaySfx(sound_cursor);

					// Up uses the same top bound, 0, on every screen, so no per-state checks are
					// needed for it.
					pos[layer].Y--;

					//Restart cooldown
					timer = 150;

					//Check to make sure we are not trying to scroll up if we are at the top of the menu
					if (pos[layer].Y < 0)
					{
					   pos[layer].Y = 0;
					}
					// Mirrors Down. Y drops one per accepted press while it is 0 or more, and
					// Height shrinks while it is at least 300.
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0)
					{
						if (screen.Y >= 0)
							screen.Y--;
					}
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1)
					{
						if (screen.Height >= 300)
							screen.Height--;
					}
				}

				//Check to see if we want to scroll right
				if (state.IsKeyDown(Keys.Right) || padState.DPad.Right == ButtonState.Pressed || padState.ThumbSticks.Left.X > .5f)
				{
					//Play a cursor sound
					sound.PlaySfx(sound_cursor);

					// X picks the player column on most screens. The checks below undo a step past
					// the last player.
					pos[layer].X++;

					//Restart cooldown
					timer = 150;

					//Check to see if we are trying to go right too much
					if(current_state == MenuState.Hub && pos[layer].X > 0)
					{
					   // The hub is a single column, so X is held at 0.
					   pos[layer].X = 0;
					}
					// Status shows the player whose party_slot equals pos[layer].X, so the bound
					// is one less than the party size.
					if (current_state == MenuState.Status && pos[layer].X > players.Count -1)
					{
						pos[layer].X--;
					}
					if (current_state == MenuState.Items && layer == 1)
					{
						if (pos[layer].X > players.Count - 1)
						{
							pos[layer].X--;

						}
					}
					// Only layer 0 changes the player. Layer 1 browses that player's gear, which
					// the filter at the top of Update rebuilds whenever X changes.
					if (current_state == MenuState.Equip && layer == 0)
					{
						if (pos[layer].X > players.Count - 1)
						{
							pos[layer].X--;

						}
					}
					if (current_state == MenuState.Techs && layer == 0 || current_state == MenuState.Special && layer == 0)
					{
						if (pos[layer].X > players.Count - 1)
						{
							pos[layer].X--;

						}
					}
					if (current_state == MenuState.Support && layer == 0)
					{
						if (pos[layer].X > players.Count - 1)
						{
							pos[layer].X--;

						}
					}
					if (current_state == MenuState.Magicks && layer == 0)
					{
						if (pos[layer].X > players.Count - 1)
						{
							pos[layer].X--;

						}
					}
					// Right widens the origin X while it is at most 400, or the Width while it is
					// at most 800, depending on which option pos[0].X chose on layer 0.
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0)
					{
						if (screen.X <= 400)
							screen.X++;
					}
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1)
					{
						if (screen.Width <= 800)
							screen.Width++;
					}
					// Config has two options, position (X = 0) and size (X = 1), chosen on layer
					// 0.
					if(current_state == MenuState.Config && layer == 0)
					{
						if(pos[layer].X > 1)
						{
							pos[layer].X = 1;
						}
					}
				}

				//Check to see if we want to scroll left
				if (state.IsKeyDown(Keys.Left) || padState.DPad.Left == ButtonState.Pressed || padState.ThumbSticks.Left.X < -.5f)
				{
					//Play a cursor sound
					sound.PlaySfx(sound_cursor);

					// The left bound is 0 on every screen, so no per-state checks are needed.
					pos[layer].X--;

					//Restart cooldown
					timer = 150;

					if (pos[layer].X < 0)
					{
						pos[layer].X = 0;
					}
					// Left is the reverse of Right. Origin X shrinks while it is at least 0, and
					// Width while it is at least 400.
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0)
					{
						if (screen.X >= 0)
							screen.X--;
					}
					if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1)
					{
						if (screen.Width >= 400)
							screen.Width--;
					}
				}

				//We can't use 'X' to select anything, so we'll use 'Enter'
				if (state.IsKeyDown(Keys.Enter) || padState.Buttons.A == ButtonState.Pressed)
				{
					//Play a sound to indicate we've pressed a button
					sound.PlaySfx(sound_yes);

					//We check our current state so that we can determine what should happen when we press Enter
					//For example, if we are on an item, do we open an item window to show information about that item?
					//What if we're selecting an option, do we trigger that option?
					//Also is there an option to select at all?

					//Items
					if (current_state == MenuState.Items && layer == 1 && pos[0].Y <= items.Count - 1) //Use an Item
					{
						// pos[0].Y picks the item and pos[1].Y picks the target player. This check
						// comes before the layer 0 check below, so one press cannot both open the
						// target list and use the item.
						item_handler.Use(1, (int)pos[0].Y, (int)pos[1].Y, items, players, enemies, 100, 0f);
						if(items[(int)pos[0].Y].quantity == 0)
						{
							layer = 0;
						}
					}

					// Only stacks with for_menu set open the target layer. Other items are drawn
					// grayed and can't be chosen here.
					if (current_state == MenuState.Items && layer == 0 && pos[0].Y <= items.Count - 1 && items[(int)pos[layer].Y].quantity > 0 && items[(int)pos[layer].Y].for_menu == true)//Select Items, click into it
					{
						layer++;
					}

					// Attaches the chosen gear to the player at pos[0].X in the slot at pos[0].Y,
					// then returns to layer 0. The 300 ms timer also makes the next check fail, so
					// the same press does not reopen the gear list.
					if (current_state == MenuState.Equip && layer == 1 && pos[1].Y <= equips.Count - 1 && equips[(int)pos[1].Y].quantity > 0) //Select the Option, Do the Equip
					{
						equipment_handler.Attach((int)pos[1].Y, (int)pos[0].Y, (int)pos[0].X, equips, players);
						layer = 0;
						timer = 300;

					}

					// Requiring timer == 0 keeps a press that just attached gear from stepping
					// straight back into layer 1.
					if (current_state == MenuState.Equip && layer == 0 && timer == 0) //Select Items
					{
						layer++;
					}

					// Fires only when the user's mp covers the tech's sp_consumption. ConsumeCost
					// runs after Use, so the tech acts before its cost is taken.
					if (current_state == MenuState.Techs && layer == 1 && players[(int)pos[0].X].mp >= techs[(int)pos[0].Y].sp_consumption) //Triggers a Tech.
					{
						techs[(int)pos[0].Y].Use(1, (int)pos[0].X, (int)pos[1].Y, ref players, ref enemies, 100);
						techs[(int)pos[0].Y].ConsumeCost(players, (int)pos[0].X, sound);
					}

					// Placed after the layer 1 check so entering the target layer and firing a
					// tech never happen on the same press.
					if (current_state == MenuState.Techs && layer == 0 && pos[0].Y <= techs.Count - 1 && techs[(int)pos[0].Y].for_menu == true)
					{
						layer++;

					}

					// Toggles the highlighted support ability of the player at pos[0].X, and AP
					// acts as the budget. With ap 5 and cost 3, equipping leaves ap 2; unequipping
					// restores 5. An ability costing more than the current ap stays disabled.
					if (current_state == MenuState.Support && layer == 0 && pos[0].Y <= players[(int)pos[layer].X].supportAbilities.Count - 1)
					{
						if (players[(int)pos[layer].X].supportAbilities[(int)pos[layer].Y].isEquipped == false)
						{
							if (players[(int)pos[layer].X].ap >= players[(int)pos[layer].X].supportAbilities[(int)pos[layer].Y].cost)
							{
								players[(int)pos[layer].X].supportAbilities[(int)pos[layer].Y].isEquipped = true;
								players[(int)pos[layer].X].ap -= players[(int)pos[layer].X].supportAbilities[(int)pos[layer].Y].cost;
							}
						}
						else
						{
							players[(int)pos[layer].X].supportAbilities[(int)pos[layer].Y].isEquipped = false;
							players[(int)pos[layer].X].ap += players[(int)pos[layer].X].supportAbilities[(int)pos[layer].Y].cost;
						}
					}

					// Same gate as techs: mp must cover sp_consumption. Use receives the status
					// effect list and the sound object.
					if (current_state == MenuState.Magicks && layer == 1 && players[(int)pos[0].X].mp >= magicks[(int)pos[0].Y].sp_consumption) //Triggers a Magick.
					{
						magicks[(int)pos[0].Y].Use(1, (int)pos[0].X, (int)pos[1].Y, ref players, ref enemies, statusEffects, sound, 100);
					}

					if (current_state == MenuState.Magicks && layer == 0 && pos[0].Y <= magicks.Count - 1 && magicks[(int)pos[0].Y].for_menu == true)
					{
						layer++;

					}

					// pos[0].Y is an active slot (0 to 2) and pos[1].Y + 3 is a reserve slot.
					// Swapping happens in two passes through temporary slots -1 and -2. A single
					// pass could move the first player into swap2 and then move them again when
					// swap2 is matched.
					if (current_state == MenuState.Party && layer == 1) //Switch the Players.
					{
						int swap1 = (int)pos[0].Y;
						int swap2 = (int)pos[1].Y + 3;

						// For swap1 = 1 and swap2 = 4, this pass marks the slot-1 player as -1 and
						// the slot-4 player as -2.
						foreach(Player p1 in players)
						{
							if (p1.party_slot == swap1) //Remove the First Player
							{
								p1.party_slot = -1;
							}
							if (p1.party_slot == swap2) //Remove the Second Player
							{
								p1.party_slot = -2;
							}
						}
						// Now -1 becomes 4 and -2 becomes 1. If no player held one of the slots,
						// the other player simply moves into it.
						foreach (Player p1 in players) //Put the Players in their New Spots
						{
							if (p1.party_slot == -1)
							{
								p1.party_slot = swap2;
							}
							if (p1.party_slot == -2)
							{
								p1.party_slot = swap1;
							}
						}
						// The cooldown also blocks the layer 0 check below, so the press that
						// finishes a swap does not reopen the reserve list.
						timer = 250;
						layer = 0;
					}

					// The reserve layer opens only when more than three players exist, meaning at
					// least one reserve member.
					if (timer == 0 && current_state == MenuState.Party && layer == 0 && players.Count > 3)
					{
						layer = 1;
					}
					// Enter on a Config option switches to layer 1, where the directional keys
					// change screen instead of the cursor.
					if(current_state == MenuState.Config && layer == 0)
					{
						layer = 1;
					}

					// Saves to the slot at pos[0].Y. It opens storage, deletes that slot's old
					// files and writes the events file. On any exception it sets saveFailed and
					// drops back to Hub, which also skips the second save block below.
					if (current_state == MenuState.Save) //Save the Game.
					{
						saveFailed = false;
						try
						{
							//Open the Storage Container
							IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
							// EndShowSelector waits for the selector result, so the device is
							// ready before the container is opened.
							StorageDevice storageDevice = StorageDevice.EndShowSelector(result);
							IAsyncResult _result = storageDevice.BeginOpenContainer(Main.storagePath, null, null);
							// Blocks until the container is open, so EndOpenContainer returns
							// without waiting further.
							_result.AsyncWaitHandle.WaitOne();
							container = storageDevice.EndOpenContainer(_result);
							_result.AsyncWaitHandle.Close();

							//Erase our Save Files
							string save = Path.Combine(container.DisplayName, "Data/SavedGames/");
							// Makes sure the save folder exists before deleting or creating slot
							// files in it.
							container.CreateDirectory(save);
							// Every file name ends with the slot index, so slot 2 uses names like
							// items_2.tea. Only that slot's files are removed.
							container.DeleteFile(save + "Saves_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "players_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "players_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "equips_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "events_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "items_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "locations_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "magicks_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "maps_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "SidePlayers_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "Sounds_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "Structures_" + (int)pos[0].Y + ".tea");
							container.DeleteFile(save + "Techs_" + (int)pos[0].Y + ".tea");

							//Save our Event Variables
							Stream stream = container.OpenFile(save + "events_" + (int)pos[0].Y + ".tea", FileMode.OpenOrCreate);
							// The order of lines is the file format: gold, guildRank, the three
							// play-time counters in milliseconds, screen X, Y, Width and Height,
							// then one line per event handle. milliseconds_played is not written.
							StreamWriter writer = new StreamWriter(stream);

							writer.WriteLine(gold);
							writer.WriteLine(guildRank);
							writer.WriteLine(hours_played);
							writer.WriteLine(minutes_played);
							writer.WriteLine(seconds_played);
							writer.WriteLine(screen.X);
							writer.WriteLine(screen.Y);
							writer.WriteLine(screen.Width);
							writer.WriteLine(screen.Height);
							// Writes one value per entry, so the file length follows the size of
							// event_handles.
							for(int i = 0; i < event_handles.Length; i++)
							{
								writer.WriteLine(event_handles[i]);
							}

							// Closing the writer flushes the buffered lines before the container
							// is disposed.
							writer.Close();
							container.Dispose();
						}
						catch
						{
							container.Dispose();
							// The flag and the switch to Hub let the outer game report the
							// failure. The 250 ms cooldown blocks the Hub check later in this
							// press.
							saveFailed = true;
							current_state = MenuState.Hub;
							timer = 250;
						}
					}

					// Runs only if the first block left current_state at Save. It writes the rest
					// of the slot through each handler, which receive container by ref and may
					// reopen it.
					if (current_state == MenuState.Save)
					{
						try
						{
							// Each handler gets the same slot index as the events file, so a
							// slot's files stay together.
							equipment_handler.Save(equips, (int)pos[0].Y, deviceManager, ref container);
							item_handler.Save(items, (int)pos[0].Y, deviceManager, ref container);
							tech_handler.Save(techs, (int)pos[0].Y, deviceManager, ref container);
							magick_handler.Save(magicks, (int)pos[0].Y, deviceManager, ref container);
							map_handler.Save(map, (int)pos[0].Y, deviceManager, ref container);
							sound_handler.Save(sound, (int)pos[0].Y, deviceManager, ref container);
							quest_handler.Save(quests, (int)pos[0].Y, deviceManager, ref container);
							location_handler.Save(locations, (int)pos[0].Y, deviceManager, ref container);
							player_handler.Save(players, side_players, (int)pos[0].Y, deviceManager, ref container);
							achievementHandler.Save(deviceManager, ref container, achievements);
							// Refreshes the summary record for this slot, passing this menu so its
							// play time and values can be stored with it.
							files[(int)pos[0].Y].Save((int)pos[0].Y, deviceManager, this, players, ref container);
							// Writes the space mini-game's menu, missions, ships, mails and store
							// ships into the same slot.
							system.Save((int)pos[0].Y, ref container, deviceManager, miniGameSpaceShip.menu, miniGameSpaceShip.missions, miniGameSpaceShip.m_Ships, miniGameSpaceShip.mails, miniGameSpaceShip.storeShips);

							//Apply updated Save Files
							LoadSaveFiles(files, players, device, deviceManager, ref container);
							// After the save, every slot summary is rebuilt, so the Save screen
							// shows the new time and faces for this slot.
							container.Dispose();

							timer = 250;
						}
						catch
						{
							saveFailed = true;
							current_state = MenuState.Hub;
							timer = 250;
						}
					}

					// Hub rows 0 to 9 choose a screen. Rows 10 and 11 leave the state at Hub.
					// Requiring timer == 0 keeps presses that set a cooldown earlier in this
					// frame, such as a failed save, from also acting here.
					if (current_state == MenuState.Hub && timer == 0) //From the Hub Menu, see which option was selected and move layer depth accordingly
					{
						if (pos[layer].Y == 0)
						{
							current_state = MenuState.Status;
						}
						if (pos[layer].Y == 1)
						{
							current_state = MenuState.Items;
						}
						if (pos[layer].Y == 2)
						{
							current_state = MenuState.Equip;
						}
						if (pos[layer].Y == 3)
						{
							current_state = MenuState.Techs;
						}
						if (pos[layer].Y == 4)
						{
							current_state = MenuState.Special;
						}
						if (pos[layer].Y == 5)
						{
							current_state = MenuState.Support;
						}
						if (pos[layer].Y == 6)
						{
							current_state = MenuState.Party;
						}
						if (pos[layer].Y == 7)
						{
							// Entering Save first reloads every slot summary so Draw has current
							// data. If loading throws, the menu stays on Hub.
							current_state = MenuState.Save;

							//Update for Save screen
							try
							{
								LoadSaveFiles(files, players, device, deviceManager, ref container);
							}
							catch
							{
								current_state = MenuState.Hub;
								timer = 250;
							}
						}
						if (pos[layer].Y == 8)
						{
							current_state = MenuState.Config;
						}
						if (pos[layer].Y == 9)
						{
							current_state = MenuState.Achievements;
						}
						// Every Hub selection clears all three cursors and returns to layer 0, so
						// each screen opens at its first entry and first player.
						for (int i = 0; i <= 2; i++)
						{
							pos[i].Y = 0;
							pos[i].X = 0;
						}
						layer = 0;
					}
					// Any Enter press, acted on or not, starts a 250 ms cooldown so a held key
					// doesn't repeat.
					timer = 250;
				}

				//We use Backspace to cancel
				if (state.IsKeyDown(Keys.Back) || padState.Buttons.B == ButtonState.Pressed)
				{
					//Play sound indicating we've pressed the button
					sound.PlaySfx(sound_no);

					//Reset cursor position and depth
					pos[layer].Y = 0;
					pos[layer].X = 0;
					// Back always clears the current layer's cursor first. The checks below then
					// either step out one layer or return to Hub.
					timer = 250;

					// Each layer 0 check comes before its layer 1 check. This way, a layer 1
					// screen that just stepped back to layer 0 does not also fall through to Hub
					// on the same press.
					if(current_state == MenuState.Status)
					{
					   current_state = MenuState.Hub;
					}
					if(current_state == MenuState.Config && layer == 0)
					{
						current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Config && layer == 1)
					{
						layer = 0;
					}
					// From the item list, Back returns to Hub. From the target list, it returns to
					// the item list.
					if (current_state == MenuState.Items && layer == 0)
					{
					   current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Items && layer == 1)
					{
						layer = 0;
					}
					if (current_state == MenuState.Equip && layer == 0)
					{
					   current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Equip && layer == 1)
					{
						layer = 0;
					}
					// Techs and Special share these rules: layer 0 goes to Hub and layer 1 goes
					// back to the list.
					if (current_state == MenuState.Techs && layer == 0 || current_state == MenuState.Special && layer == 0)
					{
						current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Support && layer == 0)
					{
						current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Techs && layer == 1 || current_state == MenuState.Special && layer == 1)
					{
						layer = 0;
					}
					if (current_state == MenuState.Magicks && layer == 0)
					{
						current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Magicks && layer == 1)
					{
						layer = 0;
					}
					// Party follows the same pattern. On the reserve layer, Back returns to the
					// active slots without swapping anyone.
					if (current_state == MenuState.Party && layer == 0)
					{
						current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Party && layer == 1)
					{
						layer = 0;
					}
					if (current_state == MenuState.Save)
					{
						current_state = MenuState.Hub;
					}
					if (current_state == MenuState.Achievements)
					{
						current_state = MenuState.Hub;
					}
				}
			}

		}

		/// <summary>
		/// Rebuilds every entry of files from storage, one SaveFile per slot index 0 to
		/// files.Length - 1. Draw's Save screen reads these objects.
		/// </summary>
		public void LoadSaveFiles(SaveFile[] files, List<Player> players, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
		{
			for (int i = 0; i < files.Length; i++)
			{
				files[i] = new SaveFile(i, players, device, deviceManager, ref container);
			}
		}

        /// <summary>
        /// Maps a health fraction to a tint: green above 0.6, yellow above 0.3, red from 0 to 0.3.
        /// Values above 1 or below 0 keep the green default. 0.6 counts as yellow and 0.3 as red,
        /// because each band includes its upper bound.
        /// </summary>
        public Color GetHealth(float healthPercent)
        {
            Color color = new Color(150, 255, 150);
            // This repeats the default and could be removed without changing the result.
            if (healthPercent > .6f && healthPercent <= 1)
            {
                color = new Color(150, 255, 150);
            }
            if (healthPercent > .3f && healthPercent <= .6f)
            {
                color = new Color(255, 255, 150);
            }
            // For example 0.25 or exactly 0.3 gives (255, 150, 150). A negative fraction matches
            // no band and returns green.
            if (healthPercent >= 0 && healthPercent <= .3f)
            {
                color = new Color(255, 150, 150);
            }
            return color;
        }

		/// <summary>
		/// Paints the background, then the screen for current_state, placing its cursor from pos
		/// and layer. It also rebuilds the filtered lists that Update indexes, so rows drawn and
		/// rows selected agree. The players and items lists may be sorted in place here.
		/// </summary>
		public void Draw(SpriteBatch batch, Window window, Font font, Cursor cursor, List<Player> players, List<Item> items, List<Equip> equips, List<Tech> techs, List<Magick> magicks, Player_Handler player_handler, List<Achievement> achievements, AchievementHandler achievementHandler, SaveFile[] files, int[] event_handle, IconHandler iconHandler)
		{
			//****************ALL DRAWING DONE IN THIS REGION*********************


			batch.Draw(tex, new Vector2(0, 0), new Color(255, 255, 255, 255));
            //Options on the hub menu
            if (current_state == MenuState.Hub || current_state == MenuState.Party)
			{
				// Twelve labels at 32-pixel steps from y 64. The hub cursor below uses the same
				// step, so row n sits at y 64 + 32n.
				font.Draw(batch, font.large, "STATUS", new Vector2(96, 64));
				font.Draw(batch, font.large, "ITEMS", new Vector2(96, 96));
				font.Draw(batch, font.large, "GEAR", new Vector2(96, 128));
				font.Draw(batch, font.large, "SKILLS", new Vector2(96, 160));
				font.Draw(batch, font.large, "SPECIAL", new Vector2(96, 192));
				font.Draw(batch, font.large, "SUPPORT", new Vector2(96, 224));
				font.Draw(batch, font.large, "PARTY", new Vector2(96, 256));
				font.Draw(batch, font.large, "JOURNAL", new Vector2(96, 288));
                font.Draw(batch, font.large, "CONFIG", new Vector2(96, 320));
				font.Draw(batch, font.large, "AWARDS", new Vector2(96, 352));
				font.Draw(batch, font.large, "RETURN", new Vector2(96, 384));
                font.Draw(batch, font.large, "EXITGAME", new Vector2(96, 416));

				// Converts the millisecond counters into whole units. For example, minutes_played
				// 150000 shows 2.
				font.Draw(batch, font.medium, "Time: " + (hours_played / 3600000) + ":" + (minutes_played / 60000) + ":" + (seconds_played / 1000), new Vector2(128, 480));

				font.Draw(batch, font.medium, "Credits: " + gold, new Vector2(128, 512));

				// Sorts the caller's player list by party slot in place, so list index and party
				// slot line up. Update relies on this when it indexes players by cursor position.
				players.Sort(delegate(Player p1, Player p2)
				{
					return p1.party_slot.CompareTo(p2.party_slot);
				});

				// Also in place: the caller's item list is ordered from largest stack to smallest.
				items.Sort(delegate(Item i1, Item i2)
				{
					return i2.quantity.CompareTo(i1.quantity);
				});

				// Indices 0 to 2 are the active party, drawn large in one column. Later indices
				// are reserves, drawn smaller at x 512 and 80 pixels apart.
				for (int i = 0; i <= players.Count - 1; i++)
				{
                    if (i > 2)
                    {
                        batch.Draw(window.faces[players[i].name], new Rectangle(512, 64 + (80 * (i - 3)), 64, 64), Color.White);
						font.Draw(batch, font.small, 576, 80 + (80 * (i - 3)), players[i].name, font.color);
						// Max Hp includes the support bonus as a fraction. For max_hp 200 and
						// supportHp 0.1, the maximum shown is 220.
						font.Draw(batch, font.small, 576, 96 + (80 * (i - 3)), "Hp: " + players[i].hp + " / " + (int)(players[i].max_hp + (players[i].max_hp * players[i].supportHp)), font.color);
						font.Draw(batch, font.small, 576, 112 + (80 * (i - 3)), "Ap: " + players[i].mp + " / " + (int)(players[i].max_mp + (players[i].max_mp * players[i].supportMp)), font.color);
                    }
                    if (i <= 2)
                    {
                        batch.Draw(window.faces[players[i].name], new Rectangle(256, 64 + (128 * i), 96, 96), Color.White);
						font.Draw(batch, font.small, players[i].name, new Vector2(352, 80 + (128 * i)));
						font.Draw(batch, font.small, "Hp: " + players[i].hp + " / " + (int)(players[i].max_hp + (players[i].max_hp * players[i].supportHp)), new Vector2(352, 96 + (128 * i)));
						font.Draw(batch, font.small, "Ap: " + players[i].mp + " / " + (int)(players[i].max_mp + (players[i].max_mp * players[i].supportMp)), new Vector2(352, 112 + (128 * i)));
						font.Draw(batch, font.small, "Sp: " + players[i].sp + "%", new Vector2(352, 128 + (128 * i)));
						font.Draw(batch, font.small, "Lv: " + players[i].level, new Vector2(352, 144 + (128 * i)));

                        // Counts the active status icons drawn for this player, so each new icon
                        // goes 32 pixels to the right of the last.
                        int shown = 0;
                        foreach (StatusEffect status in players[i].statuses)
                        {
                            if (status.isInUse == true)
                            {
                                // For the active slots, i / 4 is 0, so icons start at x 352 and y
                                // 128 + 96i.
                                status.Draw(batch, status.animation_tex_walk, new Vector2(352 + (192 * (i / 4)) + (32 * shown), 128 + (96 * (i) - (384 * (i / 4)))));
                                shown++;
                            }
                        }
                    }
                }
                if (current_state == MenuState.Hub)
                {
                    // The +4 pixel offset from the label rows centers the cursor box on the
                    // selected label.
                    cursor.Draw(batch, 160, 32, new Vector2(88, 68 + 32 * pos[layer].Y));
                }

			}
            // Party draws two cursors: one over the active portraits on layer 0, and one over the
            // reserve portraits on layer 1. Their spacings of 128 and 80 match the portrait layout
            // above.
            if (current_state == MenuState.Party) //Draw the two cursors
            {
                if (layer == 0)
                {
                    cursor.Draw(batch, 96, 96, new Vector2(256, 64 + (128 * (int)pos[0].Y)));
                }
                if (layer == 1)
                {
                    cursor.Draw(batch, 64, 64, new Vector2(464, 48 + (80 * (int)pos[1].Y)));
                }
            }

            if (current_state == MenuState.Status)
            {
                foreach (Player player in players)
                {
                    // Shows the player whose party_slot matches the cursor's X, which Right and
                    // Left bound by party size.
                    if (player.party_slot == pos[layer].X)
                    {
                        batch.Draw(window.faces[player.name], new Rectangle(352, 192, 128, 128), Color.White);
						font.Draw(batch, font.large, 64, 64, player.name, font.color);
						font.Draw(batch, font.medium, 64, 128, "Hp: " + player.hp + " / " + (int)(player.max_hp + (player.max_hp * player.supportHp)), font.color);
						font.Draw(batch, font.medium, 64, 160, "Ap: " + player.mp + " / " + (int)(player.max_mp + (player.max_mp * player.supportMp)), font.color);
						font.Draw(batch, font.medium, 64, 192, "Sp: " + player.sp + "%", font.color);
						// Each stat adds the base value, the gear's flat stat_bonus, and the base
						// scaled by the support fraction. Base 50, weapon +10 and supportAttack
						// 0.2 give Atk 70.
						font.Draw(batch, font.medium, 64, 240, "Atk: " + (int)(player.base_attack + (player.weapon.stat_bonus + (player.base_attack * player.supportAttack))), font.color);
						font.Draw(batch, font.medium, 64, 272, "Def: " + (int)(player.base_defense + (player.armor.stat_bonus + (player.base_defense * player.supportDefense))), font.color);
						font.Draw(batch, font.medium, 64, 304, "S-Atk: " + (int)(player.s_attack + (player.ring.stat_bonus + (player.s_attack * player.supportSattack))), font.color);
						font.Draw(batch, font.medium, 64, 336, "S-Def: " + (int)(player.s_defense + (player.necklace.stat_bonus + (player.s_defense * player.supportSdefense))), font.color);
						font.Draw(batch, font.medium, 64, 384, "Lv: " + player.level, font.color);
						font.Draw(batch, font.medium, 64, 416, "Xp: " + player.current_experience, font.color);
						font.Draw(batch, font.medium, 64, 448, "Nl: " + player.needed_experience, font.color);
						font.Draw(batch, font.medium, 384, 352, "Weapon: " + player.weapon.name, font.color);
						font.Draw(batch, font.medium, 384, 384, "Armor: " + player.armor.name, font.color);
						font.Draw(batch, font.medium, 384, 416, "Ring: " + player.ring.name, font.color);
						font.Draw(batch, font.medium, 384, 448, "Necklace: " + player.necklace.name, font.color);
					}
                }
            }


            //Draw the Item List on the screen
            if (current_state == MenuState.Items)
			{
                                // Players are placed by party slot in columns of four. The column
                                // is slot / 4 and the row y is 128 + 96 * slot - 384 * column.
                                // Slot 5 lands at x 576, y 224.
                                foreach (Player player in players)
                                {
                                        batch.Draw(window.faces[player.name], new Rectangle(384 + (192 * (player.party_slot / 4)), 128 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), 64, 64), Color.White);
										font.Draw(batch, font.small, 448 + (192 * (player.party_slot / 4)), 128 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), player.name, font.color);
										font.Draw(batch, font.small, 448 + (192 * (player.party_slot / 4)), 144 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Hp: " + player.hp + " / " + (int)(player.max_hp + (player.max_hp * player.supportHp)), font.color);
										font.Draw(batch, font.small, 448 + (192 * (player.party_slot / 4)), 160 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Ap: " + player.mp + " / " + (int)(player.max_mp + (player.max_mp * player.supportMp)), font.color);
										font.Draw(batch, font.small, 448 + (192 * (player.party_slot / 4)), 176 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Lv: " + player.level, font.color);
                    int shown = 0;
                    foreach(StatusEffect status in player.statuses)
                    {
                        if (status.isInUse == true)
                        {
                            status.Draw(batch, status.animation_tex_walk, new Vector2(384 + (192 * (player.party_slot / 4)) + (32 * shown), 128 + (96 * (player.party_slot) - (384 * (player.party_slot / 4)))));
                            shown++;
                        }
				    }
				}

				//Filter the Item List to show only items we have
				items = items.FindAll(i1 => i1.quantity > 0);

                //Set the current range of the item list page
                int page = 0;
				// Pages hold 11 rows: cursor rows 0 to 10 are page 0, 11 to 21 page 1, 22 to 32
				// page 2, and 33 onward page 3.
				if(pos[0].Y > 10)
				{
					page = 1;
				}
				if(pos[0].Y > 21)
				{
					page = 2;
				}
                if (pos[0].Y > 32)
                {
                    page = 3;
                }

				// Only the 11 entries of the current page are drawn. Cursor row 13 gives first =
				// 11, so entries 11 to 21 fill screen rows 0 to 10.
				int first = 11 * page;
				for (int i = first; i <= first + 10; i++)
				{
					if (i < items.Count && items[i].quantity > 0)
					{
						// The icon uses a 32x32 source with its origin at the center, scaled by
						// the shared icon scale.
						batch.Draw(items[i].iconTex,
							new Vector2(64f,
								128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)),
							new Rectangle(0, 0, 32, 32), Color.White,
							0f, new Vector2(16f, 16f), iconHandler.scale, SpriteEffects.None, 0f);
						// Entries usable from the menu are drawn normally and others in gray,
						// matching the for_menu test Enter uses before opening the target layer.
						if(items[i].for_menu == true)
						{
							font.Draw(batch, font.medium, items[i].name, new Vector2(96, 128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), 13);
							font.Draw(batch, font.medium, "x" +items[i].quantity, new Vector2(288, 128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)));
						}
						if(items[i].for_menu == false)
						{
							font.DrawGray(batch, font.medium, items[i].name, new Vector2(96, 128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), 13);
							font.DrawGray(batch, font.medium, "x" + items[i].quantity, new Vector2(288, 128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)));
						}
					}
				}

				//Show information about the item that you currently have selected
				if (pos[0].Y <= items.Count - 1 && items[(int)pos[0].Y].quantity > 0)
				{
					// The description is drawn only when the cursor is on a real stack, so an
					// empty list indexes nothing.
					font.Draw(batch, font.large, items[(int)pos[0].Y].description, new Vector2(64, 64), font.color);
				}

				// Subtracting 352, which is 11 rows of 32, per full page keeps the cursor on the
				// page. Row 13 gives y 128 + 416 - 352 = 192, the third row.
				cursor.Draw(batch, 224, 32, new Vector2(56, 128 + 32 * pos[0].Y - 352 * ((int)pos[0].Y / 11)));
				if (layer == 1)
				{
					// The target cursor follows the same slot grid as the portraits: pos[1].Y is
					// treated as a party slot, four per column.
					cursor.Draw(batch, 64, 64, new Vector2(384 + (192 * ((int)pos[1].Y / 4)), 128 + (96 * (int)pos[1].Y) - (384 * ((int)pos[1].Y / 4))));
				}

			}

            //Draw the Attach Item list on the screen
            if (current_state == MenuState.Equip)
            {
                // Rebuilt each frame with the same rules as in Update, so the list drawn is the
                // list whose rows pos[1].Y selects.
                if(pos[0].Y == 0)
                {
                    equips = equips.FindAll(e1 => e1.type == "Weapon" && e1.who_can_use == players[(int)pos[0].X].name);
                }
                if (pos[0].Y == 1)
                {
                    equips = equips.FindAll(e1 => e1.type == "Armor" && e1.who_can_use == players[(int)pos[0].X].name);
                }
                if (pos[0].Y == 2)
                {
                    equips = equips.FindAll(e1 => e1.type == "Ring" && e1.who_can_use == players[(int)pos[0].X].name);
                }
                if (pos[0].Y == 3)
                {
                    equips = equips.FindAll(e1 => e1.type == "Necklace" && e1.who_can_use == players[(int)pos[0].X].name);
                }

                equips.Sort(delegate(Equip e1, Equip e2)
                {
                    return e2.quantity.CompareTo(e1.quantity);
                });

                                //Show player information on screen
                                font.Draw(batch, font.medium, 416, 32, players[(int)pos[0].X].name, font.color);
								// Shows the chosen player's four current items at 64-pixel steps.
								// The slot cursor below uses the same step.
								font.Draw(batch, font.medium, 416, 192, "Weapon:\n " + players[(int)pos[0].X].weapon.name, font.color);
								font.Draw(batch, font.medium, 416, 256, "Armor:\n " + players[(int)pos[0].X].armor.name, font.color);
								font.Draw(batch, font.medium, 416, 320, "Ring:\n " + players[(int)pos[0].X].ring.name, font.color);
								font.Draw(batch, font.medium, 416, 384, "Necklace:\n " + players[(int)pos[0].X].necklace.name, font.color);

                                //Place the cursor where your selection currently is
                                cursor.Draw(batch, 128, 48, new Vector2(408, 192 + (64 * pos[0].Y)));


                                //Items with a quantity of 0 or less are considered to be NULL.
                                if (layer == 1)
                                {
                                        // The gear list appears only on layer 1. Zero-quantity
                                        // entries leave a blank row at their index instead of
                                        // closing the gap.
                                        for (int i = 0; i <= equips.Count - 1; i++)
                                        {
                                                // The sort puts every zero-quantity entry after the
                                                // owned ones, so any blank rows come at the end.
                                                if (equips[i].quantity > 0)
                                                {
                                                font.Draw(batch, font.medium, equips[i].name, new Vector2(32, 96 + (32 * i) - 384 * ((int)pos[1].Y / 11)), 15);
												font.Draw(batch, font.medium, "x" + equips[i].quantity, new Vector2(192, 96 + (32 * i) - 384 * ((int)pos[1].Y / 11)));
												font.Draw(batch, font.medium, "+ " + equips[i].stat_bonus, new Vector2(256, 96 + (32 * i) - 384 * ((int)pos[1].Y / 11)));
                                        }
                                }
                        // Shows the description only when the cursor is on owned gear, matching
                        // the condition Enter uses to attach it.
                        if (pos[1].Y <= equips.Count - 1 && equips[(int)pos[1].Y].quantity > 0)
                                {
									font.Draw(batch, font.medium, equips[(int)pos[1].Y].description, new Vector2(32, 32));
                        }

						// The list rows and this cursor both shift up 384 pixels for every 11 rows
						// of pos[1].Y, so they stay aligned when scrolled.
						cursor.Draw(batch, 128, 32, new Vector2(24, 96 + (32 * pos[1].Y - 384 * ((int)pos[1].Y / 11))));
					}
			}


			//Techs and Special Menus

			if (current_state == MenuState.Techs || current_state == MenuState.Special)
			{
				// Layer 0 shows the chosen player's skill list. Layer 1 replaces it with the party
				// grid for picking a target.
				if (layer == 0)
				{
					//Show player information on screen
					font.Draw(batch, font.medium, 544, 64, players[(int)pos[0].X].name, font.color);
					font.Draw(batch, font.medium, 544, 96, "Hp: " + players[(int)pos[0].X].hp + " / " + (int)(players[(int)pos[0].X].max_hp + (players[(int)pos[0].X].max_hp * players[(int)pos[0].X].supportHp)), font.color);
					font.Draw(batch, font.medium, 544, 128, "Ap: " + players[(int)pos[0].X].mp + " / " + (int)(players[(int)pos[0].X].max_mp + (players[(int)pos[0].X].max_mp * players[(int)pos[0].X].supportMp)), font.color);
					font.Draw(batch, font.medium, 544, 160, "Lv: " + players[(int)pos[0].X].level, font.color);


					//Filter results to the techs of the current player
					if (current_state == MenuState.Techs)
					{
						// Uses the same filters as Update, so pos[0].Y indexes the same ordered
						// list here and there.
						techs = techs.FindAll(t1 => t1.player == players[(int)pos[0].X].name && t1.isUltimate == false);
					}
					if(current_state == MenuState.Special)
					{
						techs = techs.FindAll(t1 => t1.player == players[(int)pos[0].X].name && t1.isUltimate == true);
					}


					font.Draw(batch, font.medium, "Name", new Vector2(64, 128), font.color);
					if(current_state == MenuState.Techs)
					{
						font.Draw(batch, font.medium, "Ap", new Vector2(224, 128), font.color);
					}
                    if(current_state == MenuState.Special)
					{
						font.Draw(batch, font.medium, "Sp", new Vector2(224, 128), font.color);
					}
					font.Draw(batch, font.medium, "Attk", new Vector2(256, 128), font.color);
					font.Draw(batch, font.medium, "Type", new Vector2(320, 128), font.color);
					font.Draw(batch, font.medium, "Lvl", new Vector2(384, 128), font.color);
					font.Draw(batch, font.medium, "Use/Nl", new Vector2(448, 128), font.color);

					//Set the current range of the tech list page
					Color color1 = new Color(100, 100, 100);

					// Uses the same 11-row paging as the item list.
					int page = 0;
					if (pos[0].Y > 10)
					{
						page = 1;
					}
					if (pos[0].Y > 21)
					{
						page = 2;
					}
					if (pos[0].Y > 32)
					{
						page = 3;
					}

					int first = 11 * page;
					for (int i = first; i <= first + 10; i++)
					{
						// Rows past the end of the list are skipped, so the last page may be
						// short.
						if (i < techs.Count)
						{
							color1 = font.color;
							if (techs[i].for_menu == true)
							{
								font.Draw(batch, font.small, techs[i].name, new Vector2(64, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1, 13);
								font.Draw(batch, font.small, "" + techs[i].sp_consumption, new Vector2(224, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
								font.Draw(batch, font.small, "+" + techs[i].attack_bonus, new Vector2(256, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
								font.Draw(batch, font.small, "" + techs[i].element, new Vector2(320, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
								font.Draw(batch, font.small, "" + techs[i].level, new Vector2(384, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
							}
							// The gray pass covers entries not usable from the menu and every
							// ultimate entry.
							if (techs[i].for_menu == false || techs[i].isUltimate == true)
							{
								font.DrawGray(batch, font.small, techs[i].name, new Vector2(64, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1, 13);
								font.DrawGray(batch, font.small, "" + techs[i].sp_consumption, new Vector2(224, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
								font.DrawGray(batch, font.small, "+" + techs[i].attack_bonus, new Vector2(256, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
								font.DrawGray(batch, font.small, "" + techs[i].element, new Vector2(320, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
								font.DrawGray(batch, font.small, "" + techs[i].level, new Vector2(384, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
							}
							// Below level 5 the row shows experience toward the next level; from
							// level 5 on it shows MAX.
							if (techs[i].level < 5)
							{
								font.Draw(batch, font.small, "" + techs[i].current_xp + "/" + techs[i].needed_xp, new Vector2(448, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
							}
							else
							{
								font.Draw(batch, font.small, "" + techs[i].current_xp + "/MAX", new Vector2(448, 160 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
							}
						}
					}

					//Show information about the tech that you currently have selected
					if (pos[0].Y <= techs.Count - 1)
					{
						// The bound check avoids indexing an empty or shorter list after the
						// player changes.
						font.Draw(batch, font.medium, techs[(int)pos[0].Y].description, new Vector2(64, 64), font.color);
					}

					//Place the cursor where your selection currently is
					cursor.Draw(batch, 160, 32, new Vector2(56, 160 + 32 * pos[0].Y - 352 * ((int)pos[0].Y / 11)));
				}

				//Draw our chars on the side
				if (layer == 1)
				{
					// Draws the whole party in the same four-per-column slot grid, offset to x
					// 288, for picking the target at pos[1].Y.
					foreach (Player player in players)
					{
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 64 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), player.name, font.color);
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 80 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Hp: " + player.hp + " / " + (int)(player.max_hp + (player.max_hp * player.supportHp)), font.color);
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 96 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Ap: " + player.mp + " / " + (int)(player.max_mp + (player.max_mp * player.supportMp)), font.color);
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 112 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Lv: " + player.level, font.color);
                        int shown = 0;
                        foreach (StatusEffect status in player.statuses)
                        {
                            if (status.isInUse == true)
                            {
                                status.Draw(batch, status.animation_tex_walk, new Vector2(448 + (192 * (player.party_slot / 4)) + (32 * shown), 128 + (96 * (player.party_slot) - (384 * (player.party_slot / 4)))));
                                shown++;
                            }
                        }
                    }
					// The target cursor shares the grid formula with the names above, so pos[1].Y
					// equal to a party slot lands on that player.
					cursor.Draw(batch, 128, 64, new Vector2(288 + (192 * ((int)pos[1].Y / 4)), 64 + (96 * (int)pos[1].Y) - (384 * ((int)pos[1].Y / 4))));
				}
			}

			if (current_state == MenuState.Support) //Draw the Abilities we have access to
			{
				font.Draw(batch, font.medium, 544, 64, players[(int)pos[0].X].name, font.color);
				font.Draw(batch, font.medium, 544, 96, "Hp: " + players[(int)pos[0].X].hp + " / " + (int)(players[(int)pos[0].X].max_hp + (players[(int)pos[0].X].max_hp * players[(int)pos[0].X].supportHp)), font.color);
				font.Draw(batch, font.medium, 544, 128, "Ap: " + players[(int)pos[0].X].mp + " / " + (int)(players[(int)pos[0].X].max_mp + (players[(int)pos[0].X].max_mp * players[(int)pos[0].X].supportMp)), font.color);
				font.Draw(batch, font.medium, 544, 160, "Lv: " + players[(int)pos[0].X].level, font.color);
				// Ep is the ability budget that support toggling in Update spends and refunds.
				font.Draw(batch, font.medium, 544, 192, "Ep: " + players[(int)pos[0].X].ap + " / " + players[(int)pos[0].X].max_ap, font.color);

				font.Draw(batch, font.medium, "Support Skill", new Vector2(96, 96), 13);
				font.Draw(batch, font.medium, "Ep", new Vector2(288, 96), 13);
				font.Draw(batch, font.medium, "State", new Vector2(384, 96), 13);

				// Uses the same 11-row paging as the other lists.
				int page = 0;
				if (pos[0].Y > 10)
				{
					page = 1;
				}
				if (pos[0].Y > 21)
				{
					page = 2;
				}
				if (pos[0].Y > 32)
				{
					page = 3;
				}

				int first = 11 * page;
                
                // Skipping an empty list also skips the description lookup, which would otherwise
                // index entry 0.
                if(players[(int)pos[0].X].supportAbilities.Count > 0)
                {
                    for (int i = first; i <= first + 10; i++)
				{
					if (i < players[(int)pos[0].X].supportAbilities.Count)
					{
						font.Draw(batch, font.medium, players[(int)pos[0].X].supportAbilities[i].name, new Vector2(96, 128 + 32 * (i -11 * page) - 384 * ((int)pos[1].Y / 11)), 13);
						font.Draw(batch, font.medium, "" + players[(int)pos[0].X].supportAbilities[i].cost, new Vector2(288, 128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), 13);
						// Shows whether each ability is currently equipped, as toggled by Enter in
						// Update.
						if (players[(int)pos[0].X].supportAbilities[i].isEquipped == true)
						{
							font.Draw(batch, font.medium, "In Use", new Vector2(384, 128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)));
						}
						else
						{
							font.Draw(batch, font.medium, "Disabled", new Vector2(384, 128 + 32 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)));
						}
					}
				}

				//Show information about the ability that you currently have selected
				if (pos[0].Y <= players[(int)pos[0].X].supportAbilities.Count - 1 && players[(int)pos[0].X].supportAbilities.Count > 0)
				{
					// Only drawn when the cursor is within the list.
					font.Draw(batch, font.small, players[(int)pos[0].X].supportAbilities[(int)pos[0].Y].description, new Vector2(64, 64), font.color);
				}
                }
				// The cursor is drawn even when the list is empty, which leaves it on the first
				// row.
				cursor.Draw(batch, 224, 32, new Vector2(96, 128 + 32 * pos[0].Y - 352 * ((int)pos[0].Y / 11)));
				if (layer == 1)
				{
					// The layer 1 cursor follows the slot grid formula of the item targets.
					cursor.Draw(batch, 64, 64, new Vector2(384 + (192 * ((int)pos[1].Y / 4)), 128 + (96 * (int)pos[1].Y) - (384 * ((int)pos[1].Y / 4))));
				}

			}

			if (current_state == MenuState.Magicks)
			{
				if (layer == 0)
				{
					//Show player information on screen
					font.Draw(batch, font.medium, 320, 64, players[(int)pos[0].X].name, font.color);
					font.Draw(batch, font.medium, 320, 96, "Hp: " + players[(int)pos[0].X].hp + " / " + players[(int)pos[0].X].max_hp, font.color);
					font.Draw(batch, font.medium, 320, 128, "Ap: " + players[(int)pos[0].X].mp + " / " + players[(int)pos[0].X].max_mp, font.color);
					font.Draw(batch, font.medium, 320, 160, "Lv: " + players[(int)pos[0].X].level, font.color);

					//Filter results to the magicks available to the current player
					magicks = magicks.FindAll(m1 => m1.level_required <= players[(int)pos[0].X].level);

					//Set the current range of the magick list page
					Color color1 = new Color(100, 100, 100);

					// The list drawn here keeps only magicks whose level_required is at most the
					// player's level, and pages every 11 rows as the other lists do.
					int page = 0;
					if (pos[0].Y > 10)
					{
						page = 1;
					}
					if (pos[0].Y > 21)
					{
						page = 2;
					}
					if (pos[0].Y > 32)
					{
						page = 3;
					}

					int first = 11 * page;
					for (int i = first; i <= first + 10; i++)
					{
						if (i < magicks.Count)
						{
							color1 = font.color;
							// Usable magicks are drawn normally and the rest in gray. Each entry
							// gets exactly one of the two passes.
							if (magicks[i].for_menu == true)
							{
								font.Draw(batch, font.medium, magicks[i].name, new Vector2(32, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1, 13);
								font.Draw(batch, font.medium, "" + magicks[i].sp_consumption, new Vector2(160, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1);
								font.Draw(batch, font.medium, "+" + magicks[i].attack_bonus, new Vector2(192, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1);
								font.Draw(batch, font.medium, "" + magicks[i].element, new Vector2(240, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1);
							}
							if (magicks[i].for_menu == false)
							{
								font.DrawGray(batch, font.medium, magicks[i].name, new Vector2(32, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1, 13);
								font.DrawGray(batch, font.medium, "" + magicks[i].sp_consumption, new Vector2(160, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1);
								font.DrawGray(batch, font.medium, "+" + magicks[i].attack_bonus, new Vector2(192, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1);
								font.DrawGray(batch, font.medium, "" + magicks[i].element, new Vector2(240, 96 + (32 * (i - 11 * page)) - 384 * ((int)pos[1].Y / 11)), color1);
							}
						}
					}

					//Show information about the magick that you currently have selected
					if (pos[0].Y <= magicks.Count - 1)
					{
						// The bound check stops a short filtered list from being indexed past its
						// end.
						font.Draw(batch, font.medium, magicks[(int)pos[0].Y].description, new Vector2(32, 32), font.color);
					}

					//Place the cursor where your selection currently is
					cursor.Draw(batch, 128, 32, new Vector2(24, 96 + (32 * pos[0].Y - 352 * ((int)pos[0].Y / 11))));
				}

				//Draw our chars on the side
				if (layer == 1)
				{
					// The same slot grid as the Techs target screen, but Hp and Ap are shown
					// without the support bonus.
					foreach (Player player in players)
					{
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 64 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), player.name, font.color);
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 80 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Hp: " + player.hp + " / " + player.max_hp, font.color);
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 96 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Ap: " + player.mp + " / " + player.max_mp, font.color);
						font.Draw(batch, font.small, 288 + (192 * (player.party_slot / 4)), 112 + (96 * (player.party_slot) - (384 * (player.party_slot / 4))), "Lv: " + player.level, font.color);
                        int shown = 0;
                        foreach (StatusEffect status in player.statuses)
                        {
                            if (status.isInUse == true)
                            {
                                status.Draw(batch, status.animation_tex_walk, new Vector2(448 + (192 * (player.party_slot / 4)) + (32 * shown), 128 + (96 * (player.party_slot) - (384 * (player.party_slot / 4)))));
                                shown++;
                            }
                        }
                    }
					// This cursor sits 16 pixels left of the names, at x 272, unlike the 288 used
					// by the Techs target cursor.
					cursor.Draw(batch, 128, 64, new Vector2(272 + (192 * ((int)pos[1].Y / 4)), 64 + (96 * (int)pos[1].Y) - (384 * ((int)pos[1].Y / 4))));
				}

			}
            if (current_state == MenuState.Save)
            {
                // Five fixed slots, 0 to 4, match the Down bound for Save in Update. files must
                // hold at least five entries.
                for (int i = 0; i <= 4; i++)
                {
                    // A slot counts as filled only if its loaded player list exists and is not
                    // empty.
                    if (files[i].players != null && files[i].players.Count > 0)
                    {
                        int face = 0;
                        foreach (Player player in files[i].players)
                        {
                            // Only members in active slots 0 to 2 get a face, and face counts them
                            // left to right.
                            if (player.party_slot < 3)
                            {
                                batch.Draw(window.faces[player.name], new Rectangle(64 + (64 * face), 64 + (96 * i), 64, 64), Color.White);
                                face++;
                            }
                        }
						// The saved counters are milliseconds and are converted as on the Hub
						// clock.
						font.Draw(batch, font.large, 352, 64 + (96 * i), "" + (files[i].hoursSaved / 3600000) + ":" + (files[i].minutesSaved / 60000) + ":" + (files[i].secondsSaved / 1000));
					}
                    else
                    {
						// An empty slot shows a placeholder name and a zero time.
						font.Draw(batch, font.large, "--Empty File--", new Vector2(64, 64 + (96 * i)));
						font.Draw(batch, font.large, 352, 64 + (96 * i), "00:00:00");
					}
                }
				cursor.Draw(batch, 480, 64, new Vector2(56, 64 + (96 * pos[0].Y)));
            }
            if (current_state == MenuState.Config)
            {
                // pos[0].X chooses the option. The text switches from the prompt to the adjust
                // hint once Enter moves to layer 1.
                if (pos[0].X == 0)
                {
                    if (layer == 0)
                    {
						font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(128, 160));
						font.Draw(batch, font.large, "Press Enter to Activate", new Vector2(192, 256));
                    }
                    if (layer == 1)
                    {
						font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(128, 160));
						font.Draw(batch, font.large, "Adjust With Directionals", new Vector2(192, 256));
					}
                }
                if (pos[0].X == 1)
                {
                    if (layer == 0)
                    {
						font.Draw(batch, font.xLarge, "Screen Size", new Vector2(128, 160));
						font.Draw(batch, font.large, "Press Enter to Activate", new Vector2(192, 256));
					}
                    if (layer == 1)
                    {
						font.Draw(batch, font.xLarge, "Screen Size", new Vector2(128, 160));
						font.Draw(batch, font.large, "Adjust With Directionals", new Vector2(192, 256));
					}
                }
            }
            if (current_state == MenuState.Achievements)
            {
				font.Draw(batch, font.medium, "ID", new Vector2(128, 128), font.color);
				font.Draw(batch, font.medium, "Status", new Vector2(416, 128), font.color);

				Color color1 = new Color(100, 100, 100);

				// Uses the same 11-row paging, but rows are 36 pixels tall.
				int page = 0;
				if (pos[0].Y > 10)
				{
					page = 1;
				}
				if (pos[0].Y > 21)
				{
					page = 2;
				}
				if (pos[0].Y > 32)
				{
					page = 3;
				}

				int first = 11 * page;
				for (int i = first; i <= first + 10; i++)
				{
					if (i < achievements.Count)
					{
						color1 = font.color;
						font.Draw(batch, font.medium, achievements[i].handle, new Vector2(128, 160 + 36 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1, 13);
						// An unlocked entry shows its own texture, and a locked one shows the
						// mystery texture with a progress percentage.
						if(achievements[i].isUnlocked)
						{
							batch.Draw(achievements[i].tex,
								new Vector2(80,
									176 + 36 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)),
								new Rectangle(0, 0, achievements[i].tex.Width, achievements[i].tex.Height), Color.White,
								0f, new Vector2(16f, 16f), iconHandler.scale, SpriteEffects.None, 0f);
							font.Draw(batch, font.medium, "Unlocked!", new Vector2(416, 160 + 36 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
						}
						else
						{
							batch.Draw(achievements[i].mysteryTex, new Vector2(64, 160 + 36 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), Color.White);

							if(achievements[i].variable > 0)
							{
								// Progress is (100 / variableGoal) * variable, truncated. A goal
								// of 20 with variable 5 gives 25%.
								font.DrawGray(batch, font.medium, ((int)((100f / achievements[i].variableGoal) * achievements[i].variable)) + "%", new Vector2(416, 160 + 36 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
							}
							else
							{
								font.DrawGray(batch, font.medium, "0%", new Vector2(416, 160 + 36 * (i - 11 * page) - 384 * ((int)pos[1].Y / 11)), color1);
							}
						}
					}
				}

				// Indexes by the cursor row, which Down clamps to the last achievement.
				font.Draw(batch, font.medium, achievements[(int)pos[0].Y].description, new Vector2(96, 64), font.color);

				// The cursor subtracts 396, which is 11 rows of 36, per page, matching the row
				// layout. Row 12 gives y 160 + 432 - 396 = 196, the second row on page 1.
				cursor.Draw(batch, 256, 32, new Vector2(120, 160 + 36 * pos[0].Y - 396 * ((int)pos[0].Y / 11)));
			}
		}
	}
}
