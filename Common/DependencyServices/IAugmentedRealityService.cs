/*
 * Declares the platform AR service: support checks reported through callbacks, setup with a
 * controller and mapping updater, a texture for a display rectangle, and lifecycle calls.
 */
using System;
using Common.AR;
using Xamarin.Forms;

namespace Common.DependencyServices
{
    public interface IAugmentedRealityService
    {
        void IsSupported(Action<bool, string> callback);

        void IsARAvailable(Action ready, Action<ARStatus> failed);

        bool Init(Controller controller, MappingUpdater mapping, Action<ARStatus> message);

        Texture OnDisplay(Rectangle rect);

        void OnResume();

        void OnPause();

        void Restart();

        void Stop();
    }
}
