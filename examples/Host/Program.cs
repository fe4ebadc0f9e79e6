/*
 * Example host: loads the plugin into the stand-in game world, then prints what the game would
 * show: the Ferret Stick's recipe, the wild ferrets, the attack damages, a tamed ferret's hover
 * text, the forage key's message and what the ferret brings back over half an hour of game time.
 */
using System;
using System.Linq;
using UnityEngine;

World.Start();
World.WakeAudio("Master", "SFX", "Music");

Recipe recipe = ObjectDB.instance!.m_recipes.First(r => r.name == "Recipe_GB_FerretStick");
Console.WriteLine($"{recipe.name}: {recipe.m_craftingStation!.name} level {recipe.m_minStationLevel}, amount {recipe.m_amount}");
foreach (Piece.Requirement requirement in recipe.m_resources)
    Console.WriteLine($"  {requirement.m_amount} {requirement.m_resItem!.name}, {requirement.m_amountPerLevel} per upgrade level");

foreach (SpawnSystem.SpawnData spawn in Resources.FindObjectsOfTypeAll<SpawnSystem>()[0].m_spawners)
{
    CharacterDrop.Drop drop = spawn.m_prefab!.GetComponent<CharacterDrop>()!.m_drops[0];
    Console.WriteLine($"Spawn {spawn.m_prefab.name}: biome {spawn.m_biome}, {spawn.m_spawnChance}%, group {spawn.m_groupSizeMin}-{spawn.m_groupSizeMax}, " +
                      $"at most {spawn.m_maxSpawned}; drops {drop.m_amountMin}-{drop.m_amountMax} {drop.m_prefab!.name} at {drop.m_chance * 100}%");
}

HitData.DamageTypes roll = ZNetScene.instance!.GetPrefab("Ferret_AttackRoll")!.GetComponent<ItemDrop>()!.m_itemData.m_shared.m_damages;
HitData.DamageTypes stink = ZNetScene.instance.GetPrefab("Ferret_Stink_Attack")!.GetComponent<ItemDrop>()!.m_itemData.m_shared.m_damages;
Console.WriteLine($"Ferret_AttackRoll blunt {roll.m_blunt}, Ferret_Stink_Attack poison {stink.m_poison}");

GameObject ferret = World.SpawnTamed("GB_Sable_Ferret", new Vector3(3f, 0f, 0f));
Console.WriteLine("Hover: " + ferret.GetComponent<Tameable>()!.GetHoverText().Replace("\n", " | "));
World.Player.m_hovering = ferret;
BepInEx.Configuration.KeyboardShortcut key = FerretStick.FerretStick.ForageKey.Value;
Console.WriteLine($"The player presses {key}:");
Input.Press([key.MainKey, .. key.Modifiers]);

int found = 0;
while (Time.time < 1800f)
{
    Engine.Step(0.1f);
    ItemDrop[] finds = Resources.FindObjectsOfTypeAll<ItemDrop>().Where(i => i.name.EndsWith("(Clone)")).ToArray();
    foreach (ItemDrop find in finds.Skip(found))
        Console.WriteLine($"{Time.time,6:F1} s: the ferret brought back {find.name.Replace("(Clone)", "")}, dropped at {find.transform.position}");
    found = finds.Length;
}

Console.WriteLine($"{found} finds in {Time.time:F0} s; player at {World.Player.transform.position}");
