/*
 * Adds a coal-fired steam boat as a modded ship. When the prefab registry is ready, two clones of
 * the Karve ship prefab are built: a spawnable one and a hammer-buildable piece. Both get sail
 * force removed, a SteamEngine, and a boiler child object whose SteamEngineInteractable lets a
 * player load coal. SteamEngine keeps throttle and fuel in the boat's networked ZDO, so every
 * client reads the same values. Only the owning client reads keys, applies thrust and burns fuel.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SteamBoatMod
{
    /// <summary>
    /// Registration runs only after BepInEx has loaded Jotunn, because the dependency attribute
    /// names Jotunn's GUID.
    /// </summary>
    [BepInPlugin("com.talvotor.steamboat", "Steam Boat Mod", "1.0.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class SteamBoatMod : BaseUnityPlugin
    {
        /// <summary>
        /// The two clones need distinct names so that they can exist side by side in the prefab
        /// registry.
        /// </summary>
        private const string SpawnPrefabName = "SteamBoat";
        private const string PiecePrefabName = "SteamBoat_Piece";
        private const string SourcePrefabName = "Karve";

        private void Awake()
        {
            // Cloning waits for this event, because the source ship prefab has to be registered
            // before it can be looked up.
            PrefabManager.OnPrefabsRegistered += RegisterSteamBoatPrefab;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the event from calling back into a destroyed plugin.
            PrefabManager.OnPrefabsRegistered -= RegisterSteamBoatPrefab;
        }

        /// <summary>
        /// Checks first that the source ship exists, so a missing prefab is logged once and neither
        /// clone is attempted. The try/catch logs any exception rather than letting it escape into
        /// the event.
        /// </summary>
        private void RegisterSteamBoatPrefab()
        {
            try
            {
                Logger.LogInfo("[SteamBoatMod] Registrering starter...");

                GameObject source = PrefabManager.Instance.GetPrefab(SourcePrefabName);
                if (source == null)
                {
                    Logger.LogError("[SteamBoatMod] Kunne ikke finde source prefab: Karve");
                    return;
                }

                RegisterSpawnPrefab();
                RegisterHammerPiece();

                Logger.LogInfo("[SteamBoatMod] Dampbåd registreret færdig.");
            }
            catch (Exception ex)
            {
                Logger.LogError("[SteamBoatMod] Fejl under registrering: " + ex);
            }
        }

        private void RegisterSpawnPrefab()
        {
            GameObject boat = PrefabManager.Instance.CreateClonedPrefab(SpawnPrefabName, SourcePrefabName);
            if (boat == null)
            {
                Logger.LogError("[SteamBoatMod] Kunne ikke oprette spawn-prefab.");
                return;
            }

            // The boat is set up before it is added, so the registered prefab already carries the
            // engine and the boiler.
            SetupBoat(boat, false);

            PrefabManager.Instance.AddPrefab(new CustomPrefab(boat, true));
            Logger.LogInfo("[SteamBoatMod] Spawn-prefab registreret: SteamBoat");
        }

        private void RegisterHammerPiece()
        {
            GameObject pieceBoat = PrefabManager.Instance.CreateClonedPrefab(PiecePrefabName, SourcePrefabName);
            if (pieceBoat == null)
            {
                Logger.LogError("[SteamBoatMod] Kunne ikke oprette hammer-piece prefab.");
                return;
            }

            // Unlike the spawn clone, this clone gets a Piece component so that the hammer can
            // place it.
            SetupBoat(pieceBoat, true);

            PieceConfig config = new PieceConfig
            {
                Name = "Dampbåd",
                Description = "En kuldrevet dampbåd, der sejler uafhængigt af vinden.",
                PieceTable = "Hammer",
                Category = "Misc",
                Requirements = new[]
                {
                    new RequirementConfig { Item = "FineWood", Amount = 30, Recover = true },
                    new RequirementConfig { Item = "BronzeNails", Amount = 80, Recover = true },
                    new RequirementConfig { Item = "DeerHide", Amount = 10, Recover = true },
                    new RequirementConfig { Item = "Resin", Amount = 20, Recover = true }
                }
            };

            PieceManager.Instance.AddPiece(new CustomPiece(pieceBoat, true, config));
            Logger.LogInfo("[SteamBoatMod] Hammer-piece registreret: SteamBoat_Piece");
        }

        /// <summary>
        /// Each step checks before it adds, so calling this twice on one object leaves a single
        /// engine and a single boiler.
        /// </summary>
        private void SetupBoat(GameObject boat, bool asPiece)
        {
            if (boat == null) return;

            Ship ship = boat.GetComponent<Ship>();
            if (ship != null)
            {
                // A zero sail force factor means wind gives no push, so all thrust comes from
                // SteamEngine.
                ship.m_sailForceFactor = 0f;
            }

            if (asPiece && boat.GetComponent<Piece>() == null)
            {
                boat.AddComponent<Piece>();
            }

            if (boat.GetComponent<SteamEngine>() == null)
            {
                boat.AddComponent<SteamEngine>();
            }

            CreateSteamBoilerInteractPoint(boat);
        }

        /// <summary>
        /// The name lookup makes this idempotent: if the boat already has a child with this name,
        /// nothing is created.
        /// </summary>
        private void CreateSteamBoilerInteractPoint(GameObject boat)
        {
            Transform existing = boat.transform.Find("SteamBoilerInteract");
            if (existing != null)
            {
                return;
            }

            GameObject interactObject = new GameObject("SteamBoilerInteract");
            interactObject.transform.SetParent(boat.transform);

            // The box sits 1.1 units up and 1.2 units aft of the boat's origin, in the boat's
            // local space.
            interactObject.transform.localPosition = new Vector3(0f, 1.1f, -1.2f);
            interactObject.transform.localRotation = Quaternion.identity;
            interactObject.transform.localScale = Vector3.one;
            // The boiler takes the boat's layer, so it lands in the same collision and raycast
            // layers as the hull.
            interactObject.layer = boat.layer;

            BoxCollider collider = interactObject.AddComponent<BoxCollider>();
            collider.size = new Vector3(1.2f, 1.2f, 1.2f);
            collider.center = Vector3.zero;
            // A solid, non-trigger collider gives the boiler a body that can be hovered and
            // interacted with.
            collider.isTrigger = false;

            interactObject.AddComponent<SteamEngineInteractable>();
        }
    }

    /// <summary>
    /// Engine state lives in the ZDO under the keys "steam_throttle" and "fuel". Only m_fuelTimer
    /// is local to this instance.
    /// </summary>
    public class SteamEngine : MonoBehaviour
    {
        public float m_maxFuel = 100f;
        public float m_engineForce = 1f;

        private Ship m_ship;
        private ZNetView m_nview;
        private Rigidbody m_rigidbody;
        /// <summary>
        /// Counts the seconds since the last unit of fuel was burned. It is local and not synced,
        /// so a new owner starts counting from zero.
        /// </summary>
        private float m_fuelTimer = 0f;

        /// <summary>
        /// Throttle is an integer gear: -2 and -1 are reverse, 0 is stop, and 1 to 4 are forward.
        /// </summary>
        private const int MinThrottle = -2;
        private const int MaxThrottle = 4;

        private void Awake()
        {
            m_ship = GetComponent<Ship>();
            m_nview = GetComponent<ZNetView>();
            m_rigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// The owner guard ensures that only one client drives the boat, so force is never applied
        /// twice over the network. Fuel is checked before thrust, so an empty boiler drops the
        /// throttle to stop without moving the boat.
        /// </summary>
        private void Update()
        {
            if (m_nview == null || !m_nview.IsValid()) return;
            if (!m_nview.IsOwner()) return;
            if (m_ship == null || m_rigidbody == null) return;

            HandleThrottleInput();

            int throttle = GetThrottle();
            if (throttle == 0) return;

            if (GetFuel() <= 0f)
            {
                SetThrottle(0);
                MessagePilot("Dampmotoren løb tør for kul.");
                return;
            }

            ApplyEngineForce(throttle);
            BurnFuel(throttle);
        }

        private void HandleThrottleInput()
        {
            // Keys are read only while the ZDO reports a user or pilot.
            if (!HasPilot()) return;

            if (Input.GetKeyDown(KeyCode.W))
            {
                // The increment is clamped by SetThrottle: at gear 4, pressing W gives 5, which is
                // stored as 4.
                SetThrottle(GetThrottle() + 1);
                MessagePilot("Dampmotor: " + GetThrottleText());
            }

            if (Input.GetKeyDown(KeyCode.S))
            {
                SetThrottle(GetThrottle() - 1);
                MessagePilot("Dampmotor: " + GetThrottleText());
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                SetThrottle(0);
                MessagePilot("Dampmotor stoppet.");
            }
        }

        /// <summary>
        /// Worked example: at throttle -2, direction is -1, strength is 2 and the reverse factor is
        /// 0.5, giving -1 × m_engineForce along forward. At throttle 4 the result is 4 ×
        /// m_engineForce.
        /// </summary>
        private void ApplyEngineForce(int throttle)
        {
            float direction = throttle > 0 ? 1f : -1f;
            float strength = Mathf.Abs(throttle);

            // Bak giver mindre kraft end frem.
            float reverseFactor = throttle < 0 ? 0.5f : 1f;

            Vector3 force = transform.forward * direction * strength * m_engineForce * reverseFactor;
            // A velocity change ignores the rigidbody's mass, so the thrust does not depend on how
            // heavy the hull is, and scaled by the frame time it does not depend on the frame rate.
            m_rigidbody.AddForce(force * Time.deltaTime, ForceMode.VelocityChange);
        }

        /// <summary>
        /// One unit of fuel is burned each time the timer passes the interval, and the timer then
        /// restarts from zero. Any time beyond the interval is dropped.
        /// </summary>
        private void BurnFuel(int throttle)
        {
            float interval = GetBurnInterval(throttle);
            m_fuelTimer += Time.deltaTime;

            if (m_fuelTimer < interval) return;

            m_fuelTimer = 0f;

            SetFuel(GetFuel() - 1f);

            MessagePilot("Dampmotor brugte 1 kul. Kul tilbage: " + Mathf.CeilToInt(GetFuel()) + "/" + m_maxFuel);

            if (GetFuel() <= 0f)
            {
                SetThrottle(0);
                MessagePilot("Dampmotoren stoppede. Ikke mere kul.");
            }
        }

        /// <summary>
        /// Higher gears burn faster. One coal adds 20 fuel, which lasts 160 seconds at gear 1 and
        /// 40 seconds at gear 4. Reverse gears use their absolute value.
        /// </summary>
        private float GetBurnInterval(int throttle)
        {
            switch (Mathf.Abs(throttle))
            {
                case 1: return 8f;
                case 2: return 5f;
                case 3: return 3f;
                case 4: return 2f;
                // The default case is reached only for throttle 0, which Update never passes in.
                default: return 8f;
            }
        }

        private bool HasPilot()
        {
            if (m_nview == null || !m_nview.IsValid()) return false;

            ZDO zdo = m_nview.GetZDO();
            long userId = zdo.GetLong("user", 0L);
            long pilot = zdo.GetLong("pilot", 0L);

            // A nonzero value in either ZDO key counts as having a pilot.
            return userId != 0L || pilot != 0L;
        }

        /// <summary>
        /// The message goes to the local player whenever HasPilot is true. It does not check that
        /// this player is the one steering.
        /// </summary>
        private void MessagePilot(string message)
        {
            Player player = Player.m_localPlayer;
            if (player != null && HasPilot())
            {
                player.Message(MessageHud.MessageType.Center, message);
            }
        }

        public int GetThrottle()
        {
            if (m_nview == null || !m_nview.IsValid()) return 0;
            return m_nview.GetZDO().GetInt("steam_throttle", 0);
        }

        public void SetThrottle(int throttle)
        {
            if (m_nview == null || !m_nview.IsValid()) return;

            // Clamping here holds every writer, including key input, to the range -2 to 4.
            throttle = Mathf.Clamp(throttle, MinThrottle, MaxThrottle);
            m_nview.GetZDO().Set("steam_throttle", throttle);
        }

        public string GetThrottleText()
        {
            int throttle = GetThrottle();
            if (throttle == 0) return "Stop";
            if (throttle > 0) return "Frem " + throttle + "/" + MaxThrottle;
            return "Bak " + Mathf.Abs(throttle) + "/" + Mathf.Abs(MinThrottle);
        }

        public float GetFuel()
        {
            if (m_nview == null || !m_nview.IsValid()) return 0f;
            return m_nview.GetZDO().GetFloat("fuel", 0f);
        }

        public void SetFuel(float fuel)
        {
            if (m_nview == null || !m_nview.IsValid()) return;

            // Fuel is clamped to 0..m_maxFuel, so overfilling is capped. At 90 fuel, adding 20
            // stores 100.
            m_nview.GetZDO().Set("fuel", Mathf.Clamp(fuel, 0f, m_maxFuel));
        }

        /// <summary>
        /// Returns true only when a coal was removed and fuel was added. A full boiler or a player
        /// without coal leaves the inventory unchanged.
        /// </summary>
        public bool AddCoal(Player player)
        {
            if (player == null) return false;

            if (GetFuel() >= m_maxFuel)
            {
                player.Message(MessageHud.MessageType.Center, "Dampbåden er allerede fuld af kul.");
                return false;
            }

            ItemDrop.ItemData coal = FindCoal(player);
            if (coal == null)
            {
                player.Message(MessageHud.MessageType.Center, "Du skal have kul i dit inventar.");
                return false;
            }

            // Exactly one coal is taken per interaction, even if the clamp in SetFuel then
            // discards part of its 20 fuel.
            player.GetInventory().RemoveItem(coal, 1);

            // Én kul giver 20 fuel.
            SetFuel(GetFuel() + 20f);

            player.Message(MessageHud.MessageType.Center, "Dampbåd fyldt: " + Mathf.CeilToInt(GetFuel()) + "/" + m_maxFuel + " kul");
            return true;
        }

        /// <summary>
        /// Returns the first item in inventory order that matches. A match is either a drop prefab
        /// named "Coal" or a shared name equal to "$item_coal", "Coal" or "Kul", all compared
        /// case-insensitively. Returns null when nothing matches.
        /// </summary>
        private ItemDrop.ItemData FindCoal(Player player)
        {
            List<ItemDrop.ItemData> items = player.GetInventory().GetAllItems();

            foreach (ItemDrop.ItemData item in items)
            {
                // Entries without shared data are skipped, because the name check below reads
                // m_shared.
                if (item == null || item.m_shared == null) continue;

                if (item.m_dropPrefab != null)
                {
                    string prefabName = item.m_dropPrefab.name;
                    if (string.Equals(prefabName, "Coal", StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }

                string rawName = item.m_shared.m_name;
                if (string.Equals(rawName, "$item_coal", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(rawName, "Coal", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(rawName, "Kul", StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }
    }

    public class SteamEngineInteractable : MonoBehaviour, Hoverable, Interactable
    {
        private SteamEngine m_engine;

        private void Awake()
        {
            // The engine is looked up on the parent boat, because this component lives on the
            // boiler child.
            m_engine = GetComponentInParent<SteamEngine>();
        }

        public string GetHoverText()
        {
            // Without an engine, the hover text is empty.
            if (m_engine == null) return "";

            return "Dampkedel\nKul: " + Mathf.CeilToInt(m_engine.GetFuel()) + "/" + m_engine.m_maxFuel +
                   "\nGear: " + m_engine.GetThrottleText() +
                   "\n[<color=yellow><b>E</b></color>] Tilføj kul";
        }

        public string GetHoverName()
        {
            return "Dampkedel";
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Hold-interactions are refused, so keeping the key held does not load coal
            // repeatedly. The alt flag is ignored.
            if (hold) return false;

            Player player = user as Player;
            // Only a Player has the inventory and messages that AddCoal needs, so other Humanoids
            // are refused.
            if (player == null || m_engine == null) return false;

            return m_engine.AddCoal(player);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // Using an item on the boiler is never accepted, so coal can only be loaded through
            // Interact.
            return false;
        }
    }
}
