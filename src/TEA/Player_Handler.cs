/*
 * Manages the party outside of battle: it rotates the marching order on a key press, saves and
 * loads player stats to slot files, and restores HP and MP. Update uses the timer field as a
 * cooldown, so a held key rotates the party at most once per 300 ms. Save writes the active party
 * and the side party to two files, using a fixed 25-line record per player. Load reads either file
 * back by name prefix in the same field order, so the two methods must change together. Load
 * swallows read and storage errors and returns whatever players it managed to build.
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
    public class Player_Handler
    {
        /// <summary>
        /// Milliseconds left before another party rotation is allowed; 0 means ready.
        /// </summary>
        protected int timer;

        public void Update(GameTime gametime, List<Player> players)
        {
            // ElapsedGameTime.Milliseconds is only the milliseconds component of the frame time,
            // so a frame of 1.2 seconds subtracts 200.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
            {
                timer = 0;
            }

            KeyboardState ks = Keyboard.GetState();

            // Right Shift rotates the party once the cooldown has run out, then restarts the
            // cooldown.
            if (timer == 0 && ks.IsKeyDown(Keys.RightShift))
            {
                timer = 300;

                // With one player or none there is nothing to rotate, though the cooldown is still
                // set.
                if (players.Count > 1)
                {
                    // players[1] is about to become the leader, so it takes the leader's position
                    // and animation state and appears where the old leader stood.
                    players[1].pos = players[0].pos;
                    players[1].animation_handle = players[0].animation_handle;

                    // Shifts every slot down by one with wraparound. When slots match list
                    // indexes, three players at 0, 1, 2 become 2, 0, 1, so the old second member
                    // leads and the old leader moves to the end.
                    foreach (Player p in players)
                    {
                        p.party_slot--;
                        if (p.party_slot < 0)
                        {
                            p.party_slot = players.Count - 1;
                        }
                    }
                    // Reorders the list to match the new slots, so index 0 is the leader again.
                    players.Sort((p1, p2) => p1.party_slot.CompareTo(p2.party_slot));
                }
            }
        }

        /*One or two files per game save*/
        public void Save(List<Player> players, List<Player> side_players, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Opens the container once, then writes Players_<slot>.tea for players and
            // SidePlayers_<slot>.tea for side_players, with identical per-player records.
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
                string path = Path.Combine(container.DisplayName,"Data/SavedGames/");
                container.CreateDirectory(path);
                Stream s = container.CreateFile(path + "Players_" + slot + ".tea");
                StreamWriter w = new StreamWriter(s);
                foreach (Player p in players)
                {
                    // Record order is name, position X Y Z, hp, max_hp, mp, max_mp, base_attack,
                    // base_defense, s_attack, s_defense, resistance, current and needed
                    // experience, level, ap and max_ap. Three comma lists and four equipment names
                    // follow. Load reads these lines strictly in this order.
                    w.WriteLine(p.name);
                    // Position components are truncated to whole numbers because Load parses them
                    // as int; 12.7 saves as 12.
                    w.WriteLine((int)p.pos.X);
                    w.WriteLine((int)p.pos.Y);
                    w.WriteLine((int)p.pos.Z);
                    w.WriteLine(p.hp);
                    w.WriteLine(p.max_hp);
                    w.WriteLine(p.mp);
                    w.WriteLine(p.max_mp);
                    w.WriteLine(p.base_attack);
                    w.WriteLine(p.base_defense);
                    w.WriteLine(p.s_attack);
                    w.WriteLine(p.s_defense);
                    w.WriteLine(p.resistance);
                    w.WriteLine(p.current_experience);
                    w.WriteLine(p.needed_experience);
                    w.WriteLine(p.level);
                    w.WriteLine(p.ap);
                    w.WriteLine(p.max_ap);
                    // Only statuses currently in use are saved, as a comma-joined list with the
                    // trailing comma cut off. With none in use the list stays null and WriteLine
                    // writes an empty line.
                    string statusList = null;
                    foreach (StatusEffect e in p.statuses)
                    {
                        if (e.isInUse == true)
                        {
                            statusList = statusList + e.name + ",";
                        }
                    }
                    if (statusList != null)
                    {
                        statusList = statusList.Substring(0, statusList.Length - 1);
                    }
                    w.WriteLine(statusList);
                    // Ability names and their equipped flags go on two lines in the same order, so
                    // Load can match each flag to its ability by position.
                    string supportList = null;
                    foreach (SupportAbility sp in p.supportAbilities)
                    {
                        supportList = supportList + sp.name + ",";
                    }
                    if (supportList != null)
                    {
                        supportList = supportList.Substring(0, supportList.Length - 1);
                    }
                    w.WriteLine(supportList);
                    supportList = null;
                    foreach (SupportAbility sp in p.supportAbilities)
                    {
                        // A bool prints as True or False, which bool.Parse accepts on load.
                        supportList = supportList + sp.isEquipped + ",";
                    }
                    if (supportList != null)
                    {
                        supportList = supportList.Substring(0, supportList.Length - 1);
                    }
                    w.WriteLine(supportList);
                    // Each of the four equipment slots must hold an Equip here, since its name is
                    // read. sp is not part of the record.
                    w.WriteLine(p.weapon.name);
                    w.WriteLine(p.armor.name);
                    w.WriteLine(p.ring.name);
                    w.WriteLine(p.necklace.name);
                }
                w.Close();
                s.Close();
                // Second file, for side_players, with the same record layout.
                s = container.CreateFile(path + "SidePlayers_" + slot + ".tea");
                w = new StreamWriter(s);
                foreach (Player p in side_players)
                {
                    w.WriteLine(p.name);
                    w.WriteLine((int)p.pos.X);
                    w.WriteLine((int)p.pos.Y);
                    w.WriteLine((int)p.pos.Z);
                    w.WriteLine(p.hp);
                    w.WriteLine(p.max_hp);
                    w.WriteLine(p.mp);
                    w.WriteLine(p.max_mp);
                    w.WriteLine(p.base_attack);
                    w.WriteLine(p.base_defense);
                    w.WriteLine(p.s_attack);
                    w.WriteLine(p.s_defense);
                    w.WriteLine(p.resistance);
                    w.WriteLine(p.current_experience);
                    w.WriteLine(p.needed_experience);
                    w.WriteLine(p.level);
                    w.WriteLine(p.ap);
                    w.WriteLine(p.max_ap);
                    string statusList = null;
                    foreach (StatusEffect e in p.statuses)
                    {
                        if (e.isInUse == true)
                        {
                            statusList = statusList + e.name + ",";
                        }
                    }
                    if (statusList != null)
                    {
                        statusList = statusList.Substring(0, statusList.Length - 1);
                    }
                    w.WriteLine(statusList);
                    string supportList = null;
                    foreach (SupportAbility sp in p.supportAbilities)
                    {
                        supportList = supportList + sp.name + ",";
                    }
                    if (supportList != null)
                    {
                        supportList = supportList.Substring(0, supportList.Length - 1);
                    }
                    w.WriteLine(supportList);
                    supportList = null;
                    foreach (SupportAbility sp in p.supportAbilities)
                    {
                        supportList = supportList + sp.isEquipped + ",";
                    }
                    if (supportList != null)
                    {
                        supportList = supportList.Substring(0, supportList.Length - 1);
                    }
                    w.WriteLine(supportList);
                    w.WriteLine(p.weapon.name);
                    w.WriteLine(p.armor.name);
                    w.WriteLine(p.ring.name);
                    w.WriteLine(p.necklace.name);
                }
                w.Close();
                // Dispose the container, to commit changes.
                container.Dispose();
            }
            catch
            {
                // Failures dispose the container and are rethrown.
                container.Dispose();
                throw;
            }
        }
        /// <summary>
        /// file_row is the file name prefix, such as Players or SidePlayers as written by Save, so
        /// one method loads either group.
        /// </summary>
        public List<Player> Load(string file_row, int slot, GraphicsDevice gDevice, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Player> players = new List<Player>();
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
                string path = Path.Combine(container.DisplayName,"Data/SavedGames/");
                container.CreateDirectory(path);
                // This inner try swallows any read or parse error and keeps the players built so
                // far. A record cut short leaves its player in the list, partly filled.
                try
                {
                    // OpenOrCreate turns a missing file into an empty one, so a slot never saved
                    // loads as an empty list.
                    Stream s = container.OpenFile(path + file_row + "_" + slot + ".tea", FileMode.OpenOrCreate);
                    StreamReader r = new StreamReader(s);
                    while (!r.EndOfStream)
                    {
                        
                        // Each pass consumes exactly 25 lines, one record. The new Player receives
                        // the list being built.
                        players.Add(new Player(r.ReadLine(), players));
                        players[players.Count - 1].Set(new Vector3(int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture), int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture), int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture)));
                        players[players.Count - 1].hp = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].max_hp = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].mp = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].max_mp = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].base_attack = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].base_defense = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].s_attack = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].s_defense = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].resistance = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].current_experience = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].needed_experience = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].level = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].ap = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        players[players.Count - 1].max_ap = int.Parse(r.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                        // Saved status names are kept as a raw array for later use and are not
                        // applied here. An empty line splits into one empty string.
                        players[players.Count - 1].savedStatuses = r.ReadLine().Split(',');
                        string[] supportList = r.ReadLine().Split(',');
                        // An empty names line splits to a single empty string, which this check
                        // treats as no abilities.
                        if (supportList != null && supportList[0] != "")
                        {
                            foreach (string support in supportList)
                            {
                                players[players.Count - 1].supportAbilities.Add(new SupportAbility(support));
                            }
                        }
                        supportList = r.ReadLine().Split(',');
                        if (supportList != null && supportList[0] != "")
                        {
                            // Flag j is applied to supportAbilities[j], which relies on the flags
                            // line matching the names line in count and order.
                            for (int j = 0; j < supportList.Length; j++)
                            {
                                players[players.Count - 1].supportAbilities[j].isEquipped = bool.Parse(supportList[j]);
                            }
                        }
                        players[players.Count - 1].weapon = new Equip(r.ReadLine());
                        players[players.Count - 1].armor = new Equip(r.ReadLine());
                        players[players.Count - 1].ring = new Equip(r.ReadLine());
                        players[players.Count - 1].necklace = new Equip(r.ReadLine());
                    }
                    r.Close();
                }
                catch { }
                container.Dispose();
            }
            catch
            {
                // Storage failures are swallowed too, so the caller gets the list built so far,
                // possibly empty, with no sign of the failure.
                container.Dispose();
            }
            return players;
        }
        /// <summary>
        /// Restores hp and mp to their base maxima and zeroes sp for every player. This ignores the
        /// support bonus that Item_Handler.Use allows above max_hp.
        /// </summary>
        public void FullHeal(List<Player> players)
        {
            foreach (Player p in players)
            {
                p.hp = p.max_hp; p.mp = p.max_mp; p.sp = 0;
            }
        }
    }
}
