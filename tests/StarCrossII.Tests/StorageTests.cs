using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    public class StorageTests
    {
        [Fact]
        public void ItemsSavedToASlotAreReadBackByLoad()
        {
            Item_Handler handler = new Item_Handler();
            List<Item> items = new List<Item>();
            handler.Add("Potion", 3, items);
            handler.Add("Tonic", 1, items);
            StorageContainer container = null;

            handler.Save(items, 1, null, ref container);
            List<Item> loaded = handler.Load(1, null, ref container);

            Assert.Equal(new[] { "Potion", "Tonic" }, loaded.ConvertAll(i => i.name));
            Assert.Equal(new[] { 3, 1 }, loaded.ConvertAll(i => i.quantity));
        }

        [Fact]
        public void LoadingASlotNeverSavedGivesNoItems()
        {
            StorageContainer container = null;

            Assert.Empty(new Item_Handler().Load(4, null, ref container));
        }
    }
}
