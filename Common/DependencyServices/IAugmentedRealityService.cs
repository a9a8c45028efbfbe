using System;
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

        Texture OnDisplay(Rectangle rect);

        void OnResume();

        void OnPause();

        void Restart();

        void Stop();
    }
}
