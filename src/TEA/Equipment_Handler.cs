/*
 * Manages an inventory list of Equip entries. Add merges a quantity into an existing entry or
 * appends a new one looked up from the equipment database, and Attach moves an item from the list
 * onto one of a player's four slots. Save and Load persist the list through an XNA storage
 * container as alternating name and quantity lines. Load rebuilds the list by feeding each pair
 * back through Add, so loaded amounts follow the same merge rules. Both storage methods block
 * until the device and container are ready and hand the opened container back through the ref
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using StarCrossII;
using StarCross;

namespace TEA
{
    public class Equipment_Handler
    {
        public Equipment_Handler() { }

        //adds an amount of equipment, or a new entry if it isn't there yet
        public void Add(List<Equip> equips, string name, int amount)
        {
            // count counts entries and is reset to 0 on a match, so it ends equal to equips.Count
            // only when nothing matched. With three entries and a match at index 1 it goes 1, 0, 1
            // and nothing is appended; with no match it reaches 3 and the entry is added. An empty
            // list gives 0 equal to 0.
            int count = 0;
            foreach (Equip equip in equips)
            {
                count++;
                if (equip.name == name)
                {
                    equip.quantity += amount;
                    // Existing stacks are capped at 99.
                    if (equip.quantity > 99)
                        equip.quantity = 99;
                    count = 0;
                }
            }
            if (count == equips.Count)
            {
                // The new entry's fields come from the database file, so the name must exist
                // there.
                equips.Add(new Equip(name));
                equips[equips.Count - 1].quantity += amount;
            }
        }

        //puts a piece of equipment on a player
        public void Attach(int equip_slot, int attachment_slot, int player_slot,
            List<Equip> equips, List<Player> players)
        {
            // The slot index must match the item type: 0 Weapon, 1 Armor, 2 Ring, 3 Necklace. Any
            // other pairing does nothing.
            if (attachment_slot == 0 && equips[equip_slot].type == "Weapon" ||
                (attachment_slot == 1 && equips[equip_slot].type == "Armor" ||
                (attachment_slot == 2 && equips[equip_slot].type == "Ring" ||
                attachment_slot == 3 && equips[equip_slot].type == "Necklace")))
            {
                // The item's who_can_use text must equal the player's name exactly, and all four
                // of the player's slots must be non-null, since their names are read next.
                if (equips[equip_slot].who_can_use == players[player_slot].name)
                {
                    foreach (Equip equip in equips)
                    {
                        // Before the slot is replaced, the worn item of the same type is returned
                        // to stock. Every list entry of that type whose name matches any of the
                        // four worn names is raised by one.
                        if (equip.type == equips[equip_slot].type &&
                            (players[player_slot].weapon.name == equip.name ||
                            players[player_slot].armor.name == equip.name ||
                            players[player_slot].ring.name == equip.name ||
                            players[player_slot].necklace.name == equip.name))
                        {
                            equip.quantity++;
                        }
                    }
                    // The slot gets a fresh Equip read from the database rather than the list
                    // entry itself, so its quantity starts at 0.
                    if (equips[equip_slot].type == "Weapon")
                        players[player_slot].weapon = new Equip(equips[equip_slot].name);
                    if (equips[equip_slot].type == "Armor")
                        players[player_slot].armor = new Equip(equips[equip_slot].name);
                    if (equips[equip_slot].type == "Ring")
                        players[player_slot].ring = new Equip(equips[equip_slot].name);
                    if (equips[equip_slot].type == "Necklace")
                        players[player_slot].necklace = new Equip(equips[equip_slot].name);
                    // The chosen entry stays in the list even when this brings it to 0.
                    equips[equip_slot].quantity--;
                }
            }
        }

        public void Save(List<Equip> equips, int slot, StorageDeviceManager deviceManager,
            ref StorageContainer container)
        {
            try
            {
                // EndShowSelector is called straight after BeginShowSelector, so this blocks until
                // a device is chosen; opening the container then waits on its handle.
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);
                IAsyncResult openResult = device.BeginOpenContainer(Main.storagePath, null, null);
                openResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(openResult);
                openResult.AsyncWaitHandle.Close();
                // Saves go under a Data/SavedGames folder inside the container, one file per slot;
                // slot 2 writes Equips_2.tea.
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);
                Stream stream = container.CreateFile(path + "Equips_" + slot + ".tea");
                StreamWriter writer = new StreamWriter(stream);
                foreach (Equip equip in equips)
                {
                    // Two lines per entry, name then quantity; Load reads them back in that
                    // pairing.
                    writer.WriteLine(equip.name);
                    writer.WriteLine(equip.quantity);
                }
                writer.Close();
                container.Dispose();
            }
            catch
            {
                // On any failure the container is disposed and the exception is rethrown to the
                // caller.
                if (container != null)
                    container.Dispose();
                throw;
            }
        }

        public List<Equip> Load(int slot, StorageDeviceManager deviceManager,
            ref StorageContainer container)
        {
            List<Equip> equips = new List<Equip>();
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);
                IAsyncResult openResult = device.BeginOpenContainer(Main.storagePath, null, null);
                openResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(openResult);
                openResult.AsyncWaitHandle.Close();
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);
                // OpenOrCreate means a missing save yields an empty file and so an empty list.
                Stream stream = container.OpenFile(path + "Equips_" + slot + ".tea",
                    FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(stream);
                while (!reader.EndOfStream)
                {
                    // The name is read before the quantity because arguments are evaluated left to
                    // right. A trailing name with no quantity after it makes int.Parse throw.
                    Add(equips, reader.ReadLine(),
                        int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture));
                }
                reader.Close();
                container.Dispose();
            }
            catch
            {
                if (container != null)
                    container.Dispose();
                throw;
            }
            return equips;
        }
    }
}
