// Stand-in for Unity Netcode for GameObjects: one machine, host or client, with no transport. Spawning
// marks an object as live on the network; despawning destroys it.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }

        void Awake() { Singleton = this; }

        public bool StartHost() => IsServer = true;
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public bool AutoObjectParentSync { get; set; } = true;
        public bool DontDestroyWithOwner { get; set; }
        public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false) => IsSpawned = true;

        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
    }
}
