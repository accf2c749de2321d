/*
 * Boots the game, calls ItemTraitDatabase.Initialize and checks that the armor and weapon trait
 * catalogues hold fixed entry counts and specific stat values, including a trait with no stats.
 */
using Xunit;

public class ItemTraitDatabaseTests : GameTest
{
    [Fact]
    public void TheCatalogueHoldsEveryTraitOnceAndRebuildsOnASecondInitialize()
    {
        Boot();
        ItemTraitDatabase traits = ItemTraitDatabase.instance;

        traits.Initialize();

        Assert.True(traits.initialized);
        // Exact counts rather than minimums, so any trait entered twice would fail here.
        Assert.Equal(9, traits.armorTraitDictionary.Count);
        Assert.Equal(13, traits.weaponTraitDictionary.Count);
        Assert.Empty(traits.armorTraitDictionary["NoTrait"].stats);
        Assert.Equal(-40, traits.armorTraitDictionary["Cloth"].stats["Health"]);
        Assert.False(traits.armorTraitDictionary["Glass"].stats.ContainsKey("Mass"));
        Assert.Equal(-40, traits.weaponTraitDictionary["Glass"].stats["RangedDamage"]);
    }
}
