// The host's part, as BepInEx and the game would play it: loads the plugin, sets up a round (its
// singletons, a floor, the ship, players, one vanilla item, enemies), buys and delivers the bowl, and runs
// the frames. The tests play their rounds through it too.
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;

namespace TikkaMasala.Example
{
    public static class Host
    {
        public static int credits = 60;

        public static Plugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        // Returns the local player, standing at the origin and looking along +z inside the ship.
        public static PlayerControllerB StartRound(bool asHost = true)
        {
            var round = new GameObject("Round");
            var network = round.AddComponent<NetworkManager>();
            if (asHost) network.StartHost();
            var start = round.AddComponent<StartOfRound>();
            round.AddComponent<RoundManager>();
            round.AddComponent<HUDManager>();

            GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(80f, 1f, 80f);

            var ship = new GameObject("HangarShip");
            var inside = ship.AddComponent<BoxCollider>();
            inside.isTrigger = true;
            inside.center = new Vector3(0f, 2f, 0f);
            inside.size = new Vector3(8f, 4f, 10f);
            start.elevatorTransform = ship.transform;
            start.shipInnerRoomBounds = inside;

            var flashlight = ScriptableObject.CreateInstance<Item>();
            flashlight.itemName = "Flashlight";
            flashlight.grabSFX = AudioClip.Create("FlashlightGrab", 4410, 1, 44100, false);
            flashlight.dropSFX = AudioClip.Create("FlashlightDrop", 4410, 1, 44100, false);
            start.allItemsList = ScriptableObject.CreateInstance<AllItemsList>();
            start.allItemsList.itemsList.Add(flashlight);

            PlayerControllerB local = AddPlayer("Local player", Vector3.zero, 0f);
            round.AddComponent<GameNetworkManager>().localPlayerController = local;
            return local;
        }

        public static PlayerControllerB AddPlayer(string name, Vector3 position, float facing)
        {
            var body = new GameObject(name);
            body.transform.position = position;
            body.transform.rotation = Quaternion.Euler(0f, facing, 0f);
            var player = body.AddComponent<PlayerControllerB>();
            player.isPlayerControlled = true;
            var eyes = new GameObject("Camera");
            eyes.transform.SetParent(body.transform, false);
            eyes.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            player.gameplayCamera = eyes.AddComponent<Camera>();
            return player;
        }

        public static T AddEnemy<T>(Vector3 position, bool canDie) where T : EnemyAI
        {
            var body = new GameObject(canDie ? "Enemy" : "Unkillable enemy");
            body.transform.position = position;
            body.AddComponent<NetworkObject>().Spawn();
            var enemy = body.AddComponent<T>();
            enemy.enemyType = ScriptableObject.CreateInstance<EnemyType>();
            enemy.enemyType.canDie = canDie;
            RoundManager.Instance.SpawnedEnemies.Add(enemy);
            return enemy;
        }

        // Buys the bowl at its store price, then delivers it (Instantiate, Spawn) into the player's hand.
        public static TikkaMasalaItem BuyInto(PlayerControllerB player)
        {
            var (item, price) = Items.shopItems.Last(entry => entry.item.itemName == "Tikka Masala");
            credits -= price;
            GameObject delivered = Object.Instantiate(item.spawnPrefab);
            delivered.transform.position = player.transform.position;
            delivered.GetComponent<NetworkObject>().Spawn();
            var bowl = delivered.GetComponent<TikkaMasalaItem>();
            bowl.playerHeldBy = player;
            player.currentlyHeldObjectServer = player.ItemSlots[player.currentItemSlot] = bowl;
            return bowl;
        }

        public static MeshRenderer[] Puddles() =>
            Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "TikkaMasalaSplat").ToArray();

        // Runs frames for the given stand-in seconds; returns the sounds that played in them.
        public static List<AudioSource> Run(float seconds)
        {
            var heard = new List<AudioSource>();
            for (float end = Time.time + seconds; Time.time < end;)
            {
                heard.AddRange(Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && !heard.Contains(s)));
                Engine.Step();
            }
            return heard;
        }
    }
}
