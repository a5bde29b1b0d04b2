// Stand-in for the game client's C# script runtime (namespace CitizenFX.Core), with only what the
// callout and its host use. The game world is not rebuilt: a ped is a record that is printed when
// something happens to it, and Game is the frame loop that the host advances by hand. A build for
// the real game references the runtime's own assembly instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }

    /// <summary>
    /// A ped model. The callout casts its model hash to it, so no names are needed.
    /// </summary>
    public enum PedHash : uint
    {
    }

    public enum BlipColor
    {
        Yellow
    }

    public enum BlipSprite
    {
        BigCircle
    }

    public class Ped
    {
        private readonly int handle;
        private readonly PedHash model;
        private readonly Vector3 position;
        private readonly float heading;

        public Ped(PedHash model, Vector3 position, float heading)
        {
            handle = ++Game.LastHandle;
            this.model = model;
            this.position = position;
            this.heading = heading;
            Task = new TaskInvoker(this);
        }

        public int Health { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public bool BlockPermanentEvents { get; set; }
        public TaskInvoker Task { get; private set; }

        public void AttachBlip()
        {
            Game.Print("blip attached to ped " + handle);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "ped {0}: model {1} at {2}, heading {3}", handle, model, position, heading);
        }

        public class TaskInvoker
        {
            private readonly Ped ped;

            internal TaskInvoker(Ped ped)
            {
                this.ped = ped;
            }

            public void Jump()
            {
                Game.Print("ped " + ped.handle + " jumps");
            }
        }
    }

    public abstract class BaseScript
    {
        /// <summary>
        /// Called once in every frame, also while an earlier call still awaits.
        /// </summary>
        public event Func<Task> Tick
        {
            add { Game.Ticks.Add(value); }
            remove { Game.Ticks.Remove(value); }
        }

        /// <summary>
        /// Completes on the first frame at or after now + ms, never at once.
        /// </summary>
        protected static Task Delay(int ms)
        {
            var delay = new TaskCompletionSource<bool>();
            Game.Delays.Add(new KeyValuePair<int, TaskCompletionSource<bool>>(Game.GameTime + ms, delay));
            return delay.Task;
        }
    }

    public static class Debug
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// The game's clock and frame loop, driven by the host on one thread. Every await of the
    /// callout resumes inside a frame, whatever SynchronizationContext the host itself runs under.
    /// </summary>
    public static class Game
    {
        public const int FrameStep = 50;

        internal static readonly List<Func<Task>> Ticks = new List<Func<Task>>();
        internal static readonly List<KeyValuePair<int, TaskCompletionSource<bool>>> Delays = new List<KeyValuePair<int, TaskCompletionSource<bool>>>();
        internal static int LastHandle;
        private static readonly List<Task> running = new List<Task>();
        private static readonly Dictionary<int, int> pressedAt = new Dictionary<int, int>();
        private static readonly FrameContext context = new FrameContext();

        public static int GameTime { get; private set; }

        /// <summary>
        /// True while a Delay has not completed yet.
        /// </summary>
        public static bool Waiting
        {
            get { return Delays.Count > 0; }
        }

        /// <summary>
        /// Starts a new game: the clock at 0, with no peds, delays, tick handlers or presses.
        /// </summary>
        public static void Reset()
        {
            GameTime = 0;
            LastHandle = 0;
            Ticks.Clear();
            Delays.Clear();
            running.Clear();
            pressedAt.Clear();
        }

        /// <summary>
        /// Holds the control down for the next frame only.
        /// </summary>
        public static void Press(int control)
        {
            pressedAt[control] = GameTime + FrameStep;
        }

        internal static bool PressedFramesAgo(int control, int framesAgo)
        {
            int pressed;
            return pressedAt.TryGetValue(control, out pressed) && pressed == GameTime - framesAgo * FrameStep;
        }

        /// <summary>
        /// Runs host code, such as a call of OnStart, inside the game, so that what it starts
        /// resumes in later frames.
        /// </summary>
        public static void Run(Action action)
        {
            var outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                action();
                context.RunPosted();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        /// <summary>
        /// Advances the clock one frame: the delays that are due resume first, then every tick
        /// handler is called. A fault of a tick handler is thrown here.
        /// </summary>
        public static void NextFrame()
        {
            GameTime += FrameStep;
            Run(() =>
            {
                var due = Delays.FindAll(delay => delay.Key <= GameTime);
                Delays.RemoveAll(delay => delay.Key <= GameTime);
                foreach (var delay in due)
                {
                    delay.Value.SetResult(true);
                }
                context.RunPosted();
                foreach (var tick in Ticks.ToArray())
                {
                    running.Add(tick());
                }
            });
            foreach (var task in running)
            {
                if (task.IsFaulted)
                {
                    task.GetAwaiter().GetResult();
                }
            }
            running.RemoveAll(task => task.IsCompleted);
        }

        internal static void Print(string text)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:0.00}s] {1}", GameTime / 1000.0, text));
        }

        private class FrameContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(callback, state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                callback(state);
            }

            internal void RunPosted()
            {
                while (posted.Count > 0)
                {
                    var next = posted.Dequeue();
                    next.Key(next.Value);
                }
            }
        }
    }
}
