using Microsoft.Xna.Framework.Storage;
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
    }
}
