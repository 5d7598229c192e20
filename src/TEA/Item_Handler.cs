/*
 * Keeps a party's item inventory as a list of named stacks and applies item effects in battle. Add
 * and Remove change a stack's quantity by name. Use applies one item to a player or an enemy and
 * spends one unit of it. Save and Load write and read the list as two text lines per item in a
 * slot-numbered file. Load rebuilds the list by feeding each saved pair through Add, so the same
 * merge and cap rules apply to loaded data. Save and Load both block until a storage device is
 * picked and the container opens, assign that container to the ref parameter, and dispose it
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using StarCross;
using StarCrossII;

namespace TEA
{
    public class Item_Handler
    {

        /// <summary>
        /// Raises the quantity of every stack named name by amount, capping each at 99, or appends
        /// a new stack when none matches. The new stack gets amount added to whatever quantity the
        /// Item constructor gives it, and that path has no 99 cap. On an empty list the new stack
        /// is always added.
        /// </summary>
        public void Add(string name, int amount, List<Item> items)
        {
            // k counts visited items and is reset to 0 on each match, so after the loop it equals
            // items.Count only if nothing matched. With three items and a match at the second, k
            // ends at 1; with a match at the last, it ends at 0.
            int k = 0;
            foreach (Item i in items)
            {
                k++;
                if (i.name == name)
                {
                    i.quantity = i.quantity + amount;
                    // Example: 95 plus 10 gives 105, which is clamped to 99.
                    if (i.quantity > 99)
                    {
                        i.quantity = 99;
                    }
                    k = 0;
                }
            }
            if (k == items.Count)
            {
                items.Add(new Item(name));
                items[items.Count - 1].quantity = items[items.Count - 1].quantity + amount;
            }
        }

        /// <summary>
        /// Lowers every stack named name by amount, flooring at 0. Emptied stacks stay in the list,
        /// and an unknown name changes nothing.
        /// </summary>
        public void Remove(string name, int amount, List<Item> items)
        {
            foreach (Item i in items)
            {
                if (i.name == name)
                {
                    i.quantity = i.quantity - amount;
                    if (i.quantity < 0)
                    {
                        i.quantity = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Applies item item_slot to players[player_slot] when side_choice is 1, or to
        /// enemies[player_slot] when it is 0, then spends one unit and returns a display amount.
        /// player_slot indexes whichever list side_choice picks. Any other side_choice applies
        /// nothing but still spends the unit and returns 0.
        /// </summary>
        public int Use(int side_choice, int item_slot, int player_slot, List<Item> items, List<Player> players, List<Enemy> enemies, int charge, float boost)
        {
            // boost arrives as an extra fraction and becomes a multiplier here, so 0.5 scales the
            // returned amount by 1.5. charge is a percentage, so 50 gives a powerBoost of 0.5.
            boost = boost + 1;
            float powerBoost = (float)charge / 100;
            int change = 0;
            if (side_choice == 1) // player item
            {
                if (items[item_slot].change_hp != 0)
                {
                    players[player_slot].hp = players[player_slot].hp + (int)(powerBoost * items[item_slot].change_hp);
                    // Player HP may exceed max_hp by the supportHp fraction: max_hp 200 with
                    // supportHp 0.1 caps at 220.
                    if (players[player_slot].hp > players[player_slot].max_hp + players[player_slot].max_hp * players[player_slot].supportHp)
                    {
                        players[player_slot].hp = players[player_slot].max_hp + (int)(players[player_slot].max_hp * players[player_slot].supportHp);
                    }
                    // A negative change_hp deals damage, and reaching zero or below knocks the
                    // target out.
                    if (players[player_slot].hp <= 0)
                    {
                        players[player_slot].hp = 0;
                        players[player_slot].bad_status = "KO";
                    }
                    // The returned amount is powerBoost times the item value, then times boost,
                    // while the stat itself moved by the powerBoost part only. Example: charge 50,
                    // change_hp 40 and boost 0.5 give +20 HP applied and 30 returned.
                    change = (int)(powerBoost * items[item_slot].change_hp);
                    change = (int)(change * boost);
                }
                if (items[item_slot].change_mp != 0)
                {
                    players[player_slot].mp = players[player_slot].mp + (int)(powerBoost * items[item_slot].change_mp);
                    if (players[player_slot].mp > players[player_slot].max_mp + players[player_slot].max_mp * players[player_slot].supportMp)
                    {
                        players[player_slot].mp = players[player_slot].max_mp + (int)(players[player_slot].max_mp * players[player_slot].supportMp);
                    }
                    if (players[player_slot].mp < 0)
                    {
                        players[player_slot].mp = 0;
                    }
                    // When an item changes both HP and MP, this overwrites the HP amount, so the
                    // MP amount is what gets returned.
                    change = (int)(powerBoost * items[item_slot].change_mp);
                    change = (int)(change * boost);
                }
                // Curing clears isInUse on matching status effects rather than removing them, and
                // separately clears bad_status if it matches.
                foreach (StatusEffect s in players[player_slot].statuses)
                {
                    if (s.name == items[item_slot].status_cure)
                    {
                        s.isInUse = false;
                    }
                }
                if (players[player_slot].bad_status == items[item_slot].status_cure)
                {
                    players[player_slot].bad_status = null;
                }
                // Only player targets can learn a support ability from an item.
                if (items[item_slot].supportGive != "" && items[item_slot].supportGive != null)
                {
                    players[player_slot].LearnSupport(0,items[item_slot].supportGive);
                }
            }
            if (side_choice == 0) // enemy item
            {
                if (items[item_slot].change_hp != 0)
                {
                    enemies[player_slot].hp = enemies[player_slot].hp + (int)(powerBoost * items[item_slot].change_hp);
                    // Enemies cap at plain max_hp, with no support bonus.
                    if (enemies[player_slot].hp > enemies[player_slot].max_hp)
                    {
                        enemies[player_slot].hp = enemies[player_slot].max_hp;
                    }
                    if (enemies[player_slot].hp <= 0)
                    {
                        enemies[player_slot].hp = 0;
                        enemies[player_slot].bad_status = "KO";
                    }
                    change = (int)(powerBoost * items[item_slot].change_hp);
                    change = (int)(change * boost);
                }
                if (items[item_slot].change_mp != 0)
                {
                    enemies[player_slot].mp = enemies[player_slot].mp + (int)(powerBoost * items[item_slot].change_mp);
                    if (enemies[player_slot].mp > enemies[player_slot].max_mp)
                    {
                        enemies[player_slot].mp = enemies[player_slot].max_mp;
                    }
                    if (enemies[player_slot].mp < 0)
                    {
                        enemies[player_slot].mp = 0;
                    }
                    change = (int)(powerBoost * items[item_slot].change_mp);
                    change = (int)(change * boost);
                }
                foreach (StatusEffect s in enemies[player_slot].statuses)
                {
                    if (s.name == items[item_slot].status_cure)
                    {
                        s.isInUse = false;
                    }
                }
                if (enemies[player_slot].bad_status == items[item_slot].status_cure)
                {
                    enemies[player_slot].bad_status = null;
                }
            }
            // The unit is spent on every call, whichever side_choice was given.
            items[item_slot].quantity = items[item_slot].quantity - 1;
            return change;
        }

        /*One or two files per game save*/
        public void Save(List<Item> items, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Blocks on the device selector and container open, then writes each item as a name
            // line followed by a quantity line into Items_<slot>.tea. Load reads this format back
            // in pairs.
            try
            {
                // Begin the asynchronous operation to retrieve the device.
                IAsyncResult selectorResult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                // Cause the application to wait until the asynchronous operation completes.
                StorageDevice selectedDevice = StorageDevice.EndShowSelector(selectorResult);
                // Begin the asynchronous operation to open a connection to the storage device.
                IAsyncResult asyncResult = selectedDevice.BeginOpenContainer(Main.storagePath, null, null);
                // Cause the application to wait until the asynchronous operation completes.
                asyncResult.AsyncWaitHandle.WaitOne();
                // Attempt to open the container.
                container = selectedDevice.EndOpenContainer(asyncResult);
                // Close the wait handle.
                asyncResult.AsyncWaitHandle.Close();
                // Create a path to the save folder.
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);
                Stream s = container.CreateFile(path + "Items_" + slot + ".tea");
                StreamWriter w = new StreamWriter(s);
                foreach (Item i in items)
                {
                    w.WriteLine(i.name);
                    w.WriteLine(i.quantity);
                }
                w.Close();
                // Dispose the container, to commit changes.
                container.Dispose();
            }
            catch
            {
                // On any failure the container is disposed and the exception is rethrown to the
                // caller.
                container.Dispose();
                throw;
            }
        }
        public List<Item> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Item> items = new List<Item>();
            try
            {
                // Begin the asynchronous operation to retrieve the device.
                IAsyncResult selectorResult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                // Cause the application to wait until the asynchronous operation completes.
                StorageDevice selectedDevice = StorageDevice.EndShowSelector(selectorResult);
                // Begin the asynchronous operation to open a connection to the storage device.
                IAsyncResult asyncResult = selectedDevice.BeginOpenContainer(Main.storagePath, null, null);
                // Cause the application to wait until the asynchronous operation completes.
                asyncResult.AsyncWaitHandle.WaitOne();
                // Attempt to open the container.
                container = selectedDevice.EndOpenContainer(asyncResult);
                // Close the wait handle.
                asyncResult.AsyncWaitHandle.Close();
                // Create a path to the save folder.
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);
                // OpenOrCreate means a slot with no item file yields an empty file and an empty
                // list instead of an exception.
                Stream s = container.OpenFile(path + "Items_" + slot + ".tea", FileMode.OpenOrCreate);
                StreamReader r = new StreamReader(s);
                while (!r.EndOfStream)
                {
                    // Each pass reads one name line and one quantity line and merges them through
                    // Add, so repeated names in the file sum into one stack capped at 99. A
                    // missing quantity line makes int.Parse throw, which reaches the catch below.
                    Add(r.ReadLine(), int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture), items);
                }
                r.Close();
                container.Dispose();
            }
            catch
            {
                // Unlike Player_Handler.Load, failures here reach the caller after the container
                // is disposed.
                container.Dispose();
                throw;
            }
            return items;
        }

    }
}
