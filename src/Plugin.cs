/*
 * Sets up a purchasable tikka masala item when the plugin loads. Awake binds the config entries,
 * decodes two embedded WAV clips and then builds the item. Log, the clips, the Item and the config
 * entries sit in static fields that other classes read. Log is assigned first, and config is bound
 * before CreateItem, because CreateItem reads Price and the hold offsets. CreateItem assembles a
 * network prefab from a collider, an audio source, the TikkaMasalaItem component and a scan node
 * child, paints a generated icon, and registers the result as a LethalLib shop item.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;

namespace TikkaMasala
{
    /// <summary>
    /// The hard dependency keeps the plugin from loading without LethalLib, whose NetworkPrefabs
    /// and Items modules CreateItem needs.
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "tikkamasala.mod";
        public const string NAME = "TikkaMasala";
        public const string VERSION = "1.0.0";

        /// <summary>
        /// Assigned before anything else in Awake, since WavLoader and Mats report failures through
        /// it.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Either clip stays null if WavLoader.LoadEmbedded fails, because that method returns null
        /// after logging instead of throwing.
        /// </summary>
        internal static AudioClip VoreClip;
        internal static AudioClip VomitClip;
        /// <summary>
        /// The single Item definition built in CreateItem, also referenced by each bowl's
        /// itemProperties.
        /// </summary>
        internal static Item TikkaItem;

        // ---- config ----------------------------------------------------
        internal static ConfigEntry<int> Price;
        internal static ConfigEntry<int> VoreRepeats;
        internal static ConfigEntry<float> VoreInterval;
        internal static ConfigEntry<float> Volume;
        internal static ConfigEntry<float> LaunchForce;
        internal static ConfigEntry<float> LaunchUpward;
        internal static ConfigEntry<int> PlayerDamage;
        internal static ConfigEntry<int> SelfDamage;
        internal static ConfigEntry<bool> KillEnemies;
        internal static ConfigEntry<float> Range;
        internal static ConfigEntry<float> ConeAngle;
        internal static ConfigEntry<float> SprayDuration;
        internal static ConfigEntry<float> SplatLifetime;
        internal static ConfigEntry<int> MaxSplats;
        /// <summary>
        /// Both hold offsets are copied into the Item once at startup, so changing them mid-game
        /// does not move the bowl.
        /// </summary>
        internal static ConfigEntry<Vector3> HoldPosition;
        internal static ConfigEntry<Vector3> HoldRotation;

        void Awake()
        {
            Log = Logger;

            // Read in two places in CreateItem and clamped at zero both times, so a configured -5
            // sells for 0 credits.
            Price = Config.Bind("General", "Price", 10,
                "Store price in credits. Must match on all players (host value is what counts for buying).");

            VoreRepeats = Config.Bind("Eating", "SoundRepeats", 3,
                "How many times the eating sound plays before the vomit.");
            VoreInterval = Config.Bind("Eating", "SoundInterval", 0.35f,
                "Seconds between each eating sound.");
            Volume = Config.Bind("Eating", "Volume", 1f, "Volume of the mod's sounds (0-1).");

            LaunchForce = Config.Bind("Vomit", "LaunchForce", 80f,
                "How hard the eater is thrown backwards. Landmines are roughly in the tens; raise for more violence.");
            LaunchUpward = Config.Bind("Vomit", "LaunchUpward", 0.35f,
                "Upward tilt added to the launch direction (0 = straight back).");
            PlayerDamage = Config.Bind("Vomit", "PlayerDamage", 25,
                "Damage dealt to other players hit by the vomit.");
            SelfDamage = Config.Bind("Vomit", "SelfDamage", 0,
                "Damage dealt to the eater (on top of any fall damage from the launch).");
            KillEnemies = Config.Bind("Vomit", "KillEnemies", true,
                "Vomit instantly kills any enemy it hits (unkillable ones are removed).");
            Range = Config.Bind("Vomit", "Range", 7f, "Reach of the vomit in metres.");
            ConeAngle = Config.Bind("Vomit", "ConeAngle", 30f, "Half-angle of the vomit cone in degrees.");
            SprayDuration = Config.Bind("Vomit", "SprayDuration", 1.6f, "How long the stream lasts in seconds.");
            SplatLifetime = Config.Bind("Vomit", "SplatLifetime", 180f,
                "Seconds a floor splat stays before disappearing.");
            MaxSplats = Config.Bind("Vomit", "MaxSplats", 250,
                "Maximum splats kept at once (oldest are removed first).");

            HoldPosition = Config.Bind("Holding", "PositionOffset",
                new Vector3(0.05f, 0.10f, -0.05f), "Bowl position in the hand. Tweak if it sits oddly.");
            HoldRotation = Config.Bind("Holding", "RotationOffset",
                new Vector3(-90f, 0f, 0f), "Bowl rotation in the hand. Tweak if it sits oddly.");

            // A missing resource or a file that isn't 16-bit PCM is logged and leaves the clip
            // null, and Awake carries on to create the item anyway.
            VoreClip = WavLoader.LoadEmbedded("vore.wav", "TikkaVore");
            VomitClip = WavLoader.LoadEmbedded("vomit.wav", "TikkaVomit");

            CreateItem();

            Log.LogInfo($"{NAME} {VERSION} loaded. Bon appetit.");
        }

        void CreateItem()
        {
            // Later code relies on the returned prefab already carrying a NetworkObject, because
            // it fetches one without adding it.
            GameObject prefab = NetworkPrefabs.CreateNetworkPrefab("TikkaMasalaItem");
            prefab.layer = 6;               // Props
            prefab.tag = "PhysicsProp";

            NetworkObject net = prefab.GetComponent<NetworkObject>();
            // Netcode won't replicate reparenting of this object, and the object stays alive when
            // its owning client leaves.
            net.AutoObjectParentSync = false;
            net.DontDestroyWithOwner = true;

            // Spans 0.26 m across and y from -0.04 to 0.08, roughly covering the bowl, sauce and
            // chunks that BuildVisual adds later.
            BoxCollider col = prefab.AddComponent<BoxCollider>();
            col.center = new Vector3(0f, 0.02f, 0f);
            col.size = new Vector3(0.26f, 0.12f, 0.26f);

            // A fully 3D source that plays at full volume within 1 m and fades linearly to silence
            // at 15 m.
            AudioSource source = prefab.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 1f;
            source.maxDistance = 15f;

            Item item = ScriptableObject.CreateInstance<Item>();
            item.name = NAME;
            item.itemName = "Tikka Masala";
            item.itemId = 694201;
            item.spawnPrefab = prefab;
            item.itemIcon = MakeIcon();
            item.weight = 1f;
            item.creditsWorth = Mathf.Max(0, Price.Value);
            item.highestSalePercentage = 80;
            item.isScrap = false;
            item.twoHanded = false;
            item.requiresBattery = false;
            item.isConductiveMetal = false;
            item.holdButtonUse = false;
            item.syncUseFunction = true;
            item.syncGrabFunction = false;
            item.syncDiscardFunction = false;
            item.syncInteractLRFunction = false;
            item.saveItemVariable = false;
            item.itemSpawnsOnGround = true;
            item.canBeGrabbedBeforeGameStart = true;
            item.allowDroppingAheadOfPlayer = true;
            item.grabAnim = "";
            item.useAnim = "";
            item.pocketAnim = "";
            item.throwAnim = "";
            item.toolTips = new string[] { "Eat tikka masala : [LMB]" };
            // These are copies of the config values taken at this moment, not live links to the
            // entries.
            item.positionOffset = HoldPosition.Value;
            item.rotationOffset = HoldRotation.Value;
            item.restingRotation = Vector3.zero;
            item.verticalOffset = 0.05f;
            // Empty collections rather than null, so the item has no spawn groups and no mesh or
            // material variants.
            item.spawnPositionTypes = new System.Collections.Generic.List<ItemGroup>();
            item.meshVariants = new Mesh[0];
            item.materialVariants = new Material[0];

            TikkaItem = item;

            // itemProperties is set on the prefab's component, so every spawned bowl refers to
            // this same Item asset.
            TikkaMasalaItem bowl = prefab.AddComponent<TikkaMasalaItem>();
            bowl.itemProperties = item;
            bowl.grabbable = true;
            bowl.grabbableToEnemies = true;

            // A child with its own 0.3 m box on the scan layer, so scanning can hit it separately
            // from the prop collider; it shows between 1 and 13 m with line of sight.
            GameObject node = new GameObject("ScanNode");
            node.transform.SetParent(prefab.transform, false);
            node.layer = 22; // ScanNode layer
            BoxCollider nodeCol = node.AddComponent<BoxCollider>();
            nodeCol.size = new Vector3(0.3f, 0.3f, 0.3f);
            ScanNodeProperties scan = node.AddComponent<ScanNodeProperties>();
            scan.headerText = "Tikka Masala";
            scan.subText = "Smells dangerous";
            scan.nodeType = 0;
            scan.minRange = 1;
            scan.maxRange = 13;
            scan.requiresLineOfSight = true;
            scan.creatureScanID = -1;

            // The three optional arguments are left null, and the price uses the same clamp as
            // creditsWorth so the two always agree.
            Items.RegisterShopItem(item, null, null, null, Mathf.Max(0, Price.Value));
        }

        /// <summary>
        /// Paints a 64x64 icon by testing each pixel centre against circles: transparent beyond
        /// radius 29, a rim ring from 23 to 29, sauce inside 23, and five chunk dots of radius 4.2.
        /// Later tests overwrite earlier ones, so the smallest matching shape wins. For example,
        /// pixel (32,32) has its centre at (32.5,32.5), about 0.71 from the middle, so it gets
        /// sauce.
        /// </summary>
        static Sprite MakeIcon()
        {
            const int s = 64;
            Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
            tex.name = "TikkaMasalaIcon";
            Color bg = new Color(0f, 0f, 0f, 0f);
            Color rim = new Color(0.95f, 0.95f, 0.92f, 1f);
            Color sauce = new Color(0.88f, 0.36f, 0.08f, 1f);
            Color chunk = new Color(0.8f, 0.55f, 0.28f, 1f);
            Vector2 c = new Vector2(32f, 32f);
            Vector2[] chunks = { new Vector2(24f, 38f), new Vector2(40f, 40f), new Vector2(33f, 26f),
                new Vector2(22f, 26f), new Vector2(42f, 28f) };
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                    float d = Vector2.Distance(p, c);
                    Color px = bg;
                    if (d < 29f) px = rim;
                    if (d < 23f) px = sauce;
                    for (int i = 0; i < chunks.Length; i++)
                        if (Vector2.Distance(p, chunks[i]) < 4.2f) px = chunk;
                    tex.SetPixel(x, y, px);
                }
            }
            tex.Apply();
            // The texture and sprite are created at runtime, so they are kept across scene loads
            // so the shop icon isn't lost.
            UnityEngine.Object.DontDestroyOnLoad(tex);
            Sprite sp = Sprite.Create(tex, new Rect(0, 0, s, s), new Vector2(0.5f, 0.5f), 100f);
            sp.name = "TikkaMasalaIcon";
            UnityEngine.Object.DontDestroyOnLoad(sp);
            return sp;
        }
    }
}
