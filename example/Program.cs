// The loader's and the player's part: loads the options mod and the plug-in as the loader does, lets
// the game load its content, picks Whitebeard on the select screen, plays a run with each skill against
// a sturdy target on flat ground, ends the run and prints what happened.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using RoR2.SurvivorMannequins;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

static class Program
{
    /// <summary>
    /// Set when the run begins and shared by Hold, Skill and Host, which all assume both bodies
    /// exist.
    /// </summary>
    static CharacterBody whitebeard, target;

    static void Main()
    {
        // With both flags on, the process acts as server and client at once, so both the mod's
        // server-only code and its client-only code run.
        NetworkServer.active = NetworkClient.active = true;
        // Config files that the plug-ins bind go under a folder in the temp directory, so values
        // saved there by an earlier run are read back.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "WhitebeardModExample");
        Chainloader.LoadPlugin(typeof(RiskOfOptions.RiskOfOptionsPlugin));
        Chainloader.LoadPlugin(typeof(WhitebeardMod.WhitebeardPlugin));
        // Runs the registered content providers; only after this do the catalog lookups below find
        // WhitebeardBody and its survivor def.
        ContentManager.LoadContent();
        LocalUser user = LocalUserManager.AddUser(new UserProfile());
        BodyIndex bodyIndex = BodyCatalog.FindBodyIndex("WhitebeardBody");
        GameObject prefab = BodyCatalog.GetBodyPrefab(bodyIndex);
        SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(prefab);
        Print("Options: " + string.Join(", ", RiskOfOptions.ModSettingsManager.options.Select(o => o.ModName + " / " + o.GetType().Name)));
        // Prints each slot's first variant, which is the slot's default because AddSkillsToFamily
        // appends variants in order.
        Print("Survivor: " + Language.GetString(survivor.displayNameToken) + ", skills: "
            + string.Join(", ", prefab.GetComponents<GenericSkill>().Select(s => Language.GetString(s.skillFamily.variants[0].skillDef.skillNameToken))));

        // The select screen: the voice, then the mannequin wearing the TLS skin.
        CharacterSelectBarController bar = new GameObject("Select bar").AddComponent<CharacterSelectBarController>();
        SurvivorIconController icon = new GameObject("Whitebeard icon").AddComponent<SurvivorIconController>();
        icon.survivorDef = survivor;
        bar.PickIcon(icon);
        Engine.Frame();
        Print("Picked Whitebeard: WB_Stage playing = " + Playing("WB_Stage"));
        Loadout loadout = new Loadout();
        // Picks skin index 2 for this body; the mannequin's active WB_Display children show which
        // looks that skin turned on.
        loadout.bodyLoadoutManager.SetSkinIndex(bodyIndex, 2);
        user.currentNetworkUser.networkLoadout.SetLoadout(loadout);
        SurvivorMannequinSlotController slot = new GameObject("Mannequin slot").AddComponent<SurvivorMannequinSlotController>();
        slot.networkUser = user.currentNetworkUser;
        slot.currentSurvivorDef = survivor;
        // 0.3 s of frames gives the slot time to build its mannequin before
        // mannequinInstanceTransform is read.
        Engine.Run(0.3f);
        Transform display = slot.mannequinInstanceTransform;
        Print("Mannequin with skin 2 shows: " + string.Join(", ", display.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("WB_Display")).Select(t => t.name)));
        bar.gameObject.SetActive(false);
        Engine.Frame();
        Print("Left the select screen: WB_Stage playing = " + Playing("WB_Stage"));

