// The host's part in one run: the loader loads the plug-in, the game registers its prefabs and
// spawns a steam boat, and a player loads coal at the boiler and steams off from the helm.
using System;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using SteamBoatMod;
using UnityEngine;

Host.Start<SteamBoatMod.SteamBoatMod>();
Console.WriteLine("SteamBoat prefab registered: " + (PrefabManager.Instance.GetPrefab("SteamBoat") != null));
foreach (CustomPiece piece in PieceManager.Instance.GetPieces("Hammer"))
{
    Console.WriteLine("Hammer piece " + piece.Prefab.name + ": " + piece.Config.Name + ", category " + piece.Config.Category +
        ", needs " + string.Join(", ", piece.Config.Requirements.Select(r => r.Amount + " " + r.Item)));
}

GameObject boat = Host.Spawn("SteamBoat");
SteamEngine engine = boat.GetComponent<SteamEngine>();
SteamEngineInteractable boiler = boat.transform.Find("SteamBoilerInteract").GetComponent<SteamEngineInteractable>();
ItemDrop.ItemData coal = Host.Item("Coal", 3);
Player player = Host.SpawnPlayer(Host.Item("Wood", 10), coal);
Console.WriteLine("Hover:\n" + boiler.GetHoverText());
boiler.Interact(player, false, false);
boiler.Interact(player, false, false);
Console.WriteLine("Fuel: " + engine.GetFuel() + ", coal left: " + coal.m_stack);

Host.TakeHelm(boat, player);
Host.Frame(boat, 0f, KeyCode.W);
Host.Frame(boat, 0f, KeyCode.W);
for (int frame = 0; frame < 12; frame++)
{
    Host.Frame(boat, 0.5f);
}
Console.WriteLine("Throttle: " + engine.GetThrottleText() + ", fuel: " + engine.GetFuel() +
    ", velocity: " + boat.GetComponent<Rigidbody>().velocity);
Host.Frame(boat, 0f, KeyCode.Space);
Console.WriteLine("Throttle: " + engine.GetThrottleText());
