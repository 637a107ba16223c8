/*
 * Runs one scripted session in order and prints each result; every check reads state that the stub
 * classes record, such as credits, health, HUD shakes, heard noises and puddles, since the stubs
 * draw and play nothing.
 */
using System;
using System.Linq;
using LethalLib.Modules;
using UnityEngine;

namespace TikkaMasala.Example
{
    // Loads the plugin, buys a bowl, eats it in front of two enemies and prints what came of it.
    static class Program
    {
        static void Main()
        {
            Host.LoadPlugin();
            // Takes the last registered shop entry as an item and price pair; Last throws if
            // shopItems is empty.
            var (item, price) = Items.shopItems.Last();
            Console.WriteLine($"Store: {item.itemName} at {price} credits, held at offset {item.positionOffset}");

            var player = Host.StartRound();
            var enemy = Host.AddEnemy<EnemyAI>(new Vector3(0f, 0f, 3f), true);
            var unkillable = Host.AddEnemy<EnemyAI>(new Vector3(1f, 0f, 4f), false);
            int before = Host.credits;
            var bowl = Host.BuyInto(player);
            Console.WriteLine($"Bought: credits {before} -> {Host.credits}");
            Engine.Step();
            Console.WriteLine($"Delivered into the hand: {bowl.GetComponentsInChildren<MeshRenderer>().Length} model parts, "
                + $"grab sound {bowl.itemProperties.grabSFX?.name}");

            bowl.ItemActivate(true); // left click
            foreach (AudioSource sound in Host.Run(6f))
                Console.WriteLine($"Sound: {sound.clip.name} at pitch {sound.pitch:F2}");

            Console.WriteLine($"Bowl: hidden {!bowl.mainObjectRenderer.enabled}, in hand {player.currentlyHeldObjectServer != null}, "
                + $"exists {bowl != null}");
            Console.WriteLine($"Eater: pushed by {player.externalForceAutoFade}, health {player.health}, "
                + $"camera shakes [{string.Join(", ", HUDManager.Instance.shakes)}], noises {RoundManager.Instance.noisesHeard.Count}");
            var puddles = Host.Puddles();
            Console.WriteLine($"Puddles: {puddles.Length}, {puddles.Count(p => p.transform.parent != null)} of them in the ship");
            // The unkillable check is also a comparison with null, so it reads removed once that
            // enemy has been destroyed.
            Console.WriteLine($"Enemy ahead: {(enemy.isEnemyDead ? "dead" : "alive")}; unkillable enemy: {(unkillable == null ? "removed" : "alive")}");
        }
    }
}
