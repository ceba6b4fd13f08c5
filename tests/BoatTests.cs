/*
 * xUnit makes a new instance for each test, so the constructor's Host.Start clears both
 * registries, reloads the plug-in and raises the prefab event before a fresh boat is spawned from
 * the registered SteamBoat prefab. Tests drive the engine in two ways: through the boiler's
 * Interact, or through Host.Frame, which sets Time.deltaTime and the pressed keys and then sends
 * Update to the boat's behaviours. Key presses only count once Host.TakeHelm has written the
 * player's ID under "user" in the boat's ZDO.
 */
using SteamBoatMod;
using UnityEngine;
using Xunit;

/// <summary>The boiler, throttle and steam drive of a boat spawned from the registered prefab.</summary>
public class BoatTests
{
    private readonly GameObject m_boat;
    private readonly SteamEngine m_engine;
    private readonly SteamEngineInteractable m_boiler;
    /// <summary>
    /// The coal stack is kept in a field so tests can read its m_stack after the boiler takes from
    /// it. The wood stack comes first in the inventory, so the boiler has to search past it.
    /// </summary>
    private readonly ItemDrop.ItemData m_coal = Host.Item("Coal", 3);
    private readonly Player m_player;

    public BoatTests()
    {
        Host.Start<SteamBoatMod.SteamBoatMod>();
        m_boat = Host.Spawn("SteamBoat");
        m_engine = m_boat.GetComponent<SteamEngine>();
        m_boiler = m_boat.transform.Find("SteamBoilerInteract").GetComponent<SteamEngineInteractable>();
        m_player = Host.SpawnPlayer(Host.Item("Wood", 5), m_coal);
    }

    /// <summary>
    /// The Rigidbody was copied from the Karve along with the rest of the hierarchy, so each
    /// spawned boat moves on its own body.
    /// </summary>
    private Vector3 Velocity => m_boat.GetComponent<Rigidbody>().velocity;

    [Fact]
    public void BoilerShowsItsStateAndEachPressLoadsOneCoalAsTwentyFuel()
    {
        // The boat's ZNetView made a new, empty ZDO when Instantiate called its Awake, so fuel and
        // gear start from their defaults.
        Assert.Equal("Dampkedel\nKul: 0/100\nGear: Stop\n[<color=yellow><b>E</b></color>] Tilføj kul", m_boiler.GetHoverText());

        Assert.True(m_boiler.Interact(m_player, false, false));

        Assert.Equal(20f, m_engine.GetFuel());
        Assert.Equal(2, m_coal.m_stack);
        Assert.Contains("Kul: 20/100", m_boiler.GetHoverText());
    }

    [Fact]
    public void BoilerFillsToHundredAtMostAndTakesNoCoalWhenFull()
    {
        m_engine.SetFuel(90f);
        // 90 plus the 20 that one coal gives is 110, which is capped at 100; this press still
        // takes a coal, leaving 2.
        Assert.True(m_boiler.Interact(m_player, false, false));
        Assert.Equal(100f, m_engine.GetFuel());

        // With the boiler full, the press returns false and takes no coal, so the stack stays at
        // 2.
        Assert.False(m_boiler.Interact(m_player, false, false));
        Assert.Equal(2, m_coal.m_stack);
        Assert.Equal("Dampbåden er allerede fuld af kul.", m_player.m_lastMessage);
    }

    [Fact]
    public void BoilerIgnoresHeldPressesAndNeedsCoalFoundByPrefabOrItemName()
    {
        // A held press (hold true) is refused before any coal is taken.
        Assert.False(m_boiler.Interact(m_player, true, false));
        Assert.Equal(3, m_coal.m_stack);

        // Removing all three brings the stack to 0, so RemoveItem drops the coal from the
        // inventory.
        m_player.GetInventory().RemoveItem(m_coal, 3);
        Assert.False(m_boiler.Interact(m_player, false, false));
        Assert.Equal("Du skal have kul i dit inventar.", m_player.m_lastMessage);

        // This item has no drop prefab at all, so only its shared name can identify it as coal.
        ItemDrop.ItemData kul = new ItemDrop.ItemData { m_stack = 1 };
        kul.m_shared.m_name = "KUL";
        m_player.GetInventory().GetAllItems().Add(kul);
        Assert.True(m_boiler.Interact(m_player, false, false));
        // Its stack of 1 falls to 0, so the inventory drops the item.
        Assert.DoesNotContain(kul, m_player.GetInventory().GetAllItems());
    }

