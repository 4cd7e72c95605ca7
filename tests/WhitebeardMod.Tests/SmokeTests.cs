using RoR2;
using UnityEngine;
using Xunit;

namespace WhitebeardMod.Tests
{
    public sealed class SmokeTests : Host
    {
        [Fact]
        public void PrimaryHits()
        {
            CharacterBody wb = Whitebeard(new Vector3(0, 0, 0));
            CharacterBody enemy = Enemy(new Vector3(0, 0, 2.5f));
            Hold(wb, 0.2f);
            float before = enemy.healthComponent.health;
            Hold(wb, 1f, primary: true);
            Assert.True(enemy.healthComponent.health < before, $"{before} -> {enemy.healthComponent.health}");
        }
    }
}
