// Stand-in for XNA's guide on this machine: unpaid (trial mode), no gamer who could buy, and its
// message boxes and keyboard answered on standard input.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Warning
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message)
        {
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    class GuideResult : IAsyncResult
    {
        public object value;
        public object AsyncState { get; set; }
        public WaitHandle AsyncWaitHandle { get { return null; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }

    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get; private set; }

        /// <summary>
        /// Always throws here, whether or not anyone is signed in.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException("No signed-in gamer can make purchases.");
        }

        /// <summary>
        /// Unlike XNA's guide, every Begin call here finishes before it returns: the callback has
        /// already run, IsVisible is already false, and the wait handle is null.
        /// </summary>
        static IAsyncResult Answer(object value, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult { value = value, AsyncState = state };
            IsVisible = false;
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            IsVisible = true;
            Console.WriteLine("guide: " + title + ": " + text);
            int count = 0;
            foreach (string button in buttons)
            {
                count++;
                Console.WriteLine("guide: " + count + ") " + button);
            }
            string line = Console.In.ReadLine();
            int choice;
            int? pressed = null;
            if (line != null && int.TryParse(line.Trim(), out choice) && choice >= 1 && choice <= count)
            {
                pressed = choice - 1;
            }
            return Answer(pressed, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).value;
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText,
            AsyncCallback callback, object state)
        {
            IsVisible = true;
            Console.WriteLine("guide: " + title + ": " + description);
            return Answer(Console.In.ReadLine(), callback, state);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((GuideResult)result).value;
        }

        /// <summary>
        /// Hands back a new device at once, without asking.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            IsVisible = true;
            return Answer(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).value;
        }
    }
}
