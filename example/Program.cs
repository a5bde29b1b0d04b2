using CalloutAPI;
using CitizenFX.Core;
using SuicidalPersonOnLedge;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Does the host's part: offers, accepts and starts the callout as the framework would, then
    /// runs game frames and presses the keys read from standard input, Y or H, one a line.
    /// Arguments: the player's department and callsign.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            Callout.Player = new PlayerData { Department = args[0], Callsign = args[1] };
            var callout = new SuicidalPersonOnBridge();
            var properties = typeof(SuicidalPersonOnBridge).GetCustomAttribute<CalloutPropertiesAttribute>();
            Console.WriteLine($"Callout offered: {properties.Name} by {properties.Author}, version {properties.Version}, probability {properties.Probability}");
            Console.WriteLine($"{callout.ShortName}: code {callout.ResponseCode}, starts within {callout.StartDistance} m");
            Console.WriteLine(callout.CalloutDescription);

            Console.WriteLine("Callout accepted.");
            await callout.Init();
            Console.WriteLine("Player arrived.");
            Game.Run(() => callout.OnStart(new Ped(default(PedHash), new Vector3(), 0f)));

            var controls = new Dictionary<string, int> { { "Y", 246 }, { "H", 101 } };
            var keys = new Queue<string>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var key = line.Trim().ToUpperInvariant();
                if (controls.ContainsKey(key))
                {
                    keys.Enqueue(key);
                }
            }
            // The game time of the frame in which the last key is down; the frame after it is its
            // release frame.
            int pressedAt = -1000;
            while (keys.Count > 0 || Game.Waiting || Game.GameTime <= pressedAt)
            {
                if (keys.Count > 0 && !Game.Waiting && Game.GameTime >= pressedAt + 1000)
                {
                    string key = keys.Dequeue();
                    Console.WriteLine($"(player presses {key})");
                    Game.Press(controls[key]);
                    pressedAt = Game.GameTime + Game.FrameStep;
                }
                Game.NextFrame();
            }
        }
    }
}
