using System;
using System.IO;
using GameNetcodeStuff;
using LethalLib.Modules;
using TikkaMasala.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TikkaMasala.Tests
{
    // Each test starts from reset stand-ins and a config file holding only the given lines.
    public abstract class Round
    {
        protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", "tikkamasala.mod.cfg");

        protected Round()
        {
            Engine.Reset();
            Items.shopItems.Clear();
        }

        protected static void Load(string config = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, config);
            Host.LoadPlugin();
        }

        // Buys a bowl into the player's hand, lets it start, and eats it.
        protected static TikkaMasalaItem Eat(PlayerControllerB eater)
        {
            TikkaMasalaItem bowl = Host.BuyInto(eater);
            Engine.Step();
            bowl.ItemActivate(true);
            return bowl;
        }

        protected static string LogOf(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }
    }
}
