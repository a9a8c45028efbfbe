using System;
using Common.AR;
using Xamarin.Forms;

namespace Common.DependencyServices
{
    /// <summary>
    /// The platform's augmented reality session: the camera image it tracks, drawn as a texture behind the model.
    /// </summary>
    public interface IAugmentedRealityService
    {
        /// <summary>Tells whether the device supports AR, and why not.</summary>
        void IsSupported(Action<bool, string> callback);

        /// <summary>Asks for the camera and, where needed, the AR platform's install; then calls ready, or failed with why not.</summary>
        void IsARAvailable(Action ready, Action<ARStatus> failed);

        /// <summary>Makes the session that moves the controller and feeds the mapping; false (after message) if it can't.</summary>
        bool Init(Controller controller, MappingUpdater mapping, Action<ARStatus> message);

        Texture OnDisplay(Rectangle rect);

        void OnResume();

        void OnPause();

        void Restart();

        void Stop();
    }
}
