/*
 * Tests the game scripts by driving a scripted scene with short text commands and then checking
 * the ships, the HUD and the engine's object list. SceneCommands builds each scene with its output
 * discarded and runs command lines strictly in order, so each test reads as a script whose later
 * steps build on earlier ones. The engine's static state, such as its object list and the loaded
 * scene name, is shared by all tests. For that reason the assembly runs one test at a time.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using TALRARIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Helpers that turn command lines into calls on a Scene, so a whole scenario fits in one
/// expression.
/// </summary>
public static class SceneCommands
{
    /// <summary>
    /// Output goes to TextWriter.Null, so anything the commands print is dropped and only state is
    /// checked.
    /// </summary>
    public static Scene NewScene(params string[] lines)
    {
        return new Scene(TextWriter.Null).Play(lines);
    }

    /// <summary>
    /// Runs lines in the given order and ignores the bool that Run returns, so a game that has
    /// ended does not stop the rest of the script. It returns the same scene so further Play calls
    /// can chain.
    /// </summary>
    public static Scene Play(this Scene scene, params string[] lines)
    {
        foreach (string line in lines)
        {
            scene.Run(line);
        }
        return scene;
    }

    /// <summary>
    /// Matches names exactly, so spawned copies must be counted under their full name, such as
    /// "Explosion(Clone)".
    /// </summary>
    public static int Count(string name)
    {
        return Engine.objects.Count(go => go.name == name);
    }
}

// Flying, leaving and boarding a ship.
public class FlightTests
{
    [Fact]
    public void MoveAndTurnAreCappedWhileSoundFollowsSpeed()
    {
        // Two steps of full thrust give a speed of 2. At that speed the expected sound is volume
        // 0.28 and pitch 2.
        Scene scene = SceneCommands.NewScene("move 1 0", "step 2");
        Rigidbody2D body = scene.hope.rigidbody2D;
        AudioSource sound = scene.hope.GetComponent<AudioSource>();
        Assert.Equal(2f, body.velocity.x, 3);
        Assert.Equal(0.28f, sound.volume, 3);
        Assert.Equal(2f, sound.pitch, 3);

        // Forty more steps reach the caps of speed 5 and spin -60. The two checkpoints fit volume
        // = 0.14 × speed and pitch = 1 + speed / 2, for example 0.7 and 3.5 at speed 5.
        scene.Play("turn 1", "step 40");
        Assert.Equal(5f, body.velocity.magnitude, 3);
        Assert.Equal(-60f, body.angularVelocity, 3);
        Assert.Equal(0.7f, sound.volume, 3);
        Assert.Equal(3.5f, sound.pitch, 3);
        Assert.True(scene.hope.transform.position.x > 3f);
    }

    [Fact]
    public void ActionLeavesASlowShipOnlyAndStopsIt()
    {
        // After five steps the ship is too fast, so action leaves the player in control.
        Scene scene = SceneCommands.NewScene("move 1 0", "step 5", "action", "step 1");
        Assert.True(scene.hope.HasPlayerControll());

        // Reverse thrust for four steps and zero input slow the ship enough for action to take the
        // player out.
        scene.Play("move -1 0", "step 4", "move 0 0", "action", "step 1");
        Assert.False(scene.hope.HasPlayerControll());
        Assert.Null(scene.player.transform.parent);
        Assert.Equal(0f, scene.hope.rigidbody2D.velocity.magnitude);
        // Once the player is out, the oxygen line is expected to stay unchanged for 50 steps.
        string oxygen = scene.hud.shipOxygenText.text;
        scene.Play("step 50");
        Assert.Equal(oxygen, scene.hud.shipOxygenText.text);
    }

    [Fact]
    public void BoardingSwitchesTheShipOnAndTheHudFollowsIt()
    {
        // The player must first leave the ship with action before board can put them into the
        // second ship.
        Scene scene = SceneCommands.NewScene("action", "step 1", "board", "step 1");
        Assert.Equal(scene.second.transform, scene.player.transform.parent);
        Assert.True(scene.second.switchedOn);
        Assert.All(scene.second.GetComponentsInChildren<ShipModule>(), module => Assert.True(module.IsSwitchedOn()));
        Assert.Equal(scene.second.shipName, scene.hud.shipNameText.text);
    }
}

// Ship modules and docking.
public class DockingTests
{
    [Fact]
    public void AShipWithNoNameGetsOneAndOwnsTheModulesPresentAtAwake()
    {
        // The second ship starts with an empty name and has one after its first step, while the
        // preset name is kept.
        Scene scene = SceneCommands.NewScene();
        Assert.Equal(string.Empty, scene.second.shipName);
        scene.Play("step 1");
        Assert.NotEqual(string.Empty, scene.second.shipName);
        Assert.Equal("A.G. Hope", scene.hope.shipName);

        // The module is parented before ShipController is added, so it is counted when the
        // controller starts. With one module, maxFuel is 2.
        GameObject go = new GameObject("Ship");
        go.AddComponent<AudioSource>();
        new GameObject("Module").AddComponent<ShipModule>().transform.SetParent(go.transform);
        Assert.Equal(2, go.AddComponent<ShipController>().maxFuel);
    }

    [Fact]
    public void DockingNeedsAPoweredPartnerThenMergesTheShips()
    {
        // Touching an unpowered ship only shows the warning, and the following action takes the
        // player out instead of docking.
        Scene scene = SceneCommands.NewScene("touch");
        ShipController ship = scene.second;
        Assert.Equal("WARNING: SHIP POWERED OFF\nE.V.A. REQUIRED", scene.hud.infoMessageText.text);
        scene.Play("action", "step 1");
        Assert.Null(scene.player.transform.parent);

        // Boarding powers the second ship. Its module positions are recorded so they can be
        // compared after the merge.
        scene.Play("board");
        Vector3[] before = ship.GetComponentsInChildren<ShipModule>().Select(module => module.transform.position).ToArray();
        GameObject hopeObject = scene.hope.gameObject;
        // Docking merges into the ship the player is in, which takes the other ship's name. Crew,
        // fuel, O2 and food are expected to add up to 5, 4, 6 and 40. The other ship's GameObject
        // stays in memory but is inactive.
        scene.Play("action", "step 1");
        Assert.Equal("DOCKING SUCCESSFUL", scene.hud.infoMessageText.text);
        Assert.Equal("A.G. Hope", ship.shipName);
        Assert.Equal(5, ship.CrewCount);
        Assert.Equal(4, ship.Fuel);
        Assert.Equal(6f, ship.O2, 1);
        Assert.Equal(40f, ship.food, 3);
        Assert.True(scene.hope == null);
        Assert.False(hopeObject.activeSelf);

        // On one grid, at quarter turns, centred, and the ship's own modules stay where they were.
        ShipModule[] modules = ship.GetComponentsInChildren<ShipModule>();
        // Four modules one unit apart, centred on the ship. The loop below assumes the ship's own
        // modules come first in child order.
        Assert.Equal(new[] { -1.5, -0.5, 0.5, 1.5 }, modules.Select(module => Math.Round(module.transform.localPosition.x, 3)).Order());
        Assert.All(modules, module => Assert.Equal(0f, module.transform.localPosition.y, 3));
        Assert.All(modules, module => Assert.Equal(0f, module.transform.localRotation.eulerAngles.z, 3));
        for (int i = 0; i < before.Length; i++)
        {
            Assert.Equal(before[i].x, modules[i].transform.position.x, 3);
            Assert.Equal(before[i].y, modules[i].transform.position.y, 3);
        }
    }

    [Fact]
    public void ShipsPassingFasterAreNotDockedAndAfterPartingActionLeaves()
    {
        // A relative speed of 3 is too fast to dock, so action keeps control and each ship keeps
        // its two modules.
        Scene scene = SceneCommands.NewScene();
        scene.second.SwitchOn();
        scene.second.rigidbody2D.velocity = new Vector2(3f, 0f);
        scene.Play("touch", "action", "step 1");
        Assert.True(scene.hope.HasPlayerControll());
        Assert.Equal(2, scene.hope.GetComponentsInChildren<ShipModule>().Length);

        // After part, action leaves the ship and the second ship still exists.
        scene.Play("part", "action", "step 1");
        Assert.False(scene.hope.HasPlayerControll());
        Assert.True(scene.second != null);
    }

    [Fact]
    public void ABiggerPartnerGivesItsNameASmallerOneDoesNot()
    {
        // Both cases run in one test: one extra module at x 1.5 or -1.5 makes one ship larger.
        // Each merge then holds 2 + 2 + 1 = 5 modules.
        foreach (bool partnerIsBigger in new[] { true, false })
        {
            Scene scene = SceneCommands.NewScene("step 1");
            scene.AddModule(partnerIsBigger ? scene.second : scene.hope, partnerIsBigger ? 1.5f : -1.5f, 1);
            string partnerName = scene.second.shipName;
            scene.second.SwitchOn();
            scene.Play("touch", "action", "step 1");
            Assert.Equal(5, scene.hope.GetComponentsInChildren<ShipModule>().Length);
            Assert.Equal(partnerIsBigger ? partnerName : "A.G. Hope", scene.hope.shipName);
        }
    }
}

// What the player sees, life support and the ship's resources.
public class HudTests
{
    [Fact]
    public void TheHudShowsThePlayersShipEveryFrame()
    {
        // After 51 steps, about 0.1 oxygen has been used at 6 per minute, which shows as 2.90 of
        // 3.0.
        Scene scene = SceneCommands.NewScene("step 51");
        Assert.Equal("A.G. Hope", scene.hud.shipNameText.text);
        Assert.Equal("CREW 3", scene.hud.shipCrewText.text);
        Assert.Equal("FUEL 2", scene.hud.shipFuelText.text);
        Assert.Equal("O2 2.90/3.0 -6.0/min", scene.hud.shipOxygenText.text);
    }

    [Fact]
    public void OxygenIsUsedRefilledToTheMaximumAndItsShortageKillsTheCrew()
    {
        // With supply on, 400 steps refill 1 up to the maximum of 3, and the depletion rate then
        // reads 0.
        Scene scene = SceneCommands.NewScene();
        ShipController ship = scene.hope;
        ship.o2 = 1f;
        scene.Play("o2 on", "step 400");
        Assert.Equal(3f, ship.O2, 1);
        Assert.Equal(0f, ship.ComputeO2DepletionPerSecond());

        // With supply off, 50 steps use 0.1, taking 2 down to 1.9.
        ship.o2 = 2f;
        scene.Play("o2 off", "step 50");
        Assert.Equal(1.9f, ship.O2, 3);

        // Three steps empty 0.001 oxygen, which kills the whole crew and shows a red panel
        // message. The message clears within 100 steps.
        ship.o2 = 0.001f;
        scene.Play("step 3");
        Assert.Equal(0, ship.CrewCount);
        Assert.Equal(0, ship.GetComponentsInChildren<ShipModule>()[0].crewCount);
        Assert.Equal("O2 SHORTAGE\nAll A.G. Hope crew deceased", scene.panelText.text);
        Assert.Equal(Color.red, scene.panelText.color);
        scene.Play("step 100");
        Assert.Equal(string.Empty, scene.panelText.text);
    }

    [Fact]
    public void RefillsAreCappedCrewIsAllOrNothingAndFuelBurnsModuleByModule()
    {
        // Refills stop at the maximum: fuel 10 gives 4 and food 100 gives 40.
        Scene scene = SceneCommands.NewScene("fuel 10", "food 100");
        ShipController ship = scene.hope;
        Assert.Equal(4, ship.Fuel);
        Assert.Equal("FUEL 4", scene.hud.shipFuelText.text);
        Assert.Equal(40f, ship.food);

        // Adding 2 crew would exceed the room, so nothing is added. Adding 1 fits and takes the
        // crew to 4.
        scene.Play("crew 2");
        Assert.Equal(3, ship.CrewCount);
        scene.Play("crew 1");
        Assert.Equal(4, ship.CrewCount);

        scene.Play("burn 1");
        Assert.Equal(3, ship.Fuel);
        Assert.Equal(new[] { 0, 1 }, ship.GetComponentsInChildren<ShipModule>().Select(module => module.fuel));
    }

    [Fact]
    public void AnUntimedInfoMessageStaysUntilHidden()
    {
        // An untimed message survives 100 steps and is cleared only when the ships part.
        Scene scene = SceneCommands.NewScene("touch", "step 100");
        Assert.Equal("WARNING: SHIP POWERED OFF\nE.V.A. REQUIRED", scene.hud.infoMessageText.text);
        scene.Play("part");
        Assert.Equal(string.Empty, scene.hud.infoMessageText.text);
    }
}

// Collisions, damage and the end of a ship.
public class CollisionTests
{
    [Fact]
    public void AHitCostsACrewMemberOnceWithinTheInvulnerabilityWindow()
    {
        // The first 80 steps come before the hit. The asteroid hit costs one crew member (3 to 2),
        // shows a red message and spawns one explosion.
        Scene scene = SceneCommands.NewScene("step 80", "hit asteroid");
        Assert.Equal(2, scene.hope.CrewCount);
        Assert.Equal("SHIP DAMAGE\nA.G. Hope lost a crew member", scene.hud.infoMessageText.text);
        Assert.Equal(Color.red, scene.hud.infoMessageText.color);
        Assert.Equal(1, SceneCommands.Count("Explosion(Clone)"));
        // A planet hit one step later falls inside the invulnerability window and costs nothing.
        // By then the asteroid is gone.
        scene.Play("step 1", "hit planet");
        Assert.Equal(0, SceneCommands.Count("Asteroid"));
        Assert.Equal(2, scene.hope.CrewCount);

        // After 150 steps the message and the explosion are gone and a new hit costs crew again.
        // The planets are not removed.
        scene.Play("step 150");
        Assert.Equal(string.Empty, scene.hud.infoMessageText.text);
        Assert.Equal(0, SceneCommands.Count("Explosion(Clone)"));
        scene.Play("hit planet", "step 1");
        Assert.Equal(1, scene.hope.CrewCount);
        Assert.Equal(2, SceneCommands.Count("Planet"));
    }

    [Fact]
    public void ShipsHitEachOtherOnlyAboveTheContactTolerance()
    {
        // A contact of 10 costs each ship one crew member. A contact of 5 after another 80 steps
        // costs none, so the tolerance lies between them.
        Scene scene = SceneCommands.NewScene("step 80", "hit ship 10");
        Assert.Equal(2, scene.hope.CrewCount);
        Assert.Equal(1, scene.second.CrewCount);
        scene.Play("step 80", "hit ship 5");
        Assert.Equal(2, scene.hope.CrewCount);
        Assert.Equal(1, scene.second.CrewCount);
    }

    [Fact]
    public void WithNoCrewLeftAHitEndsTheGame()
    {
        // With no crew left, a hit ends the game: the ship stops and two explosions are expected.
        Scene scene = SceneCommands.NewScene("step 80");
        scene.hope.crewCount = 0;
        scene.Play("move 1 0", "hit asteroid", "step 55");
        Assert.Equal("GAME OVER\nShip damage: No crew left", scene.hud.infoMessageText.text);
        Assert.Equal(0f, scene.hope.rigidbody2D.velocity.magnitude);
        Assert.Equal(2, SceneCommands.Count("Explosion(Clone)"));

        // A Run returning false marks the ended game. The ship has shrunk, the fade is opaque and
        // "Menu" is loaded.
        Assert.False(scene.Run("step 400"));
        Assert.True(scene.hope.transform.localScale.x < 0.5f);
        Assert.Equal(1f, scene.hud.fadeImage.color.a);
        Assert.Equal("Menu", SceneManager.loadedScene);
    }

    [Fact]
    public void AnotherShipWithNoCrewIsRemovedAndTheGameGoesOn()
    {
        // The same kind of hit on a crewless second ship only removes that ship. The player keeps
        // control and no scene is loaded.
        Scene scene = SceneCommands.NewScene("step 80");
        scene.second.crewCount = 0;
        scene.Play("hit ship 10", "step 150");
        Assert.True(scene.second == null);
        Assert.True(scene.hope.HasPlayerControll());
        Assert.Null(SceneManager.loadedScene);
    }
}
