/*
 * Runs a police callout in which a distressed subject stands on one of eleven high spots and the
 * player talks them through a branching dialogue. Init asks CheckDept to pick an index into
 * jobcoords from the player's department and callsign, re-centres the callout on that spot, spawns
 * the subject with a heading and dispatch subtitle for that spot, and hooks Dialogue to the tick.
 * OnStart prints guidance, attaches a blip and starts InitialSpeech, which after two lines sets
 * dialogue1. From then on Dialogue polls two controls each tick and walks the flag chain dialogue1
 * to dialogue4. Every agreeing branch, plus the reassuring branch at stage three, ends with the
 * subject jumping; only one control sequence ends with a prompt to detain them.
 */
using CalloutAPI;
using CitizenFX.Core.Native;
using CitizenFX.Core;
using System.Threading.Tasks;
using System;

namespace SuicidalPersonOnLedge
{
    /// <summary>
    /// The attribute carries the name, author, version and probability that CalloutAPI uses for
    /// this callout.
    /// </summary>
    [CalloutProperties("Sucidal Person On Ledge", "Brisavo", "1.1", Callout.Probability.Medium)]
    public class SuicidalPersonOnBridge : Callout
    {
        /// <summary>
        /// The same model is cast to PedHash for every spawn, so all eleven spots use one subject
        /// model.
        /// </summary>
        private const uint SubjectModelHash = 951767867;

        /// <summary>
        /// Null until Init's SpawnPed completes; OnStart and every Dialogue stage dereference it.
        /// </summary>
        private Ped subject;
        /// <summary>
        /// Index into jobcoords, also used by Init to choose the heading and subtitle; 0 to 3 carry
        /// an LS-DISP line, 4 to 6 SD-DISP and 7 to 10 HP-DISP.
        /// </summary>
        private int jobSelect;
        private Vector3 location;

