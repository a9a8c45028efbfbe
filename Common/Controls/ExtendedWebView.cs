/*
 * Web view that runs a script and hands its string result to JavascriptResultReceived instead of
 * returning a task.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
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
