using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace PumpkinCarving
{
    public enum StorageDeviceSelectorEventResponse
    {
    }

    //keeps the storage device that carvings are saved on, and asks the player for one when needed
    public class StorageDeviceManager : GameComponent
    {
        public StorageDevice Device;
        public bool saving, loading;
        public bool showDeviceSelector;
        /// <summary>
        /// Called once a device has been chosen, to carry on the save, load or delete that asked for it.
        /// </summary>
        public AsyncCallback SpecificCallback;
        private Game1 game;

        public StorageDeviceManager(Game1 g)
            : base(g)
        {
            game = g;
        }

        public void PromptForDevice()
        {
            showDeviceSelector = true;
        }

        public override void Update(GameTime gameTime)
        {
            //shown from here, because callers set SpecificCallback after asking
            if (showDeviceSelector && !Guide.IsVisible)
            {
                showDeviceSelector = false;
                Guide.BeginShowStorageDeviceSelector(game.playerIndex, new AsyncCallback(deviceSelectorCallback), null);
            }
            base.Update(gameTime);
        }

        public void deviceSelectorCallback(IAsyncResult result)
        {
            Device = Guide.EndShowStorageDeviceSelector(result);
            if (SpecificCallback != null)
            {
                SpecificCallback(result);
            }
        }

        public bool CheckSpace(int bytesNeeded)
        {
            return Device != null && Device.FreeSpace >= bytesNeeded;
        }
    }
}
