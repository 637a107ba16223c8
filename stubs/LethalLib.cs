// Stand-in for LethalLib: network prefabs, and the store that registered items are sold from by the host.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        // An inactive prefab with a NetworkObject, for Object.Instantiate to copy.
        public static GameObject CreateNetworkPrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            prefab.AddComponent<NetworkObject>();
            return prefab;
        }
    }

    public static class Items
    {
        public static readonly List<(Item item, int price)> shopItems = new List<(Item, int)>();

        public static void RegisterShopItem(Item shopItem, TerminalNode buyNode1, TerminalNode buyNode2,
            TerminalNode itemInfo, int price) => shopItems.Add((shopItem, price));
    }
}