        // The run, on flat ground.
        GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // On the world layer, so the bodies' ground checks treat the cube as ground.
        ground.layer = LayerIndex.world.intVal;
        ground.transform.localScale = new Vector3(400f, 1f, 400f);
        // A height of 1 centred at -0.5 puts the top face at y = 0, so a body placed at y = 1
        // starts one unit above it.
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        Run run = Run.Begin(user, prefab);
        whitebeard = user.cachedBody;
        whitebeard.transform.position = Vector3.up;
        whitebeard.inputBank.aimDirection = Vector3.forward;
        // A Commando body 5 units down +z, the direction Whitebeard aims.
        target = UnityEngine.Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), new Vector3(0f, 1f, 5f), Quaternion.identity).GetComponent<CharacterBody>();
        target.teamComponent.teamIndex = TeamIndex.Monster;
        // 100000 health keeps it alive through every skill, so Skill can read each skill's damage
        // as the drop in its health.
        target.maxHealth = target.healthComponent.health = 100000f;
        Hold(0.5f);
        Print("Whitebeard damage stat: " + whitebeard.damage);

        Skill("Primary held 2.5 s (bisento combo)", () => Hold(2.5f, primary: true));
        Skill("Secondary held 7 s, then released (Gura)", () => { Hold(7f, secondary: true); Hold(1f); });
        Skill("Utility, jump, then primary (leap, air jump, dive and slam)", () =>
        {
            Hold(0.1f, utility: true); Hold(0.2f);
            Print("  leap: velocity " + whitebeard.characterMotor.velocity);
            Hold(0.05f, jump: true); Hold(0.1f);
            Print("  air jump: velocity " + whitebeard.characterMotor.velocity);
            Hold(0.1f, primary: true);
            // Puts the target 4 units ahead of where he is at that moment, at ground height, so
            // the slam lands near it.
            target.transform.position = new Vector3(whitebeard.transform.position.x, 1f, whitebeard.transform.position.z + 4f);
            // Waits in 1/60 s steps for the Body state machine to reach WhitebeardLeapImpact,
            // giving up after 600 steps, which is 10 s.
            for (int i = 0; i < 600 && !(Host.State is WhitebeardMod.Survivors.Whitebeard.SkillStates.WhitebeardLeapImpact); i++) Hold(1f / 60f);
            Print("  dive landed at " + whitebeard.footPosition);
            Hold(1.5f);
        });
        target.transform.position = whitebeard.transform.position + new Vector3(0f, 0f, 20f);
        Skill("Special (World Tilt)", () =>
        {
            Hold(0.1f, special: true); Hold(1.5f);
            Print("  caster invulnerable while casting: " + whitebeard.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Hold(2f);
            Print("  target low gravity: " + target.HasBuff(WhitebeardMod.Survivors.Whitebeard.Components.WorldTiltContent.LowGravityBuff));
        });
        Hold(16f);
        whitebeard.inputBank.moveVector = Vector3.forward;
        int steps = 0;
        // 120 steps of 1/60 s make the 2 s walk; steps counts the frames on which a WalkRun clip
        // plays, not single footsteps.
        for (int i = 0; i < 120; i++) { Hold(1f / 60f); if (Playing("WalkRun")) steps++; }
        whitebeard.inputBank.moveVector = Vector3.zero;
        Print("Walked 2 s: footstep sound heard on " + steps + " frames");

        run.EndRun(RoR2Content.GameEndings.MainEnding);
        Print("Run won: PRIME unlocked = " + user.userProfile.HasUnlockable("Skins.Whitebeard.Prime") + ", TLS unlocked = " + user.userProfile.HasUnlockable("Skins.Whitebeard.TLS"));
    }

    static class Host { public static EntityStates.EntityState State => EntityStateMachine.FindByCustomName(whitebeard.gameObject, "Body").state; }

    static void Skill(string name, Action play)
    {
        float before = target.healthComponent.health;
        Print(name + ":");
        play();
        Print("  target took " + (before - target.healthComponent.health) + " damage");
    }

    static void Hold(float seconds, bool primary = false, bool secondary = false, bool utility = false, bool special = false, bool jump = false)
    {
        // Steps one fixed tick at a time; subtracting 1e-4 stops rounding error in the summed t
        // from adding a tick. With a 0.02 s tick, Hold(0.1f) runs 5 ticks even if t lands just
        // under 0.1 after the fifth step.
        for (float t = 0f; t < seconds - 1e-4f; t += Time.fixedDeltaTime)
        {
            InputBankTest input = whitebeard.inputBank;
            // Every button's state is pushed each tick, so a flag left false releases that button,
            // and a new press registers only after a tick with the button up.
            input.skill1.PushState(primary); input.skill2.PushState(secondary); input.skill3.PushState(utility);
            input.skill4.PushState(special); input.jump.PushState(jump);
            Engine.Frame(Time.fixedDeltaTime);
        }
    }

    static bool Playing(string clip) => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == clip);

    static void Print(string line) => Console.WriteLine("> " + line);
}
