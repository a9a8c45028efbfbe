/*
 * Lets the user pick any openable file through a system chooser, copies the chosen content to a
 * local path with Utils.CopyFileFromUri, and passes that path to the caller's handler.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Common.DependencyServices;
using Common.Droid.Controls;
using Common.Droid.Utilities;
using Java.IO;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using static Android.App.Activity;
using File = Java.IO.File;

namespace Common.Droid.DependencyServices
{
    class Document_Android : IDocument
    {
        public void ShowDocumentPicker(Action<string> handler)
        {
            var intent = new Intent(Intent.ActionPick);
            intent.SetType("*/*");
            // SetAction replaces the ActionPick given to the constructor, so the intent becomes
            // ActionGetContent for any MIME type.
            intent.SetAction(Intent.ActionGetContent);
            intent.AddCategory(Intent.CategoryOpenable);

            var activity = Forms.Context as ExtentedFormsAppCompatActivity;
            activity.StartActivity(intent, (requestCode, resultCode, intent) =>
           {
               // The request and result codes are ignored; a null intent, such as after a cancel,
               // means the handler is never called.
               if (intent != null)
               {
                   Android.Net.Uri uri = null;
                   var clipData = intent.ClipData;

                   if (intent.Data != null)
                   {
                       uri = intent.Data;
                   }
                   else if (clipData != null)
                   {
                       // When several clip items are returned, only the first is used.
                       var item = clipData.GetItemAt(0);
                       uri = item.Uri;
                   }

                   if (uri != null)
                   {
                       var path = Utils.CopyFileFromUri(uri);

                       if (path != null)
                           handler.Invoke(path);
                   }
               }
           });
        }
    }
}
