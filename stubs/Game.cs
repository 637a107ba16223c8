// Stand-in for the game's own classes that the plugin touches: items, players, enemies and the round's
// singletons, which set themselves when they awake. Noises and camera shakes are recorded, not acted on.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName, grabAnim, useAnim, pocketAnim, throwAnim;
    public int itemId, creditsWorth, highestSalePercentage;
    public float weight, verticalOffset;
    public bool isScrap, twoHanded, requiresBattery, isConductiveMetal, holdButtonUse, syncUseFunction, syncGrabFunction,
        syncDiscardFunction, syncInteractLRFunction, saveItemVariable, itemSpawnsOnGround, canBeGrabbedBeforeGameStart,
        allowDroppingAheadOfPlayer;
    public GameObject spawnPrefab;
    public Sprite itemIcon;
    public string[] toolTips;
    public Vector3 positionOffset, rotationOffset, restingRotation;
    public List<ItemGroup> spawnPositionTypes;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
    public AudioClip grabSFX, dropSFX, pocketSFX;
}

public class ItemGroup : ScriptableObject { }

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class TerminalNode : ScriptableObject { }

public class EnemyType : ScriptableObject
{
    public bool canDie = true;
}

public enum ScreenShakeType { Small, Big, Long, VeryStrong }

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int nodeType, minRange, maxRange, creatureScanID;
    public bool requiresLineOfSight;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable, grabbableToEnemies;
    public PlayerControllerB playerHeldBy;
    public MeshRenderer mainObjectRenderer;

    public virtual void Start() { }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }

    public void EnableItemMeshes(bool enable)
    {
        foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>()) r.enabled = enable;
    }
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public Transform eye;
    public bool isEnemyDead;

    // An enemy whose type cannot die lives on.
    public virtual void KillEnemy(bool destroy = false)
    {
        if (enemyType == null || !enemyType.canDie) return;
        isEnemyDead = true;
        if (destroy) NetworkObject.Despawn();
    }

    // Reaches the clients (here, this machine) only when sent by the host.
    public void KillEnemyServerRpc(bool destroy)
    {
        // A call from a non-host is dropped in this stub, whereas Netcode would send the ServerRpc
        // on to the host and run it there.
        if (NetworkManager.Singleton.IsServer) KillEnemyClientRpc(destroy);
    }

    public void KillEnemyClientRpc(bool destroy) => KillEnemy(destroy);
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public AllItemsList allItemsList;
    public int collidersAndRoomMaskAndDefault = 1 << 0 | 1 << 8; // the Default and Room layers
    public Collider shipInnerRoomBounds;
    public Transform elevatorTransform;

    void Awake() { Instance = this; }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    public readonly List<(Vector3 position, float range, float loudness)> noisesHeard = new List<(Vector3, float, float)>();

    void Awake() { Instance = this; }

    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10f, float noiseLoudness = 0.5f) =>
        noisesHeard.Add((noisePosition, noiseRange, noiseLoudness));
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }
    public readonly List<ScreenShakeType> shakes = new List<ScreenShakeType>();

    void Awake() { Instance = this; }

    public void ShakeCamera(ScreenShakeType shakeType) => shakes.Add(shakeType);
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;

    void Awake() { Instance = this; }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public bool isPlayerControlled, isPlayerDead;
        public int health = 100;
        public Camera gameplayCamera;
        public AudioSource movementAudio;
        public Vector3 externalForceAutoFade;
        public GrabbableObject currentlyHeldObjectServer;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;

        // Health falls by the damage and the player dies at 0.
        public void DamagePlayer(int damageNumber)
        {
            // Only the damage amount is taken, and the stub sets isPlayerDead directly; the game's
            // DamagePlayer takes further options and ends the player through KillPlayer.
            health = Mathf.Max(0, health - damageNumber);
            if (health == 0) isPlayerDead = true;
        }

        public void DespawnHeldObject()
        {
            Destroy(currentlyHeldObjectServer.gameObject);
            currentlyHeldObjectServer = ItemSlots[currentItemSlot] = null;
        }

        public void DestroyItemInSlotAndSync(int itemSlot)
        {
            Destroy(ItemSlots[itemSlot].gameObject);
            ItemSlots[itemSlot] = null;
        }
    }
}
