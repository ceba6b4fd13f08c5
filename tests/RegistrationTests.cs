using System;
using System.IO;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using SteamBoatMod;
using UnityEngine;
using Xunit;

// The stand-ins keep the engine's global state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RegistrationTests
{
    [Fact]
    public void PrefabEventRegistersSteamBoatAndHammerPieceClonedFromKarve()
    {
        GameObject plugin = Host.Start<SteamBoatMod.SteamBoatMod>();

        GameObject boat = PrefabManager.Instance.GetPrefab("SteamBoat");
        CustomPiece piece = Assert.Single(PieceManager.Instance.GetPieces("Hammer"));
        // The boat prefab and the piece are separate clones, and only the piece carries a Piece
        // component.
        Assert.Null(boat.GetComponent<Piece>());
        Assert.NotNull(piece.Prefab.GetComponent<Piece>());
        Assert.Equal("SteamBoat_Piece", piece.Prefab.name);
        foreach (GameObject prefab in new[] { boat, piece.Prefab })
        {
            Assert.Equal(0f, prefab.GetComponent<Ship>().m_sailForceFactor);
            Assert.NotNull(prefab.GetComponent<SteamEngine>());
            Transform boiler = prefab.transform.Find("SteamBoilerInteract");
            Assert.Equal((0f, 1.1f, -1.2f), (boiler.localPosition.x, boiler.localPosition.y, boiler.localPosition.z));
            Assert.Equal(1.2f, boiler.GetComponent<BoxCollider>().size.x);
            Assert.NotNull(boiler.GetComponent<SteamEngineInteractable>());
        }

        Assert.Equal(("Dampbåd", "Hammer", "Misc"), (piece.Config.Name, piece.Config.PieceTable, piece.Config.Category));
        Assert.Equal(new[] { "30 FineWood True", "80 BronzeNails True", "10 DeerHide True", "20 Resin True" },
            piece.Config.Requirements.Select(r => r.Amount + " " + r.Item + " " + r.Recover));

        // Once destroyed, the plug-in no longer answers the event.
        plugin.SendMessage("OnDestroy");
        // Host.Start has already raised the event once, so a plug-in that still listened here
        // would put a second piece in the table.
        Host.RaisePrefabsRegistered();
        Assert.Single(PieceManager.Instance.GetPieces("Hammer"));
    }

    [Fact]
    public void WithoutKarveAnErrorIsLoggedAndNothingRegistered()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Host.Start<SteamBoatMod.SteamBoatMod>(withKarve: false);
        }
        finally
        {
            // Restored in finally, so a start that throws cannot leave later output going to the
            // capture.
            Console.SetOut(console);
        }

        // The logger's source name comes from the plug-in's BepInPlugin attribute.
        Assert.Contains("[Error  :Steam Boat Mod] [SteamBoatMod] Kunne ikke finde source prefab: Karve", log.ToString());
        Assert.Null(PrefabManager.Instance.GetPrefab("SteamBoat"));
        // GetPieces makes an empty table when asked for one that is missing, so the check is for
        // empty rather than null.
        Assert.Empty(PieceManager.Instance.GetPieces("Hammer"));
    }
}
