/*
 * Checks what the spray cone does to others. Players and enemies ahead of an eater, within range
 * and in clear line of sight, are hit once, while a wall or distance spares them. Enemies are
 * handled only on the host and only with KillEnemies on.
 */
using GameNetcodeStuff;
using TikkaMasala.Example;
using UnityEngine;
using Xunit;

namespace TikkaMasala.Tests
{
    // Jobs 7 and 8: what the spray does to other players and to enemies.
    public class SprayTests : Round
    {
        class CountingEnemy : EnemyAI
        {
            /// <summary>
            /// Counts KillEnemy calls so a test can prove an enemy is killed exactly once.
            /// </summary>
            public int kills;
            public override void KillEnemy(bool destroy = false)
            {
                kills++;
                base.KillEnemy(destroy);
            }
        }

        [Fact]
        public void A_bystander_in_the_cone_is_hurt_once()
        {
            Load();
            PlayerControllerB local = Host.StartRound();
            // The eater stands 3 ahead at yaw 180, facing back toward the local player at the
            // origin, whose health drops by 25 only once.
            Eat(Host.AddPlayer("Eater", new Vector3(0f, 0f, 3f), 180f));
            Host.Run(5f);
            Assert.Equal(75, local.health);
        }

        [Theory]
        [InlineData(true, 3f)]
        [InlineData(false, 7.5f)]
        public void A_wall_or_the_range_spares_the_bystander(bool wall, float distance)
        {
            Load();
            PlayerControllerB local = Host.StartRound();
            if (wall)
            {
                // A 4 by 3 by 0.2 cube midway at z = 1.5 blocks the line between the two players,
                // and a distance of 7.5 is beyond the spray's reach.
                GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cube.transform.position = new Vector3(0f, 1.5f, 1.5f);
                cube.transform.localScale = new Vector3(4f, 3f, 0.2f);
            }
            Eat(Host.AddPlayer("Eater", new Vector3(0f, 0f, distance), 180f));
            Host.Run(5f);
            Assert.Equal(100, local.health);
        }

        [Fact]
        public void The_host_kills_an_enemy_in_the_cone_once_and_removes_an_unkillable_one()
        {
            Load();
            PlayerControllerB player = Host.StartRound();
            var enemy = Host.AddEnemy<CountingEnemy>(new Vector3(0f, 0f, 3f), true);
            // Passing false makes this enemy unkillable, so the spray removes it instead of
            // killing it; the enemy at z = -3 is behind the eater.
            var unkillable = Host.AddEnemy<CountingEnemy>(new Vector3(1f, 0f, 4f), false);
            var behind = Host.AddEnemy<CountingEnemy>(new Vector3(0f, 0f, -3f), true);
            Eat(player);
            Host.Run(5f);

            Assert.True(enemy.isEnemyDead);
            Assert.Equal(1, enemy.kills);
            Assert.True(unkillable == null);
            Assert.False(behind.isEnemyDead);
        }

        [Theory]
        [InlineData("[Vomit]\nKillEnemies = false\n", true)]
        [InlineData("", false)]
        public void Enemies_live_on_without_KillEnemies_or_off_the_host(string config, bool asHost)
        {
            Load(config);
            PlayerControllerB player = Host.StartRound(asHost);
            var enemy = Host.AddEnemy<EnemyAI>(new Vector3(0f, 0f, 3f), true);
            var unkillable = Host.AddEnemy<EnemyAI>(new Vector3(1f, 0f, 4f), false);
            Eat(player);
            Host.Run(5f);

            Assert.False(enemy.isEnemyDead);
            Assert.True(unkillable != null);
        }

        [Fact]
        public void The_host_despawns_a_remote_eaters_bowl_after_the_spray()
        {
            Load();
            Host.StartRound();
            // The eater faces away from the host. After 3.5 s the bowl is hidden but still exists,
            // and only 1.5 s later does the host despawn it.
            TikkaMasalaItem bowl = Eat(Host.AddPlayer("Eater", new Vector3(0f, 0f, -3f), 180f));
            Host.Run(3.5f);
            Assert.False(bowl.mainObjectRenderer.enabled);
            Assert.True(bowl != null);
            Host.Run(1.5f);
            Assert.True(bowl == null);
        }
    }
}