        public SuicidalPersonOnBridge()
        {
            // Placeholder position equal to jobcoords[0]; Init calls InitBase again with the spot
            // CheckDept picks.
            InitBase(new Vector3(255.287f, -1842.768f, 27.198f));
            ShortName = "Suicidal Person On Ledge";
            CalloutDescription = "A person who appears to be in a distressed state has been reported as standing on a ledge and threatening to jump. Please respond and try to negotiate them down! \n CAUTION: Do not approach the person too closely, or you may spook them! Get close enough to speak to them and talk them down! \nDuring the callout, use H and Y when prompted to speak to them.";
            ResponseCode = 3;
            StartDistance = 25f;
        }
        public async override Task Init()
        {
            // Clears every stage so no key press is acted on until InitialSpeech opens stage one.
            dialogue1 = false;
            dialogue2 = false;
            dialogue3 = false;
            dialogue4 = false;

            // Must run before the next line, since jobSelect is only set inside CheckDept.
            CheckDept();
            location = jobcoords[jobSelect];
            InitBase(location);
            ShortName = "Suicidal Person On Ledge";
            CalloutDescription = "A person who appears to be in a distressed state has been reported as standing on a ledge and threatening to jump. Please respond and try to negotiate them down! CAUTION: Do notapproach the person too closely, or you may spook them! Get close enough to speak to them and talk them down! During the callout, use H and Y when prompted to speak to them.";
            ResponseCode = 3;
            StartDistance = 25f;
            OnAccept(75f, BlipColor.Yellow, BlipSprite.BigCircle, 100);
            // Every range CheckDept draws from lies within 0 to 10, so one of these eleven
            // branches always matches and subject is set before it is used below.
            if (jobSelect == 0)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 48.578f);
                DrawSubtitle("[LS-DISP]: I need a unit, code 3, suicidal person on a ledge over the tram tracks.", 5000);
            }
            if (jobSelect == 1)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 35.25f);
                DrawSubtitle("[LS-DISP]: Any units in the area of ths stadium, please respond, suicidal person.", 5000);
            }
            if (jobSelect == 2)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 267f);
                DrawSubtitle("[LS-DISP]: I've got a report of a suicidal person onn the roof of the abbatoir..", 5000);
            }
            if (jobSelect == 3)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 173f);
                DrawSubtitle("[LS-DISP]: Suicidal person near San Andreas Avenue. Unit Please.", 5000);
            }
            if (jobSelect == 4)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 118.467f);
                DrawSubtitle("[SD-DISP]: Suicidal person on top of the mine in Harmony. Unit Please.", 5000);
            }
            if (jobSelect == 5)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 249.281f);
                DrawSubtitle("[SD-DISP]: Suicidal person on top of the ATC Tower. Anyone to deal?", 5000);
            }
            if (jobSelect == 6)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 77.997f);
                DrawSubtitle("[SD-DISP]: Suicidal person on top of the shop units!.", 5000);
            }
            if (jobSelect == 7)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 49.177f);
                DrawSubtitle("[HP-DISP]: Trooper required, Suicidal on the Raton Canyon Bridge.", 5000);
            }
            if (jobSelect == 8)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 351.011f);
                DrawSubtitle("[HP-DISP]: Any Trooper, suicidal over the tunnel entrance.", 5000);
            }
            if (jobSelect == 9)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 151.799f);
                DrawSubtitle("[HP-DISP]: Trooper, we've got a suicidal on the bridge!.", 5000);
            }
            if (jobSelect == 10)
            {
                subject = await SpawnPed((PedHash)SubjectModelHash, location, 137.395f);
                DrawSubtitle("[HP-DISP]: Suicidal person over the highway, Trooper please!", 5000);
            }
            // Keeps the spawned ped on its assigned task and stops ambient world events from
            // overriding it, so it stays on the ledge until Dialogue calls Jump.
            subject.AlwaysKeepTask = true;
            subject.BlockPermanentEvents = true;
            // Dialogue runs every tick from here on, but does nothing while all four flags are
            // false.
            Tick += Dialogue;
        }
        public override void OnStart(Ped player)
        {
            base.OnStart(player);
            Notification("There's the suicidal person, don't get too close or you might spook them.");
            Notification("You need to negotiate, any other officers should stay a safe distance away.");
            // Not awaited, because InitialSpeech is async void; OnStart returns at once while the
            // two opening lines play, and the health and blip lines run straight away.
            InitialSpeech();
            subject.Health = 5;
            subject.AttachBlip();
        }
        /// <summary>
        /// One instance shared by every Random.Next call in CheckDept.
        /// </summary>
        Random random = new Random();
        /// <summary>
        /// Order matters: each index must match the heading and subtitle branch with the same
        /// jobSelect value in Init.
        /// </summary>
        public Vector3[] jobcoords = { new Vector3(255.287f, -1842.768f, 27.198f), new Vector3(-228.23f, -1787.262f, 30.361f), new Vector3(758.8987f, -547.1234f, 40.21024f), new Vector3(591.5629f, -869.33234f, 42.562874f), new Vector3(262.782f, 2864.829f, 74.016f), new Vector3(1704.438f, 3290.468f, 52.844f), new Vector3(-182.945f, 6330.458f, 37.085f), new Vector3(-1911.971f, 4625.239f, 58.503f), new Vector3(-2569.197f, 3353.473f, 24.64f), new Vector3(1893.571f, -766.177f, 97.263f), new Vector3(1113.185f, 398.864f, 92.405f) };
        /// <summary>
        /// Chooses jobSelect first by department name, then narrows or widens the range by callsign
        /// prefix. Random.Next excludes its upper bound, so Next(7, 11) yields 7 to 10. For
        /// example, a Blaine County department with a callsign starting "SAHP" draws from 4 to 10,
        /// while the same department with any other prefix draws from 4 to 6.
        /// </summary>
        private void CheckDept()
        {
            var playerData = GetPlayerData();
            var callsign = playerData.Callsign;
            var dept = playerData.Department;
            Debug.WriteLine(callsign);
            Debug.WriteLine(dept);
            if (playerData.Department == "Los Santos Police Department")
            {
                // Default for this department is 0 to 3; the prefix checks below may overwrite it.
                jobSelect = random.Next(0, 4); // Any callout in LS
                if (callsign.StartsWith("BCSO"))
                {
                    // A callsign starting "BCSO" widens the draw to 0 to 6.
                    jobSelect = random.Next(0, 7);
                    Debug.WriteLine(jobSelect.ToString());
                }
                if (callsign.StartsWith("SAHP") || callsign.StartsWith("TRAFFIC"))
                {
                    // The coin flip picks one of two separate blocks, 0 to 3 or 7 to 10, since a
                    // single Next call cannot skip 4 to 6.
                    int roll = random.Next(0, 2);
                    if (roll == 0)
                    {
                        jobSelect = random.Next(0, 4);
                    }
                    else if (roll == 1)
                    {
                        jobSelect = random.Next(7, 11);
                    }
                }
            }
            else if (playerData.Department == "Blaine County Sheriffs Office")
            {
                if (callsign.StartsWith("LSPD") || callsign.StartsWith("CITY"))
                {
                    jobSelect = random.Next(0, 7);
                }
                else if (callsign.StartsWith("SAHP") || callsign.StartsWith("TRAFFIC"))
                {
                    // 4 to 10, covering both the SD and HP groups.
                    jobSelect = random.Next(4, 11);
                }
                else
                {
                    // Any other callsign in this department stays in 4 to 6.
                    jobSelect = random.Next(4, 7);
                }
            }
            else if (playerData.Department == "San Andreas Highway Patrol")
            {
                if (callsign.StartsWith("LSPD") || callsign.StartsWith("CITY"))
                {
                    // Same two-block draw as the SAHP case under the first department.
                    int roll = random.Next(0, 2);
                    if (roll == 0)
                    {
                        jobSelect = random.Next(0, 4);
                    }
                    else if (roll == 1)
                    {
                        jobSelect = random.Next(7, 11);
                    }
                }
                else if (callsign.StartsWith("BCSO"))
                {
                    // 4 to 10.
                    jobSelect = random.Next(4, 11);
                }
                else
                {
                    // Any other callsign in this department gets 7 to 10.
                    jobSelect = random.Next(7, 11);
                }
            }
            else if (playerData.Department != "San Andreas Highway Patrol" || playerData.Department != "Los Santos Police Department" || playerData.Department != "Blaine County Sheriffs Office")
            {
                // Reached for any department string other than the three matched above. If the
                // callsign starts with none of the listed prefixes, jobSelect is left with the
                // value it already held.
                Debug.WriteLine("SCP: Department not found, Using callsign only.");
                if (callsign.StartsWith("LSPD") || callsign.StartsWith("CITY"))
                {
                    // Plain if, not else-if, but the prefixes cannot both match, so at most one of
                    // these assignments happens.
                    jobSelect = random.Next(0, 4);
                }
                if (callsign.StartsWith("BCSO"))
                {
                    jobSelect = random.Next(4, 7);
                }
                else if (callsign.StartsWith("SAHP") || callsign.StartsWith("TRAFFIC"))
                {
                    jobSelect = random.Next(7, 11);
                }
            }
        }
        /// <summary>
        /// Shows message as a timed on-screen subtitle for dur milliseconds; the begin, add and end
        /// calls must run in this order to form one text command.
        /// </summary>
        private void DrawSubtitle(string message, int dur)
        {
            API.BeginTextCommandPrint("STRING");
            API.AddTextComponentSubstringPlayerName(message);
            API.EndTextCommandPrint(dur, false);
        }
        /// <summary>
        /// Posts message as a feed notification using the same begin, add and draw sequence.
        /// </summary>
        private void Notification(string message)
        {
            API.SetNotificationTextEntry("STRING");
            API.AddTextComponentString(message);
            API.DrawNotification(false, false);
        }
        /// <summary>
        /// Plays two lines about 3.5 seconds apart, so stage one opens roughly seven seconds after
        /// OnStart.
        /// </summary>
        private async void InitialSpeech()
        {
            DrawSubtitle("[SUBJECT] I can't do it anymore. What's the point?", 3000);
            await Delay(3500);
            DrawSubtitle("[SUBJECT] I should just end it now. The world would be better without me.", 3000);
            await Delay(3500);
            // Set only after both lines finish, so a key press during the opening lines is
            // ignored.
            dialogue1 = true;
            Notification("Press Y to reassure the subject.");
            Notification("OR, press H to agree with the subject");
        }
        bool dialogue1 = false;
        bool dialogue2 = false;
        bool dialogue3 = false;
        bool dialogue4 = false;
        /// <summary>
        /// Runs on every tick. The flags form a chain (dialogue1, then 2, 3, 4) and at most one
        /// is ever set, so only the current stage reads keys. Each stage clears its own flag before
        /// its first await. Otherwise later ticks would re-enter the same stage while its lines are
        /// still playing.
        /// </summary>
        public async Task Dialogue()
        {
            // Stage one: control 246 continues the reassuring path, control 101 goes to the
            // agreeing path.
            if (dialogue1)
            {
                // Each flag is cleared at the top of its branch, so a held key cannot start the
                // same branch twice.
                if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 0, 246))
                {
                    dialogue1 = false;
                    DrawSubtitle("[YOU]: Wow! There's no need to say that! Talk to me!", 3000);
                    // Each subtitle lasts 3000 ms and each wait 3500 ms, leaving a 500 ms gap so
                    // lines never overlap.
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: What's the point of talking! There's no return!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: No, there's always a better way!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Really?! There's nothing to live for!", 3000);
                    await Delay(3500);
                    // The next flag is set only after the last line, so key presses while the
                    // lines play are not read by stage two.
                    dialogue2 = true;
                    Notification("Press Y to contintue reassuring the subject.");
                    Notification("OR, H: 'You're right, there is nothing to live for");
                }
                else if (Function.Call<bool>(Hash.IS_CONTROL_JUST_RELEASED, 0, 101))
                {
                    dialogue1 = false;
                    DrawSubtitle("[YOU]: Yep, it probably would be!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: W-What do you mean?!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: The world, it would be a better place without you.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Oh my god. You asshole!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Newsflash, I'm am an asshole!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: FUCK YOU!", 3000);
                    // Only 500 ms here, so the jump begins while the last subtitle is still on
                    // screen.
                    await Delay(500);
                    // Ends the dialogue: no flag is set after a jump, so Dialogue stays idle on
                    // later ticks.
                    subject.Task.Jump();
                    Notification("The subject has jumped to their death.");
                }

            }
            // Checked after stage one within the same call, so a dialogue2 set by stage one is
            // evaluated here straight away rather than on a later tick.
            if (dialogue2)
            {
                if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 0, 246))
                {
                    dialogue2 = false;
                    DrawSubtitle("[YOU]: Come on ma'am. Come down from there.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Why! I've got nothing left!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Look we can get doctors to help you!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: I've tried doctors. They don't work!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: But you have to keep trying!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: But the demons! They grip too tight!.", 3000);
                    await Delay(3500);
                    dialogue3 = true;
                    Notification("Y: 'Calm down, it's all in your head.'");
                    Notification("H: 'Tell me about it, what's going on?'");
                }
                else if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 0, 101))
                {
                    dialogue2 = false;
                    DrawSubtitle("[YOU]: You're right, there is nothing to live for", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: You aren't supposed to say that!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Maybe not, but it's true.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Christ... I knew I was right.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Oh yeah, no doubt!", 3000);
                    await Delay(3500);
                    // Ending for the agreeing branch at stage two; as at stage one, no further
                    // flag is set.
                    subject.Task.Jump();
                    Notification("The subject has jumped to their death.");
                }
            }
            // Stage three is the only one where the reassuring control 246 leads to the jump and
            // control 101 continues. The one full path to the rescue ending is 246, 246, 101, 246.
            if (dialogue3)
            {
                if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 0, 246))
                {
                    dialogue3 = false;
                    DrawSubtitle("[YOU]: Calm down, it's all in your head..", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Yes... my head. That's the issue!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: The voices, they grip too tight", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: It's not real!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: BUT THEY WON'T LEAVE MY HEAD.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Don't listen to them!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: But I must!", 3000);
                    await Delay(3500);
                    // Ending for control 246 at this stage; no flag is set afterward.
                    subject.Task.Jump();
                    Notification("The subject has jumped to their death.");
                }
                else if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 0, 101))
                {
                    dialogue3 = false;
                    DrawSubtitle("[YOU]: Tell me about it, what's going on?", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: I can't listen to them anymore.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Who is they?!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: The voices. In my head. They get so loud.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: I see, are they telling you to harm yourself?", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: They tell me to jump. To finish it.", 3000);
                    await Delay(3500);
                    // Set after six lines, about 21 seconds after the key press.
                    dialogue4 = true;
                    Notification("Y: 'Listen to my voice. Focus on it.'");
                    Notification("H: 'Listen to it. Does it say anything else?'");
                }
            }
            // Final stage; both branches leave every flag false, so Dialogue does no further work
            // after either one.
            if (dialogue4)
            {
                if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 0, 246))
                {
                    dialogue4 = false;
                    DrawSubtitle("[YOU]: Listen to my voice. Focus on it.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: O...Ok. I will.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: The voices don't control you. You do.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: But they don't shut-up!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: But they don't control you!.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Y-You're right, but I want it to stop.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: And they will, but jumping isn't the answer.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: **SOBS**", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Can I come and grab you?", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: You'll have too, I'm stuck here.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Scared of bloody heights!", 3000);
                    await Delay(3500);
                    // The rescue ending only prints this prompt; nothing in this method detains or
                    // moves the subject.
                    Notification("Cuff, grab and Drag the subject away.");
                }
                else if (Function.Call<bool>(Hash.IS_CONTROL_PRESSED, 0, 101))
                {
                    dialogue4 = false;
                    DrawSubtitle("[YOU]: Listen to it. Does it say anything else?", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: It's so loud. Like somebody in my ear.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: What does it say?", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: Jump, it tells me it will be better.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Ok, Ok, but you know you can't do that?!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: It will be better. It'll be better.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: What?.. You know you can't do that?!", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: It's over soon. It'll be better.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[YOU]: Stop! Listen to me.", 3000);
                    await Delay(3500);
                    DrawSubtitle("[SUBJECT]: **Crying**", 3000);
                    await Delay(3500);
                    // The jump follows ten lines of about 3.5 seconds each, roughly 35 seconds
                    // after the key press.
                    subject.Task.Jump();
                    Notification("The subject has jumped to their death.");
                }
            }
        }
    }
}
