// Stand-in for the police-callout framework (namespace CalloutAPI) that offers, accepts and starts
// callouts. It keeps what the callout registers and prints what it draws and spawns; the host sets
// the player's data. A build for the real framework references its own assembly instead.
using System;
using System.Globalization;
using System.Threading.Tasks;
using CitizenFX.Core;

namespace CalloutAPI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CalloutPropertiesAttribute : Attribute
    {
        public CalloutPropertiesAttribute(string name, string author, string version, Callout.Probability probability)
        {
            Name = name;
            Author = author;
            Version = version;
            Probability = probability;
        }

        public string Name { get; private set; }
        public string Author { get; private set; }
        public string Version { get; private set; }
        public Callout.Probability Probability { get; private set; }
    }

    public class PlayerData
    {
        public string Department { get; set; }
        public string Callsign { get; set; }
    }

    public abstract class Callout : BaseScript
    {
        public enum Probability
        {
            Medium
        }

        private Vector3 location;

        /// <summary>
        /// The player's department and callsign, as the host set them.
        /// </summary>
        public static PlayerData Player { get; set; }

        public string ShortName { get; set; }
        public string CalloutDescription { get; set; }
        public int ResponseCode { get; set; }
        public float StartDistance { get; set; }

        protected void InitBase(Vector3 location)
        {
            this.location = location;
        }

        public virtual Task Init()
        {
            return Task.FromResult(0);
        }

        public virtual void OnStart(Ped player)
        {
        }

        protected void OnAccept(float radius, BlipColor color, BlipSprite sprite, int alpha)
        {
            Game.Print(string.Format(CultureInfo.InvariantCulture, "area: radius {0}, {1} {2}, alpha {3}, at {4}", radius, color, sprite, alpha, location));
        }

        protected Task<Ped> SpawnPed(PedHash model, Vector3 position, float heading)
        {
            var ped = new Ped(model, position, heading);
            Game.Print("spawned " + ped);
            return Task.FromResult(ped);
        }

        protected PlayerData GetPlayerData()
        {
            return Player;
        }
    }
}
