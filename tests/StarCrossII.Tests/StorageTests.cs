/*
 * Checks the save handlers against the disk: loading an unsaved slot gives an empty list, and each
 * Save throws when its file cannot be written. Slot 4 and a null container are used throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    // Saves open the folder that the game's Initialize names
    [Collection("Game")]
    public class StorageTests
    {
        [Fact]
        public void LoadingASlotNeverSavedGivesNoItems()
        {
            StorageContainer container = null;

            Assert.Empty(new Item_Handler().Load(4, null, ref container));
        }

        [Fact]
        public void ASaveThatCannotWriteItsFileSaysSo()
        {
            StorageContainer container = null;
            Dictionary<string, Action> saves = new Dictionary<string, Action>
            {
                { "Items_4.tea", () => new Item_Handler().Save(new List<Item>(), 4, null, ref container) },
                { "Locations_4.tea", () => new LocationHandler().Save(new List<Location>(), 4, null, ref container) },
                { "Players_4.tea", () => new Player_Handler().Save(new List<Player>(), new List<Player>(), 4, null, ref container) },
            };
            foreach (KeyValuePair<string, Action> save in saves)
            {
                // A folder with the file's name blocks the write, and Save is expected to report
                // that by throwing.
                string path = Path.Combine(TestSetup.SavedGames, save.Key);
                Directory.CreateDirectory(path);
                try
                {
                    Assert.ThrowsAny<Exception>(save.Value);
                }
                finally
                {
                    // Removed even when the assert fails, so later saves to that slot are not
                    // blocked.
                    Directory.Delete(path);
                }
            }
        }
    }
}
