/*
 * Runs a shop screen with three modes: buying and selling consumable items, buying and selling
 * equipment, or handing in quest items for rewards. The constructor chosen fixes the mode and
 * fills the shop's own stock list. Update runs each frame: it reads keyboard and gamepad, moves a
 * row cursor, switches between buying and selling, and on confirm changes gold, inventory, quests
 * and achievement counters. Draw then renders the same lists, eleven rows per page, with the same
 * filtering, so a row index means the same entry in both. A shared millisecond timer paces input
 * between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using StarCross;

namespace TEA
{
    /// <summary>
    /// Holds one shop's stock and cursor state; the player's inventory, gold and quest log are
    /// passed in on each call and are not stored here.
    /// </summary>
    public class Shop
    {
        public string[] item_handles;
        public List<Item> items;
        public string[] equip_handles;
        public List<Equip> equips;
        public string[] quest_handles;
        public List<Quest> quests;
        /// <summary>
        /// The default value is Buying, so every shop opens on its buy list.
        /// </summary>
        public enum GameState { Buying, Selling };

        /// <summary>
        /// Mode selector: 0 uses items, 1 uses equips, 2 uses quests; only the matching list is
        /// ever created.
        /// </summary>
        public int sell_type;
        /// <summary>
        /// Only Y is used, as the index of the highlighted row within whichever list is on screen.
        /// </summary>
        public Vector2 pos;
        /// <summary>
        /// Input cooldown in milliseconds; Update ignores all input until it has counted down to
        /// zero.
        /// </summary>
        public int timer;
        public string sell_sound;
        public string buy_sound;
        /// <summary>
        /// Decides whether the row index points into the shop's stock or into the player's filtered
        /// inventory.
        /// </summary>
        public GameState current_state;

        /// <summary>
        /// Builds an item shop (type 0) or an equipment shop (type 1) from the supply names; any
        /// other type leaves both lists null.
        /// </summary>
        public Shop(int type, string[] supplies)
        {
            this.sell_type = type;
            // 300 ms of lockout on opening, so a key still held from the previous screen does not
            // act at once.
            this.timer = 300;

            if (type == 0)
            {
                //Sell and Buy Items
                items = new List<Item>();
                foreach (string s in supplies)
                {
                    this.items.Add(new Item(s));
                }
            }
            if (type == 1)
            {
                //Sell and Buy Equipment
                equips = new List<Equip>();
                foreach (string s in supplies)
                {
                    this.equips.Add(new Equip(s));
                }
            }

            // The quest constructor does not set pos, but Vector2 is a struct, so it still starts
            // at zero.
            this.pos = Vector2.Zero;
        }
        /// <summary>
        /// Builds a quest board (mode 2) and also registers each offered quest in the shared quest
        /// log if no quest there has that name yet.
        /// </summary>
        public Shop(ref List<Quest> main_quests, string[] supplies)
        {
            //Give Quests
            this.sell_type = 2;
            this.timer = 300;
            this.quests = new List<Quest>();
            // The board's Quest objects and those added to main_quests are separate instances, so
            // completion state reaches the board only through the name sync at the start of
            // Update.
            foreach (string s in supplies)
            {
                this.quests.Add(new Quest(s));
                // Compares each logged quest's name with the raw supply string, so a repeated
                // string is never logged twice.
                bool present = false;
                foreach (Quest q in main_quests)
                {
                    if (q.name == s)
                        present = true;
                }
                if (!present)
                {
                    main_quests.Add(new Quest(s));
                }
            }
        }
        /// <summary>
        /// Handles one frame of input. Only one action group runs per frame where it sets the
        /// timer, which then blocks further input for 150 or 250 ms.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound, List<Item> main_items, List<Equip> main_equips, List<Quest> main_quests, Item_Handler item_handler, Equipment_Handler equip_handler, QuestHandler quest_handler, List<StarCrossII.Achievement> achievements, StarCrossII.AchievementHandler achievementHandler, Menu menu, List<StarCrossII.Player> players)
        {
            KeyboardState keys = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(pIndex);

            // Copies isDone from the shared log into the board's own copies by name, so a quest
            // finished in the previous frame shows as done here.
            if (sell_type == 2)
            {
                foreach (Quest q in quests)
                {
                    foreach (Quest q2 in main_quests)
                    {
                        if (q.name == q2.name)
                        {
                            q.isDone = q2.isDone;
                        }
                    }
                }
            }

            // FindAll builds new lists that reference the same Item and Equip objects, so the
            // caller's lists keep their order while quantity changes made through these copies
            // still reach the inventory. The predicates match those in Draw, so a selling row
            // index names the same entry on both sides.
            if (this.current_state == GameState.Selling)
            {
                main_items = main_items.FindAll(i1 => i1.quantity > 0 && !(i1.key_item));
                main_equips = main_equips.FindAll(i1 => i1.quantity > 0);
            }

            // Example: at 60 fps about 16 ms elapse per frame, so a 150 ms cooldown clears after
            // about ten frames; the clamp keeps the value from going negative.
            this.timer -= gametime.ElapsedGameTime.Milliseconds;
            if (this.timer <= 0)
                this.timer = 0;

            if (this.timer == 0)
            {
                // Up stops at row 0 and does not wrap, unlike Down.
                if (keys.IsKeyDown(Keys.Up) || gamepad.DPad.Up == ButtonState.Pressed || gamepad.ThumbSticks.Left.Y > .5f)
                {
                    this.pos.Y -= 1;
                    this.timer = 150;
                    if (this.pos.Y < 0) this.pos.Y = 0;
                    sound.PlaySfx("cursor");
                    this.timer = 150;
                }

                // Down wraps to row 0 once it passes the end of the list now shown, using the
                // filtered inventory count when selling.
                if (keys.IsKeyDown(Keys.Down) || gamepad.DPad.Down == ButtonState.Pressed || gamepad.ThumbSticks.Left.Y < -0.5f)
                {
                    this.pos.Y += 1;
                    this.timer = 150;
                    if (this.sell_type == 0)
                    {
                        if (current_state == GameState.Buying && this.pos.Y >= this.items.Count)
                            this.pos.Y = 0;
                        if (current_state == GameState.Selling && this.pos.Y >= main_items.Count)
                            this.pos.Y = 0;
                    }
                    if (this.sell_type == 1)
                    {
                        if (current_state == GameState.Buying && this.pos.Y >= this.equips.Count)
                            this.pos.Y = 0;
                        if (current_state == GameState.Selling && this.pos.Y >= main_equips.Count)
                            this.pos.Y = 0;
                    }
                    if (this.sell_type == 2)
                        if (pos.Y >= this.quests.Count)
                            this.pos.Y = 0;
                    sound.PlaySfx("cursor");
                    this.timer = 150;
                }

                // Either Left or Right toggles between buying and selling; quest boards ignore it.
                if (keys.IsKeyDown(Keys.Right) || keys.IsKeyDown(Keys.Left) || gamepad.DPad.Right == ButtonState.Pressed || gamepad.DPad.Left == ButtonState.Pressed)
                {
                    if (this.sell_type == 0 || this.sell_type == 1)
                    {
                        // The flag makes the two checks exclusive; without it the second check
                        // would switch straight back to Buying on the same frame.
                        bool change = false;
                        if (!change && current_state == GameState.Buying)
                        {
                            current_state = GameState.Selling;
                            change = true;
                            // The cursor resets because the other list may be shorter than the
                            // current row.
                            pos.Y = 0;
                        }

                        if (!change && current_state == GameState.Selling)
                        {
                            current_state = GameState.Buying;
                            change = true;
                            pos.Y = 0;
                        }

                        this.timer = 250;
                        sound.PlaySfx("cursor");
                    }
                }

                if (keys.IsKeyDown(Keys.Enter) || gamepad.Buttons.A == ButtonState.Pressed)
                {
                    if (this.sell_type == 0)
                    {
                        if (current_state == GameState.Buying)
                        {
                            #region Buying
                            // A purchase needs price_buy no greater than menu.gold, so gold can
                            // reach exactly zero but never drop below it through buying.
                            if (this.items[(int)pos.Y].price_buy <= menu.gold)
                            {
                                // The purchase price is added to three spending counters before
                                // the purchase itself is made.
                                achievementHandler.GetAchievement("Healthy Investment", achievements).variable += this.items[(int)pos.Y].price_buy;
                                achievementHandler.GetAchievement("Butter Fingers", achievements).variable += this.items[(int)pos.Y].price_buy;
                                achievementHandler.GetAchievement("Throwing it away", achievements).variable += this.items[(int)pos.Y].price_buy;
                                main_items = Buy(this.items[(int)pos.Y].name, (int)pos.Y, main_items, item_handler, ref menu.gold);
                                //Adds the item to the inventory
                                sound.PlaySfx("decision");
                                this.timer = 250;
                            }
                            #endregion
                        }
                        else if (current_state == GameState.Selling)
                        {
                            #region Selling
                            // The count and range checks stop a stale cursor from indexing past
                            // the filtered list after the last unit of an entry has been sold.
                            if (main_items.Count > 0)
                                if (pos.Y < main_items.Count)
                                {
                                    if ((main_items[(int)pos.Y].quantity > 0))
                                    {
                                        achievementHandler.GetAchievement("Traveling Merchant", achievements).variable += main_items[(int)pos.Y].price_sell;
                                        achievementHandler.GetAchievement("Space Age Merchant", achievements).variable += main_items[(int)pos.Y].price_sell;
                                        achievementHandler.GetAchievement("Junk Wizard", achievements).variable += main_items[(int)pos.Y].price_sell;
                                        // The index points into the filtered list, and Sell
                                        // changes the shared object, so an entry that reaches zero
                                        // drops out of the filter on the next frame.
                                        main_items = Sell("", (int)pos.Y, main_items, item_handler, ref menu.gold);
                                        sound.PlaySfx("decision");
                                        this.timer = 250;
                                    }
                                }
                            #endregion
                        }
                    }
                    else if (this.sell_type == 1)
                    {
                        if (this.current_state == GameState.Buying)
                        {
                            // Same check as for items: gold must cover price_buy before anything
                            // changes.
                            if (this.equips[(int)pos.Y].price_buy <= menu.gold)
                            {
                                achievementHandler.GetAchievement("Healthy Investment", achievements).variable += this.equips[(int)pos.Y].price_buy;
                                achievementHandler.GetAchievement("Butter Fingers", achievements).variable += this.equips[(int)pos.Y].price_buy;
                                achievementHandler.GetAchievement("Throwing it away", achievements).variable += this.equips[(int)pos.Y].price_buy;
                                main_equips = Buy(this.equips[(int)pos.Y].name, (int)pos.Y, main_equips, equip_handler, ref menu.gold);
                                sound.PlaySfx("decision");
                                this.timer = 250;
                            }
                        }
                        else if (this.current_state == GameState.Selling)
                        {
                            // Uses the equipment filter, which keeps key items because it checks
                            // quantity only.
                            if (main_equips.Count > 0)
                            {
                                #region Selling
                                if (pos.Y < main_equips.Count)
                                {
                                    if ((main_equips[(int)pos.Y].quantity > 0))
                                    {
                                        achievementHandler.GetAchievement("Traveling Merchant", achievements).variable += main_equips[(int)pos.Y].price_sell;
                                        achievementHandler.GetAchievement("Space Age Merchant", achievements).variable += main_equips[(int)pos.Y].price_sell;
                                        achievementHandler.GetAchievement("Junk Wizard", achievements).variable += main_equips[(int)pos.Y].price_sell;
                                        main_equips = Sell("", (int)pos.Y, main_equips, equip_handler, ref menu.gold);
                                        sound.PlaySfx("decision");
                                        this.timer = 250;
                                    }
                                }
                                #endregion
                            }
                        }
                    }

                    else if (this.sell_type == 2)
                    {
                        #region Give a Quest
                        // Scans the inventory for an entry named as the highlighted quest's
                        // required item that holds at least numRequired of it.
                        foreach (Item item in main_items)
                        {
                            if (quests[(int)pos.Y].itemRequired == item.name && quests[(int)pos.Y].numRequired <= item.quantity)
                            {
                                // A finished quest can be handed in again only if it is
                                // repeatable.
                                if (!this.quests[(int)pos.Y].isDone || this.quests[(int)pos.Y].repeatable)
                                {
                                    // Rank and the three quest counters go up only on the first
                                    // completion; repeat hand-ins still pay rewards.
                                    if (!this.quests[(int)pos.Y].isDone)
                                    {
                                        achievementHandler.GetAchievement("Lab Assistant", achievements).variable++;
                                        achievementHandler.GetAchievement("Lab Partner", achievements).variable++;
                                        achievementHandler.GetAchievement("Paging Doctor...", achievements).variable++;
                                        menu.guildRank++;
                                    }
                                    // Marks the quest done in the shared log; the board's copy
                                    // catches up through the sync at the start of the next Update.
                                    main_quests = Complete(this.quests[(int)pos.Y].name, (int)pos.Y, main_quests, menu);
                                    // Removes the required items and grants the rewards in one
                                    // step.
                                    main_items = ResolveItems(quests[(int)pos.Y].itemRequired, quests[(int)pos.Y], (int)pos.Y, main_items, main_equips, item_handler, equip_handler, quests[(int)pos.Y].numRequired);
                                    sound.PlaySfx("decision");
                                    this.timer = 250;
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
        }
        /// <summary>
        /// Draws the current mode's list one page at a time, reading the same lists and filters as
        /// Update so a row index matches.
        /// </summary>
        public void Draw(SpriteBatch batch, GameTime gametime, SpaceAdventure.Font font, Menu menu, Cursor cursor, List<Item> main_items, List<Equip> main_equips, List<StarCrossII.Player> players)
        {
            // Pages hold eleven rows (0 to 10, 11 to 21, and so on); example: pos.Y 15 is past 10
            // but not past 21, so page 1.
            int page_indicator = 0;
            if (this.pos.Y > 10)
                page_indicator = 1;
            if (this.pos.Y > 21)
                page_indicator = 2;
            if (this.pos.Y > 32)
                page_indicator = 3;
            if (this.pos.Y > 43)
                page_indicator = 4;
            if (this.pos.Y > 54)
                page_indicator = 5;
            if (this.pos.Y > 65)
                page_indicator = 6;
            if (this.pos.Y > 76)
                page_indicator = 7;
            if (this.pos.Y > 87)
                page_indicator = 8;

            // Index of the first row on the page: page 1 starts at entry 11.
            int x = 11 * page_indicator;


            if (this.sell_type == 0)
            {
                batch.Draw(menu.tex, new Rectangle(0, 0, 800, 600), Color.White);
                font.Draw(batch, font.medium, "Currency: " + menu.gold, new Vector2(576, 64));
                if (this.current_state == Shop.GameState.Buying)
                {
                    font.Draw(batch, font.medium, "BUY", new Vector2(64, 64));
                    // The description is guarded by a bounds check, and a null description shows
                    // as blank.
                    if (pos.Y < items.Count)
                        font.Draw(batch, font.medium, items[(int)pos.Y].description == null ? "" : items[(int)pos.Y].description, new Vector2(128, 64));
                    // Row y is 96 plus 32 per row below the page start: entry 15 on page 1 is row
                    // 4, drawn at y 224.
                    for (x = 11 * page_indicator; x <= 11 * page_indicator + 10; x++)
                    {
                        if (x < items.Count)
                        {
                            font.Draw(batch, font.medium, items[x].name, new Vector2(96, 96 + 32 * (x - 11 * page_indicator)), 15);
                            // Reads holder[0] without a check, so each stocked item is expected to
                            // have an entry of the same name in main_items.
                            List<Item> holder = main_items.FindAll(i1 => i1.name == items[x].name);
                            font.Draw(batch, font.medium, "Owned: " + holder[0].quantity, new Vector2(320, 96 + 32 * (x - 11 * page_indicator)));
                            font.Draw(batch, font.medium, "Price: " + items[x].price_buy, new Vector2(448, 96 + 32 * (x - 11 * page_indicator)));
                        }
                    }
                }
                if (this.current_state == Shop.GameState.Selling)
                {
                    font.Draw(batch, font.medium, "SELL", new Vector2(64, 64));
                    // Repeats Update's filter so rows line up with the indices Update uses when
                    // selling.
                    main_items = main_items.FindAll(i1 => i1.quantity > 0 && !(i1.key_item));
                    if (main_items.Count > 0 && pos.Y < main_items.Count)
                        font.Draw(batch, font.medium, main_items[(int)pos.Y].description == null ? "" : main_items[(int)pos.Y].description, new Vector2(128, 64));
                    for (x = 11 * page_indicator; x <= 11 * page_indicator + 10; x++)
                    {
                        if (x < main_items.Count)
                        {
                            font.Draw(batch, font.medium, main_items[x].name, new Vector2(96, 96 + 32 * (x - 11 * page_indicator)), 15);
                            // The name lookup is within the filtered list itself, so holder[0] is
                            // the first entry with that name.
                            List<Item> holder = main_items.FindAll(i1 => i1.name == main_items[x].name);
                            font.Draw(batch, font.medium, "Owned: " + holder[0].quantity, new Vector2(320, 96 + 32 * (x - 11 * page_indicator)));
                            font.Draw(batch, font.medium, "Price: " + main_items[x].price_sell, new Vector2(448, 96 + 32 * (x - 11 * page_indicator)));
                        }
                    }
                }
            }
            if (this.sell_type == 1)
            {
                batch.Draw(menu.tex, new Rectangle(0, 0, 800, 600), Color.White);
                font.Draw(batch, font.medium, "Currency: " + menu.gold, new Vector2(576, 64));
                if (this.current_state == Shop.GameState.Buying)
                {
                    font.Draw(batch, font.medium, "BUY", new Vector2(64, 64));
                    // Unlike the item list, this description is read without a bounds check on
                    // pos.Y.
                    font.Draw(batch, font.medium, equips[(int)pos.Y].description == null ? "" : equips[(int)pos.Y].description, new Vector2(128, 64));
                    for (x = 11 * page_indicator; x <= 11 * page_indicator + 10; x++)
                    {
                        if (x < equips.Count)
                        {
                            font.Draw(batch, font.medium, equips[x].name, new Vector2(96, 96 + 32 * (x - 11 * page_indicator)), 15);
                            // As with items, each stocked equip is expected to already exist by
                            // name in main_equips.
                            List<Equip> holder = main_equips.FindAll(i1 => i1.name == equips[x].name);
                            font.Draw(batch, font.medium, "Owned: " + holder[0].quantity, new Vector2(320, 96 + 32 * (x - 11 * page_indicator)));
                            font.Draw(batch, font.medium, equips[x].who_can_use == null ? "" : equips[x].who_can_use, new Vector2(448, 96 + 32 * (x - 11 * page_indicator)));
                            font.Draw(batch, font.medium, "Price: " + equips[x].price_buy, new Vector2(608, 96 + 32 * (x - 11 * page_indicator)));
                        }
                    }
                }
                if (this.current_state == Shop.GameState.Selling)
                {
                    font.Draw(batch, font.medium, "SELL", new Vector2(64, 64));
                    // Keeps equipment with quantity above zero, the same filter Update applies
                    // when selling.
                    main_equips = main_equips.FindAll(i1 => i1.quantity > 0);
                    if (main_equips.Count > 0 && pos.Y < main_equips.Count)
                        font.Draw(batch, font.medium, main_equips[(int)pos.Y].description == null ? "" : main_equips[(int)pos.Y].description, new Vector2(128, 64));
                    for (x = 11 * page_indicator; x <= 11 * page_indicator + 10; x++)
                    {
                        if (x < main_equips.Count)
                        {
                            font.Draw(batch, font.medium, main_equips[x].name, new Vector2(96, 96 + 32 * (x - 11 * page_indicator)), 15);
                            List<Equip> holder = main_equips.FindAll(i1 => i1.name == main_equips[x].name);
                            font.Draw(batch, font.medium, "Owned: " + holder[0].quantity, new Vector2(320, 96 + 32 * (x - 11 * page_indicator)));
                            font.Draw(batch, font.medium, main_equips[x].who_can_use == null ? "" : main_equips[x].who_can_use, new Vector2(448, 96 + 32 * (x - 11 * page_indicator)));
                            font.Draw(batch, font.medium, "Price: " + main_equips[x].price_sell, new Vector2(608, 96 + 32 * (x - 11 * page_indicator)));
                        }
                    }
                }
            }
            if (this.sell_type == 2)
            {
                batch.Draw(menu.tex, new Rectangle(0, 0, 800, 600), Color.White);
                // The quest board shows guild rank, which goes up by one on each first-time
                // completion.
                font.Draw(batch, font.medium, "Level: " + menu.guildRank, new Vector2(576, 520));
                font.Draw(batch, font.large, this.quests[(int)pos.Y].description == null ? "" : quests[(int)pos.Y].description, new Vector2(64, 520));
                font.Draw(batch, font.medium, "Task", new Vector2(96, 64));
                font.Draw(batch, font.medium, "Status", new Vector2(288, 64));
                font.Draw(batch, font.medium, "Objective", new Vector2(384, 64));
                font.Draw(batch, font.medium, "Reward", new Vector2(576, 64));
                for (x = 11 * page_indicator; x <= 11 * page_indicator + 10; x++)
                {
                    if (x < quests.Count)
                    {
                        font.Draw(batch, font.medium, quests[x].name, new Vector2(96, 96 + 32 * (x - 11 * page_indicator)));
                        // Status column: "InPrg" while not done, "Fin" in normal colour when done
                        // but repeatable, grey "Fin" when done and not repeatable.
                        if (!this.quests[x].isDone)
                        {
                            font.Draw(batch, font.medium, "InPrg", new Vector2(288, 96 + 32 * (x - 11 * page_indicator)));
                        }
                        if (this.quests[x].isDone)
                        {
                            if (this.quests[x].repeatable)
                            {
                                font.Draw(batch, font.medium, "Fin", new Vector2(288, 96 + 32 * (x - 11 * page_indicator)));
                            }
                            else
                                font.DrawGray(batch, font.medium, "Fin", new Vector2(288, 96 + 32 * (x - 11 * page_indicator)), Color.White);
                        }

                        // Objective reads as required item, "x", required count.
                        font.Draw(batch, font.medium, quests[x].itemRequired + "x" + quests[x].numRequired, new Vector2(384, 96 + 32 * (x - 11 * page_indicator)));
                        // A reward column entry appears only for a reward name that is neither
                        // null nor empty; item and equipment rewards share column x 576.
                        if (quests[x].rewardItem != null && quests[x].rewardItem != "")
                            font.Draw(batch, font.medium, quests[x].rewardItem + "x" + quests[x].rewardQuantity, new Vector2(576, 96 + 32 * (x - 11 * page_indicator)));
                        if (quests[x].rewardEquip != null && quests[x].rewardEquip != "")
                            font.Draw(batch, font.medium, quests[x].rewardEquip + "x" + quests[x].rewardQuantity, new Vector2(576, 96 + 32 * (x - 11 * page_indicator)));
                    }
                }
            }
            // Places the cursor on the same row as the list. Example: pos.Y 15 gives 96 + 480 −
            // 352 = 224, matching entry 15; 352 is one page of 11 rows of 32 pixels.
            cursor.Draw(batch, 200, 32, new Vector2(96, 96 + 32 * pos.Y - 352 * (int)(pos.Y / 11)));
        }
        /// <summary>
        /// Passes the item name and a count of one, with the inventory, to the handler, then takes
        /// the stock price from gold through the ref; example: 500 gold and a 120 price leave 380.
        /// </summary>
        public List<Item> Buy(string item_name, int x, List<Item> main_items, Item_Handler handler, ref int gold)
        {
            handler.Add(item_name, 1, main_items);
            // Index x points into this shop's stock, not the inventory, so the price comes from
            // the stock entry.
            gold -= this.items[x].price_buy;
            return main_items;
        }
        /// <summary>
        /// Takes one unit from the inventory entry at x and adds its price_sell to gold; example:
        /// quantity 3 and 100 gold with price 20 become 2 and 120.
        /// </summary>
        public List<Item> Sell(string item_name, int x, List<Item> main_items, Item_Handler handler, ref int gold)
        {
            // The entry is never removed, so it stays in the list with quantity zero until a
            // filter drops it.
            main_items[x].quantity -= 1;
            gold += main_items[x].price_sell;
            return main_items;
        }
        /// <summary>
        /// Same as the item Buy, but the handler takes its arguments in a different order: list,
        /// name, count.
        /// </summary>
        public List<Equip> Buy(string item_name, int x, List<Equip> main_items, Equipment_Handler handler, ref int gold)
        {
            handler.Add(main_items, item_name, 1);
            gold -= this.equips[x].price_buy;
            return main_items;
        }
        /// <summary>
        /// Same as the item Sell; x indexes the filtered equipment list that Update passes in.
        /// </summary>
        public List<Equip> Sell(string item_name, int x, List<Equip> main_items, Equipment_Handler handler, ref int gold)
        {
            main_items[x].quantity -= 1;
            gold += main_items[x].price_sell;
            return main_items;
        }
        /// <summary>
        /// Sets isDone on every log entry with the given name; entries already done stay done, so
        /// repeat hand-ins leave the log unchanged.
        /// </summary>
        public List<Quest> Complete(string quest_name, int x, List<Quest> main_quests, Menu menu)
        {
            foreach (Quest q in main_quests)
            {
                if (q.name == quest_name)
                {
                    if (!q.isDone)
                    {
                        q.isDone = true;
                    }
                }
            }
            return main_quests;
        }
        /// <summary>
        /// Takes the required items and grants the rewards. Example: a quest needing 5 ore with 7
        /// held leaves 2, then adds rewardQuantity of the reward item or equipment.
        /// </summary>
        public List<Item> ResolveItems(string item_name, Quest quest, int x, List<Item> main_items, List<Equip> main_equips, Item_Handler item_handler, Equipment_Handler equipment_handler, int take_away)
        {
            // Every entry with the required name loses the full take_away amount, not just the
            // first one.
            foreach (Item i in main_items)
            {
                if (i.name == item_name)
                {
                    i.quantity -= take_away;
                }
            }
            // Reward steps are skipped when the reward name is empty; an item and an equipment
            // reward can both be granted, each with rewardQuantity.
            if (quest.rewardItem != "")
            {
                item_handler.Add(quest.rewardItem, quest.rewardQuantity, main_items);
            }
            if (quest.rewardEquip != "")
            {
                equipment_handler.Add(main_equips, quest.rewardEquip, quest.rewardQuantity);
            }
            return main_items;
        }
    }
}
