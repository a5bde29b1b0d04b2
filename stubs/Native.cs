// Stand-in for the game's native functions (namespace CitizenFX.Core.Native), with only those the
// callout calls. Text is put together from its components and drawn as one line on standard
// output; controls are the presses that the host made through Game.Press.
using System;
using System.Text;

namespace CitizenFX.Core.Native
{
    public enum Hash : ulong
    {
        IS_CONTROL_PRESSED,
        IS_CONTROL_JUST_RELEASED
    }

    public static class API
    {
        private static readonly StringBuilder text = new StringBuilder();

        /// <summary>
        /// The "STRING" entry draws the components as they are given.
        /// </summary>
        public static void BeginTextCommandPrint(string entry)
        {
            text.Clear();
        }

        public static void AddTextComponentSubstringPlayerName(string component)
        {
            text.Append(component);
        }

        public static void EndTextCommandPrint(int duration, bool drawImmediately)
        {
            Game.Print("subtitle (" + duration + " ms): " + text);
        }

        public static void SetNotificationTextEntry(string entry)
        {
            text.Clear();
        }

        public static void AddTextComponentString(string component)
        {
            text.Append(component);
        }

        public static void DrawNotification(bool blink, bool saveToBrief)
        {
            Game.Print("notification: " + text);
        }
    }

    public static class Function
    {
        /// <summary>
        /// The control natives take the input group and the control: pressed is true in the frame
        /// of the press, just released in the frame after it.
        /// </summary>
        public static T Call<T>(Hash hash, params object[] arguments)
        {
            int control = Convert.ToInt32(arguments[1]);
            bool result = Game.PressedFramesAgo(control, hash == Hash.IS_CONTROL_PRESSED ? 0 : 1);
            return (T)(object)result;
        }
    }
}
