using CalloutAPI;
using CitizenFX.Core;
using SuicidalPersonOnLedge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

// The stand-in's game and the console are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives the callout as example/ does and reads what the stand-in drew.
    /// </summary>
    public class CalloutTests
    {
        private const string Lspd = "Los Santos Police Department";
        private const string Bcso = "Blaine County Sheriffs Office";
        private const string Sahp = "San Andreas Highway Patrol";

        /// <summary>
        /// The heading and dispatch line of each jobcoords spot.
        /// </summary>
        private static readonly string[] Headings = { "48.578", "35.25", "267", "173", "118.467", "249.281", "77.997", "49.177", "351.011", "151.799", "137.395" };
        /// <summary>
        /// Indexed like Headings and callout.jobcoords: the subtitle printed right after the spawn
        /// must be Dispatch[spot].
        /// </summary>
        private static readonly string[] Dispatch =
        {
            "[LS-DISP]: I need a unit, code 3, suicidal person on a ledge over the tram tracks.",
            "[LS-DISP]: Any units in the area of ths stadium, please respond, suicidal person.",
            "[LS-DISP]: I've got a report of a suicidal person onn the roof of the abbatoir..",
            "[LS-DISP]: Suicidal person near San Andreas Avenue. Unit Please.",
            "[SD-DISP]: Suicidal person on top of the mine in Harmony. Unit Please.",
            "[SD-DISP]: Suicidal person on top of the ATC Tower. Anyone to deal?",
            "[SD-DISP]: Suicidal person on top of the shop units!.",
            "[HP-DISP]: Trooper required, Suicidal on the Raton Canyon Bridge.",
            "[HP-DISP]: Any Trooper, suicidal over the tunnel entrance.",
            "[HP-DISP]: Trooper, we've got a suicidal on the bridge!.",
            "[HP-DISP]: Suicidal person over the highway, Trooper please!"
        };

        private readonly StringWriter drawn = new StringWriter();

        /// <summary>
        /// xUnit builds a new instance per test, so this runs before each one; without Reset, tick
        /// handlers and pending delays from an earlier test's callout would keep running.
        /// </summary>
        public CalloutTests()
        {
            Console.SetOut(drawn);
            Game.Reset();
        }

        private string[] Drawn()
        {
            // Empty entries are dropped. Clearing the builder makes the next call return only the
            // lines written after this one.
            var lines = drawn.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            drawn.GetStringBuilder().Clear();
            return lines;
        }

        private async Task Arrive()
        {
            Callout.Player = new PlayerData { Department = Lspd, Callsign = "LSPD 1" };
            var callout = new SuicidalPersonOnBridge();
            await callout.Init();
            // Throws away Init's output, so callers see only what OnStart and later frames draw.
            // After Reset, the subject spawned in Init is ped 1 and the player ped below is ped 2.
            Drawn();
            // Inside Run, the callout's awaits are posted to the frame context and resume in later
            // NextFrame calls rather than on a thread-pool thread.
            Game.Run(() => callout.OnStart(new Ped(default(PedHash), new Vector3(), 0f)));
        }

        /// <summary>
        /// Waits out what is playing, then presses each key (Y or H) for one frame and lets its
        /// release frame pass.
        /// </summary>
        private static void Say(string keys)
        {
            foreach (char key in keys)
            {
                // A key pressed while a Delay is pending is not read, as the opening-lines test
                // shows, so each press waits until no Delay is left.
                while (Game.Waiting)
                {
                    Game.NextFrame();
                }
                // Same control numbers as the example's key table.
                Game.Press(key == 'Y' ? 246 : 101);
                // Press stores GameTime + FrameStep. At time 7000 the stored value is 7050, so in
                // frame 7050 the control is pressed and in frame 7100 it is just released; both
                // frames must run.
                Game.NextFrame();
                Game.NextFrame();
            }
            // After the last key, frames run until the resulting lines and their delays are done.
            while (Game.Waiting)
            {
                Game.NextFrame();
            }
        }

        /// <summary>
        /// Each row lists the jobcoords indices, in ascending order, that a spawn may use for that
        /// department and callsign.
        /// </summary>
        [Theory]
        [InlineData(Lspd, "LSPD 1", new[] { 0, 1, 2, 3 })]
        [InlineData(Lspd, "BCSO 1", new[] { 0, 1, 2, 3, 4, 5, 6 })]
        [InlineData(Lspd, "TRAFFIC 1", new[] { 0, 1, 2, 3, 7, 8, 9, 10 })]
        [InlineData(Bcso, "CITY 1", new[] { 0, 1, 2, 3, 4, 5, 6 })]
        [InlineData(Bcso, "SAHP 1", new[] { 4, 5, 6, 7, 8, 9, 10 })]
        [InlineData(Bcso, "BCSO 1", new[] { 4, 5, 6 })]
        [InlineData(Sahp, "LSPD 1", new[] { 0, 1, 2, 3, 7, 8, 9, 10 })]
        [InlineData(Sahp, "BCSO 1", new[] { 4, 5, 6, 7, 8, 9, 10 })]
        [InlineData(Sahp, "X", new[] { 7, 8, 9, 10 })]
        [InlineData("Unknown", "CITY 1", new[] { 0, 1, 2, 3 })]
        [InlineData("Unknown", "BCSO 1", new[] { 4, 5, 6 })]
        [InlineData("Unknown", "SAHP 1", new[] { 7, 8, 9, 10 })]
        [InlineData("Unknown", "X", new[] { 0 })]
        public async Task AcceptingSpawnsTheSubjectAtASpotOfTheDepartmentAndCallsign(string department, string callsign, int[] spots)
        {
            Callout.Player = new PlayerData { Department = department, Callsign = callsign };
            var callout = new SuicidalPersonOnBridge();
            var properties = typeof(SuicidalPersonOnBridge).GetCustomAttribute<CalloutPropertiesAttribute>();
            Assert.Equal(Callout.Probability.Medium, properties.Probability);
            Assert.Equal("Suicidal Person On Ledge", callout.ShortName);
            Assert.Contains("use H and Y when prompted", callout.CalloutDescription);
            Assert.Equal(3, callout.ResponseCode);

            var seen = new HashSet<int>();
            for (int i = 0; i < 200; i++)
            {
                await callout.Init();
                var lines = Drawn();
                // The "Department not found" notice must appear exactly when the department is
                // "Unknown".
                Assert.Equal(department == "Unknown", lines.Contains("SCP: Department not found, Using callsign only."));
                int spawned = Array.FindIndex(lines, line => line.Contains("] spawned ped "));
                // Maps the spawn line back to a spot by matching the Vector3 text followed by the
                // comma from Ped's ToString. If nothing matches, the index is -1 and the next
                // assert fails.
                int spot = Array.FindIndex(callout.jobcoords, coords => lines[spawned].Contains(" at " + coords + ","));
                Assert.Contains(spot, spots);
                Assert.EndsWith(", heading " + Headings[spot], lines[spawned]);
                // The area line must come directly before the spawn line and the dispatch subtitle
                // directly after it.
                Assert.EndsWith("] area: radius 75, Yellow BigCircle, alpha 100, at " + callout.jobcoords[spot], lines[spawned - 1]);
                Assert.EndsWith("] subtitle (5000 ms): " + Dispatch[spot], lines[spawned + 1]);
                seen.Add(spot);
            }
            // Across the 200 Inits, every listed spot must appear at least once, and no other spot
            // may appear.
            Assert.Equal(spots, seen.OrderBy(spot => spot));
        }

        [Fact]
        public async Task ArrivingShowsTheNoticesAndOpeningLinesBeforeTheFirstPrompt()
        {
            await Arrive();
            Game.NextFrame();
            // A key during the opening lines is not read.
            Game.Press(246);
            // An empty key string only runs frames until no Delay is pending.
            Say("");
            Assert.Equal(new[]
            {
                "[0.00s] notification: There's the suicidal person, don't get too close or you might spook them.",
                "[0.00s] notification: You need to negotiate, any other officers should stay a safe distance away.",
                "[0.00s] subtitle (3000 ms): [SUBJECT] I can't do it anymore. What's the point?",
                "[0.00s] blip attached to ped 1",
                "[3.50s] subtitle (3000 ms): [SUBJECT] I should just end it now. The world would be better without me.",
                "[7.00s] notification: Press Y to reassure the subject.",
                "[7.00s] notification: OR, press H to agree with the subject"
            }, Drawn());
        }

        [Fact]
        public async Task ReassuringAtEveryStageRescuesTheSubject()
        {
            await Arrive();
            Say("YYHY");
            var lines = Drawn();
            Assert.EndsWith("] notification: Cuff, grab and Drag the subject away.", lines.Last());
            Assert.DoesNotContain(lines, line => line.Contains(" jumps"));
        }

        [Theory]
        [InlineData("H")]
        [InlineData("YH")]
        [InlineData("YYY")]
        [InlineData("YYHH")]
        public async Task EveryOtherAnswerEndsInTheJump(string keys)
        {
            await Arrive();
            Say(keys);
            var lines = Drawn();
            // The jump must be the second-to-last line and the death notice the last.
            Assert.EndsWith("] ped 1 jumps", lines[lines.Length - 2]);
            Assert.EndsWith("] notification: The subject has jumped to their death.", lines.Last());
        }
    }
}