    [Fact]
    public void AtTheHelmWRaisesTheThrottle()
    {
        m_engine.SetFuel(100f);
        Host.TakeHelm(m_boat, m_player);

        Host.Frame(m_boat, 0f, KeyCode.W);

        Assert.Equal(1, m_engine.GetThrottle());
        Assert.Equal("Dampmotor: Frem 1/4", m_player.m_lastMessage);
    }

    [Fact]
    public void ThrottleStopsAtFourAndMinusTwoSpaceStopsAndNoPilotMeansNoInput()
    {
        m_engine.SetFuel(100f);
        // No one has taken the helm yet, so W leaves the throttle at 0.
        Host.Frame(m_boat, 0f, KeyCode.W);
        Assert.Equal(0, m_engine.GetThrottle());

        Host.TakeHelm(m_boat, m_player);
        for (int i = 0; i < 5; i++) Host.Frame(m_boat, 0f, KeyCode.W);
        Assert.Equal(4, m_engine.GetThrottle());
        Assert.Equal("Dampmotor: Frem 4/4", m_player.m_lastMessage);

        // Six S presses would take 4 down to -2; the seventh shows that -2 is the floor.
        for (int i = 0; i < 7; i++) Host.Frame(m_boat, 0f, KeyCode.S);
        Assert.Equal(-2, m_engine.GetThrottle());
        Assert.Equal("Dampmotor: Bak 2/2", m_player.m_lastMessage);

        Host.Frame(m_boat, 0f, KeyCode.Space);
        Assert.Equal(0, m_engine.GetThrottle());
        Assert.Equal("Dampmotor stoppet.", m_player.m_lastMessage);
    }

    [Fact]
    public void FullThrottlePushesAlongTheHullAndBurnsOneFuelEachTwoSeconds()
    {
        // The hull is turned a quarter round, so its forward axis is +x.
        m_boat.transform.localRotation = new Quaternion(0f, 0.70710677f, 0f, 0.70710677f);
        m_engine.SetFuel(100f);
        m_engine.SetThrottle(4);

        Host.Frame(m_boat, 1f);
        Assert.Equal(100f, m_engine.GetFuel());
        Host.Frame(m_boat, 1f);

        Assert.Equal(99f, m_engine.GetFuel());
        // Two one-second frames give a speed of 8, which is 4 per second at gear 4.
        Assert.Equal(8f, Velocity.x, 4);
        Assert.Equal(0f, Velocity.z, 4);
    }

    [Fact]
    public void ThrustOverOneSecondIsTheSameAtAnyFrameRate()
    {
        m_engine.SetFuel(100f);
        m_engine.SetThrottle(4);

        // Ten 0.1 s frames add 4 and a hundred 0.01 s frames add another 4, so thrust is scaled by
        // deltaTime.
        for (int i = 0; i < 10; i++) Host.Frame(m_boat, 0.1f);
        Assert.Equal(4f, Velocity.z, 4);
        for (int i = 0; i < 100; i++) Host.Frame(m_boat, 0.01f);

        Assert.Equal(8f, Velocity.z, 4);
    }

    [Fact]
    public void ReverseHasHalfTheForceBackwardsAndBurnsAsForward()
    {
        m_engine.SetFuel(100f);
        m_engine.SetThrottle(-2);

        for (int i = 0; i < 4; i++) Host.Frame(m_boat, 1f);
        Assert.Equal(100f, m_engine.GetFuel());
        Host.Frame(m_boat, 1f);

        Assert.Equal(99f, m_engine.GetFuel());
        // Five seconds at gear -2 give -5, which is 0.5 per gear per second, against 1 per gear
        // going forward.
        Assert.Equal(-5f, Velocity.z, 4);
    }

    [Fact]
    public void LastFuelBurnedStopsTheEngineAndAnEmptyBoilerGivesNoThrust()
    {
        Host.TakeHelm(m_boat, m_player);
        m_engine.SetFuel(1f);
        m_engine.SetThrottle(4);
        Host.Frame(m_boat, 2f);
        Assert.Equal(0, m_engine.GetThrottle());
        Assert.Equal("Dampmotoren stoppede. Ikke mere kul.", m_player.m_lastMessage);

        // The 2 s frame added its thrust before the fuel ran out, so the speed is zeroed first;
        // the next frame's thrust can then be seen apart from it.
        m_boat.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Host.Frame(m_boat, 1f, KeyCode.W);

        Assert.Equal(0f, Velocity.z);
        Assert.Equal(0, m_engine.GetThrottle());
        Assert.Equal("Dampmotoren løb tør for kul.", m_player.m_lastMessage);
    }
}
