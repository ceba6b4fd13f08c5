// Stand-in for Jotunn, the mod library: registries for cloned prefabs and for hammer pieces,
// and the event that tells mods the game's own prefabs are registered.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public RequirementConfig[] Requirements { get; set; }
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public bool Recover { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomPrefab
    {
        public CustomPrefab(GameObject prefab, bool fixReference)
        {
            Prefab = prefab;
        }

        public GameObject Prefab { get; }
    }

    public class CustomPiece
    {
        public CustomPiece(GameObject prefab, bool fixReference, PieceConfig config)
        {
            Prefab = prefab;
            Config = config;
        }

        public GameObject Prefab { get; }
        public PieceConfig Config { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();

        public static PrefabManager Instance { get; private set; } = new PrefabManager();

        public static event Action OnPrefabsRegistered;

        public GameObject GetPrefab(string name)
        {
            return m_prefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;
        }

        /// <summary>A copy of the registered base prefab under the new name; null when the base is missing.</summary>
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject source = GetPrefab(baseName);
            if (source == null) return null;

            GameObject clone = UnityEngine.Object.Instantiate(source);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(CustomPrefab customPrefab)
        {
            m_prefabs[customPrefab.Prefab.name] = customPrefab.Prefab;
        }

        internal static void RaisePrefabsRegistered() => OnPrefabsRegistered?.Invoke();

        internal static void Reset()
        {
            Instance = new PrefabManager();
            OnPrefabsRegistered = null;
        }
    }

    public class PieceManager
    {
        private readonly Dictionary<string, List<CustomPiece>> m_tables = new Dictionary<string, List<CustomPiece>>();

        public static PieceManager Instance { get; private set; } = new PieceManager();

        /// <summary>Puts the piece in the piece table that its config names.</summary>
        public void AddPiece(CustomPiece customPiece)
        {
            GetPieces(customPiece.Config.PieceTable).Add(customPiece);
        }

        /// <summary>The pieces in the named table (the host's view of a piece table).</summary>
        public List<CustomPiece> GetPieces(string pieceTable)
        {
            if (!m_tables.TryGetValue(pieceTable, out List<CustomPiece> pieces))
            {
                m_tables[pieceTable] = pieces = new List<CustomPiece>();
            }
            return pieces;
        }

        internal static void Reset() => Instance = new PieceManager();
    }
}
