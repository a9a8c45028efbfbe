using System;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>A web view that runs scripts in its page and tells their results (<see cref="JavascriptResultReceived"/>).</summary>
    public class ExtendedWebView : WebView
    {
        public event EventHandler<string> JavascriptResultReceived;

        public async void ExecuteJavascript(string script)
        {
            var result = await EvaluateJavaScriptAsync(script);
            JavascriptResultReceived?.Invoke(this, result);
        }
    }
}
