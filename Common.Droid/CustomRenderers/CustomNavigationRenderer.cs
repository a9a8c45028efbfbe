/*
 * Swaps the navigation toolbar's title for a custom clickable title view when the current page
 * carries a toolbar title command. Otherwise it hides that view and sends navigation-icon taps to
 * the standard back action. The renderer captures the toolbar when it is added as a child and
 * tracks the current page so that page's Title changes are noticed. UpdateToolbar runs on toolbar
 * addition, page switches and title changes. OnClick tells the title view apart from every other
 * clicked view by its id.
 */
using System.ComponentModel;
using System;

using Android.Content;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;

using Common.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.Core.Content;
using Android.OS;
using View = Android.Views.View;

namespace Common.Droid.CustomRenderers
{
    public class CustomNavigationRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer, View.IOnClickListener
    {
        /// <summary>
        /// The page whose PropertyChanged is currently subscribed; cleared when it is detached.
        /// </summary>
        private Page currentPage;
        private AndroidX.AppCompat.Widget.Toolbar NavToolBar;

        private bool IsDisposed;

        public CustomNavigationRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Detach();
            }
            if (e.NewElement != null)
            {
                Detach();
                AttachCurrentPageEvents();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // The old page is unhooked before the new one is hooked, so title changes on a
                // popped page no longer touch the toolbar.
                case "CurrentPage":
                    DetachCurrentPageEvents();
                    AttachCurrentPageEvents();
                    UpdateToolbar();
                    break;
                case "Title":
                    UpdateToolbar();
                    break;
            }
        }

        void AttachCurrentPageEvents()
        {
            if (Element == null)
                return;

            currentPage = Element.CurrentPage;
            // Title changes on this page refresh the custom title through
            // CurrentPage_PropertyChanged.
            currentPage.PropertyChanged += CurrentPage_PropertyChanged;
        }

        void CurrentPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Title")
            {
                UpdateToolbar();
            }
        }

        void DetachCurrentPageEvents()
        {
            if (currentPage == null)
                return;

            currentPage.PropertyChanged -= CurrentPage_PropertyChanged;
            currentPage = null;
        }

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);

            // Only an exact Toolbar type match is captured, not subclasses.
            if(child.GetType() == typeof(global::AndroidX.AppCompat.Widget.Toolbar))
            {
                NavToolBar = (global::AndroidX.AppCompat.Widget.Toolbar)child;
                UpdateToolbar();
            }
        }

        private void UpdateToolbar()
        {
            View toolBarTitleViewContainer;

            try
            {
                // When no toolbar has been captured, the null-conditional leaves the container
                // null and nothing changes.
                toolBarTitleViewContainer = NavToolBar?.FindViewById(Resource.Id.toolbarTitleViewContainer);
            }
            catch (ObjectDisposedException ex)
            {
                //If these objects are disposed of on the main thread while the UpdateToolbar method is running,
                //an object disposed of exception is thrown
                Common.Utilities.CalbedexUtil.ReportError(ex);
                return;
            }

            if (toolBarTitleViewContainer != null)
            {
                if (Element?.CurrentPage != null)
                {
                    var toolBarTitleView = toolBarTitleViewContainer.FindViewById(Resource.Id.toolbarTitleView);
                    
                    bool commandExists = Element.CurrentPage.HasToolbarTitleCommand();
                    if (commandExists)
                    {
                        toolBarTitleViewContainer.Visibility = ViewStates.Visible;
                        
                        // The renderer itself handles the click; OnClick recognises the title view
                        // by its id.
                        toolBarTitleView.SetOnClickListener(this);
                        var toolbarTitle = toolBarTitleView.FindViewById<TextView>(Resource.Id.toolbarTitleTextView);
                        toolbarTitle.SetText(Element.CurrentPage.Title, TextView.BufferType.Normal);

                        // Clearing the built-in title keeps it from showing beside the custom
                        // title view.
                        NavToolBar.Title = "";
                    }
                    else
                    {
                        toolBarTitleViewContainer.Visibility = ViewStates.Gone;

                        // Routes navigation-icon taps to OnClick, whose else branch sends a back
                        // press.
                        NavToolBar.SetNavigationOnClickListener(this);
                    }
                }
            }
        }

        void View.IOnClickListener.OnClick(View toolBarSubView)
        {
            if (toolBarSubView.Id == Resource.Id.toolbarTitleView)
            {
                // The command receives the current page as its parameter.
                var command = Element.CurrentPage.GetToolbarTitleCommand();
                if (command != null)
                {
                    command.Execute(Element.CurrentPage);
                }
            }
            else
            {
                Element.SendBackButtonPressed(); //use standard back button presses
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            if (disposing)
            {
                // Detach only unhooks the tracked page; the toolbar listeners stay on the toolbar
                // view.
                Detach();
            }

            base.Dispose(disposing);
        }

        private void Detach()
        {
            DetachCurrentPageEvents();
        }
    }
}
