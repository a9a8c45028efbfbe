/*
 * Shows a photo in an ImageView and lets the user draw shapes over it or place text shapes on it,
 * then renders those shapes onto the full-size photo file. All touches are taken by this layout
 * except those on the visible text editor. Down, Move and Up create or drag EditableImageViewShape
 * children, which are kept in ShapeViews and mirrored in Photo.PhotoShapes through AddShapeView
 * and RemoveShapeView. Shapes store points as fractions of the displayed image rectangle from
 * ComputeBounds, and GlobalToLocal and LocalToGlobal convert them to and from view pixels. Saving
 * decodes the original file again and draws every shape with a BaseShapeDrawer scaled to the
 * bitmap; a cropped variant fits the free-form strokes into a smaller bitmap, and the album export
 * copies the edited file into public storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Common.Controls;
using Common.DependencyServices;
using Common.Droid.Controls;
using Common.Droid.Controls.EditableImageDrawers;
using Common.Droid.Utilities;
using Common.Models;
using Common.Utilities;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using Path = System.IO.Path;
using Point = Xamarin.Forms.Point;
using Size = Android.Util.Size;

namespace Common.Droid.CustomRenderers
{
    /// <summary>
    /// The photo is one ImageView child; each shape is a full-size child view stacked above it, and
    /// the text editor and trash bin are added on demand.
    /// </summary>
    public class EditableImage_Android : FrameLayout
    {       
        /// <summary>
        /// Chooses the kind of shape MakeNewShape creates. In Text mode a touch on empty space
        /// draws nothing, and a tap there opens the text editor.
        /// </summary>
        public Common.Controls.EditMode CurrentEditMode = Common.Controls.EditMode.Redact;
        /// <summary>
        /// Kept in the same order as the views were added, so LastOrDefault in OnTouchEvent finds
        /// the topmost text shape under a finger.
        /// </summary>
        private readonly List<EditableImageViewShape> ShapeViews = new List<EditableImageViewShape>();
        private Common.Models.PhotoFile Photo;
        /// <summary>
        /// Used for two things: the tap test in OnTouchEvent and the tolerance passed to each shape
        /// drawer when saving.
        /// </summary>
        private int touchSlop;
        private ImageView imageView;
        /// <summary>
        /// The shape being drawn or dragged in the current gesture. It is null when a touch in Text
        /// mode starts outside every text shape. During text editing it still refers to the edited
        /// shape, which is how the focus handler knows an existing text is being changed.
        /// </summary>
        private EditableImageViewShape CurrentShapeView;
        private DateTime touchTimeStart;
        private EditText textEditor;
        private Point touchPointStart;
        /// <summary>
        /// Last Move position. On Up the trash bin test uses this point, so it matches the spot
        /// where ShowTrashBinView last set the highlight.
        /// </summary>
        private Point touchPointPrevious;
        private ImageView trashBinView;
        /// <summary>
        /// Keeps the red highlight and the haptic feedback from repeating on every Move while the
        /// finger stays over the bin.
        /// </summary>
        private bool isAlreadyOnTrashBin;
        /// <summary>
        /// While true, OnTouchEvent swallows every touch, so a text shape cannot be grabbed in the
        /// middle of its animation.
        /// </summary>
        private bool isAnimatingTextShape;
        const long AnimationDuration = 200; // ms
        private readonly Android.Graphics.Color strokeColor;
        private readonly float strokeWidth;

        public event EventHandler PhotosSaved;
        public event EventHandler<Common.Models.PhotoFile> PhotoEdited;


        /// <summary>
        /// The setter needs textEditor to exist. Showing the editor is the only place the focus
        /// handler is attached, and hiding it is the only place it is detached.
        /// </summary>
        private bool IsTextEditorVisible
        {
            get
            {
                return textEditor != null && textEditor.Visibility == ViewStates.Visible;
            }

            set
            {
                if (value)
                {
                    textEditor.Visibility = ViewStates.Visible;
                    textEditor.BringToFront();
                    textEditor.RequestFocus();
                    textEditor.SetSelection(textEditor.Text.Length);
                    Utils.ShowKeyboard(textEditor);

                    // The handler treats any focus change as the end of editing. It is attached
                    // after RequestFocus so that the focus gain is meant to happen before the
                    // handler is listening.
                    textEditor.FocusChange += TextEditorOnFocusChange;
                }
                else
                {
                    // The handler is detached before hiding, so that losing focus while hidden
                    // does not run the commit logic a second time.
                    textEditor.FocusChange -= TextEditorOnFocusChange;

                    Utils.HideKeyboard(textEditor);
                    textEditor.Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// Stroke colour and width are read once from the Forms control and are used for every
        /// shape, both on screen and when saving.
        /// </summary>
        public EditableImage_Android(Android.Content.Context context, EditableImage editableImage) : base(context)
        {
            strokeColor = editableImage.StrokeColor.ToAndroid();
            strokeWidth = editableImage.StrokeWidth;

            // A FrameLayout does not call OnDraw by default; this turns drawing on so the clip in
            // OnDraw takes effect.
            SetWillNotDraw(false);

            var vc = Android.Views.ViewConfiguration.Get (Context);
            touchSlop = vc.ScaledTouchSlop;

            imageView = new ImageView(Context);
            imageView.SetAdjustViewBounds (true);
            imageView.LayoutParameters = new FrameLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            AddView (imageView);
            // SetPhoto runs last because it needs imageView. Its SavePhotoChanges call does
            // nothing here, since Photo is still null.
            SetPhoto(editableImage.Photo);
        }

      

        /// <summary>
        /// Renders and reports the changes of the current photo before switching to the new one.
        /// The new photo's bitmap is decoded only once and then cached on the photo, after which
        /// every shape view is rebuilt.
        /// </summary>
        public void SetPhoto(Common.Models.PhotoFile photo)
        {
            SavePhotoChanges();

            Photo = photo;
            
            if (Photo.LoadedBitmap == null)
            {
                Photo.LoadedBitmap = BitmapFactory.DecodeFile(photo.OriginalPath);
            }

            imageView.SetImageBitmap((Bitmap)Photo.LoadedBitmap);
            RedrawShapes();
        }

        public void SetEditMode(Common.Controls.EditMode mode)
        {
            CurrentEditMode = mode;
            // The editor opens at once only when the photo has no text shape yet. A null photo or
            // a null shape list counts as having none.
            if (CurrentEditMode == Common.Controls.EditMode.Text && !(Photo?.PhotoShapes?.Any(x => x.ShapeType == Common.Controls.EditMode.Text) == true))
            {
                ShowTextEditorView();
            }
        }

        /// <summary>
        /// Rebuilds the children from Photo.PhotoShapes without going through AddShapeView, so the
        /// photo is not marked changed and its list gets no duplicate entries.
        /// </summary>
        private void RedrawShapes()
        {
            // RemoveAllViews detaches the editor, so the reference is dropped and
            // ShowTextEditorView creates a new editor the next time it is needed.
            textEditor = null;

            ShapeViews.Clear();
            RemoveAllViews();
            AddView(imageView);

            foreach (var shape in Photo.PhotoShapes)
            {
                var touchView = MakeNewShape();
                touchView.Shape = shape;
                AddView(touchView);
                ShapeViews.Add(touchView);
            }
        }

        /// <summary>
        /// Clips this view's drawing to the rectangle the photo occupies inside the view.
        /// </summary>
        protected override void OnDraw (Android.Graphics.Canvas canvas)
        {
            var bounds = ComputeBounds();
            canvas.ClipRect(bounds);
            base.OnDraw (canvas);
        }

        /// <summary>
        /// Returning true routes every touch to OnTouchEvent, so shape children never get touches
        /// themselves. The only exception is a touch that lands on the editor while the editor is
        /// visible.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            Android.Graphics.Rect r = new Android.Graphics.Rect();
            textEditor?.GetHitRect(r);
            // When there is no editor, the Rect stays empty and Contains is false.
            var isOnTextEditor = r.Contains ((int)ev.GetX(), (int)ev.GetY());

            if (isOnTextEditor && IsTextEditorVisible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A gesture either drags the topmost text shape under the finger or draws a new shape; on
        /// release it deletes, edits, commits or discards, as chosen below.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            Point touchPoint = new Point(e.GetX(), e.GetY());

            if (isAnimatingTextShape)
            {
                return true;
            }

            // A touch beside the text editor ends the editing: the editor's text becomes a text shape as it loses focus
            if (IsTextEditorVisible)
            {
                // Clearing focus fires TextEditorOnFocusChange, which commits the text and hides
                // the editor.
                if (e.Action == MotionEventActions.Up)
                {
                    textEditor.ClearFocus();
                }
                return true;
            }

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    touchPointStart = touchPoint;
                    touchPointPrevious = touchPoint;
                    touchTimeStart = DateTime.Now;

                    // A touch on a text moves it, else it draws a new shape
                    CurrentShapeView = ShapeViews.LastOrDefault(x => x.Shape is TextShape && x.ContainsPoint(touchPoint));
                    // Found text shapes are raised both on screen and in the photo's list before
                    // they are dragged.
                    if (CurrentShapeView != null)
                    {
                        BringCurrentShapeViewToFront();
                    }
                    else if (CurrentEditMode != Common.Controls.EditMode.Text)
                    {
                        CurrentShapeView = MakeNewShape();
                        AddShapeView(CurrentShapeView);
                        CurrentShapeView.TouchStart(touchPoint);
                    }
                    break;
                case MotionEventActions.Move:
                    if (CurrentShapeView?.Shape is TextShape)
                    {
                        CurrentShapeView.TouchMove(touchPoint, true);
                        ShowTrashBinView(touchPoint);
                    }
                    else
                    {
                        CurrentShapeView?.TouchMove(touchPoint);
                    }
                    touchPointPrevious = touchPoint;
                    break;
                case MotionEventActions.Up:
                    // A tap is shorter than 500 ms and stays within touchSlop on both axes. For
                    // example, with a slop of 16 px, a touch lasting 300 ms that moved 10 px right
                    // and 4 px down is a tap.
                    bool isTap = (DateTime.Now - touchTimeStart).TotalMilliseconds < 500
                        && Math.Abs(touchPoint.X - touchPointStart.X) <= touchSlop && Math.Abs(touchPoint.Y - touchPointStart.Y) <= touchSlop;

                    // A text shape dropped on the bin is deleted, and a tap on one opens it for
                    // editing. The bin is hidden in both cases.
                    if (CurrentShapeView?.Shape is TextShape)
                    {
                        // The bin test uses the last Move point, so the text is deleted only if it
                        // was shown as over the bin.
                        if (IsTextShapeOnTrashBin(touchPointPrevious))
                        {
                            RemoveCurrentShapeView();
                        }
                        else if (isTap)
                        {
                            EditCurrentTextShapeView();
                        }
                        HideTextShapeTrashBin();
                    }
                    else if (CurrentShapeView != null)
                    {
                        // A newly drawn shape is finished and then thrown away if the gesture was
                        // only a tap.
                        CurrentShapeView.TouchUp(touchPoint);
                        if (isTap)
                        {
                            RemoveCurrentShapeView();
                        }
                    }
                    else if (isTap)
                    {
                        // This is reached only in Text mode, when the touch started away from
                        // every text shape.
                        ShowTextEditorView();
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Putting the shape last in PhotoShapes makes saving draw it last, on top of the others,
        /// and keeps that order after RedrawShapes.
        /// </summary>
        private void BringCurrentShapeViewToFront()
        {
            CurrentShapeView.BringToFront();
            

            Photo.PhotoShapes.Remove(CurrentShapeView.Shape); // Promote at top
            Photo.PhotoShapes.Add(CurrentShapeView.Shape);
        }

        /// <summary>
        /// The editor is created once and reused. The text argument fills it in, so an existing
        /// text shape opens with its words.
        /// </summary>
        private void ShowTextEditorView(string text = "")
        {
            if (textEditor == null)
            {
                textEditor = new EditText(Context)
                {
                    LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.WrapContent, GravityFlags.CenterVertical)
                };

                // A black background with alpha 128 of 255, so the photo stays visible behind the
                // editor.
                textEditor.SetBackgroundColor(new Android.Graphics.Color(0, 0, 0, 128));
                textEditor.SetTextColor(Android.Graphics.Color.White);
                textEditor.InputType = InputTypes.TextFlagMultiLine | InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                textEditor.Gravity = GravityFlags.Center;
                textEditor.TextSize = 22;
                textEditor.TextAlignment = Android.Views.TextAlignment.Center;
                textEditor.SetSingleLine(false);
                textEditor.SetMinLines(1);
                textEditor.SetMaxLines(100);
                textEditor.HorizontalScrollBarEnabled = false;
                textEditor.VerticalScrollBarEnabled = false;
                textEditor.SetHorizontallyScrolling(false);
                textEditor.SetTextIsSelectable(true);
                textEditor.Clickable = true;
                textEditor.Focusable = true;
                AddView(textEditor);
            }

            textEditor.Text = text;
            IsTextEditorVisible = true;
        }

        /// <summary>
        /// Commits the editor's text. currentPoint is the editor's centre in view pixels. When an
        /// existing text is being edited, its old centre is kept in globalPoint and its view is
        /// removed. Empty or whitespace text adds nothing, so clearing the text deletes the shape.
        /// </summary>
        private void TextEditorOnFocusChange(object sender, FocusChangeEventArgs focusChangeEventArgs)
        {
          
            Point currentPoint = new Point(textEditor.GetX() + textEditor.Width / 2.0, textEditor.GetY() + textEditor.Height / 2.0);
            Point globalPoint = new Point(currentPoint.X, currentPoint.Y);
            bool isEditingText = CurrentShapeView?.Shape is TextShape;
            string enteredText = textEditor.Text;

            if (isEditingText)
            {
                // The shape's stored centre is a fraction of the image, so it is converted back to
                // view pixels first.
                globalPoint = CurrentShapeView.LocalToGlobal.Invoke(CurrentShapeView.TextShape.Center);
                RemoveCurrentShapeView();
            }

            // If there is text in the text box
            if (!string.IsNullOrWhiteSpace(enteredText))
            {
                var textShapeView = MakeNewShape(Common.Controls.EditMode.Text);
                textShapeView.TextShape.Text = enteredText;
                
                AddShapeView(textShapeView);
                // The new text shape starts at the editor's centre, which is where the text was
                // shown while it was typed.
                textShapeView.TouchStart(currentPoint, false);

                if (isEditingText)
                {
                    // A TranslateAnimation moves only the drawn pixels, not the stored points. At
                    // the end, the animated view is replaced by a fresh shape placed at
                    // globalPoint, so the saved text keeps its old position.
                    TranslateAnimateView(textShapeView, currentPoint, globalPoint, view =>
                    {
                        RemoveShapeView(view);

                        var newTextShapeView = MakeNewShape(Common.Controls.EditMode.Text);
                        newTextShapeView.TextShape.Text = enteredText;

                        AddShapeView(newTextShapeView);
                        newTextShapeView.TouchStart(globalPoint, false);
                    });
                }
            }

            IsTextEditorVisible = false;
        }

        /// <summary>
        /// Slides the text from its centre to the middle of the view, then opens the editor with
        /// its words. Only the view is removed here; the shape stays in ShapeViews and PhotoShapes
        /// until the focus handler removes it through CurrentShapeView.
        /// </summary>
        private void EditCurrentTextShapeView()
        {
            Point fromPoint = LocalToGlobal(CurrentShapeView.TextShape.Center);
            Point toPoint = new Point(Width / 2f, Height / 2f);
            TranslateAnimateView(CurrentShapeView, fromPoint, toPoint, textShapeView =>
            {
                RemoveView(textShapeView);
                ShowTextEditorView(textShapeView.TextShape.Text);
            });
        }

        /// <summary>
        /// The bin is created when a drag begins and sits at the bottom centre. Its margin lifts it
        /// above the empty band below the photo. For example, a 1000 px tall image view showing a
        /// 600 px tall photo gives a margin of 200 px plus 5 dp.
        /// </summary>
        private void ShowTrashBinView(Point touchPoint)
        {
            if (trashBinView == null)
            {
                // distance from bottom.  
                Android.Graphics.Rect bounds = ComputeBounds();
                int marginY = (imageView.Height - bounds.Height()) / 2 + Utils.PixelsFromDp(5);

                trashBinView = new ImageView(Context)
                {
                    LayoutParameters = new FrameLayout.LayoutParams(Utils.PixelsFromDp(35), Utils.PixelsFromDp(35), GravityFlags.Bottom | GravityFlags.CenterHorizontal)
                    {
                        BottomMargin = marginY
                    }
                };

                trashBinView.SetScaleType(ImageView.ScaleType.CenterInside);
                trashBinView.SetImageResource(Resource.Drawable.Trash);
                trashBinView.SetBackgroundResource(Resource.Drawable.editable_image_trashbin_background);
                trashBinView.HapticFeedbackEnabled = true;

                AddView(trashBinView);
            }

            trashBinView.BringToFront();

            // Entering the bin turns the icon and the border red, dims the text to 40% and gives
            // haptic feedback. Leaving it restores white and full opacity.
            if (IsTextShapeOnTrashBin(touchPoint))
            {
                if (isAlreadyOnTrashBin)
                {
                    return;
                }

                var redFilter = new PorterDuffColorFilter(Android.Graphics.Color.Red, PorterDuff.Mode.SrcIn);
                // The background resource has to inflate to a GradientDrawable, because SetStroke
                // is called on the result of this cast.
                var trashBinBackgroundDrawable = trashBinView.Background as GradientDrawable;
                trashBinBackgroundDrawable.SetStroke(Utils.PixelsFromDp(2), Android.Graphics.Color.Red);
                trashBinView.SetColorFilter(redFilter);
                CurrentShapeView.Alpha = 0.4f;
                trashBinView.PerformHapticFeedback(FeedbackConstants.VirtualKey);
                isAlreadyOnTrashBin = true;
            }
            else
            {
                var whiteFilter = new PorterDuffColorFilter(Android.Graphics.Color.White, PorterDuff.Mode.SrcIn);
                var trashBinBackgroundDrawable = trashBinView.Background as GradientDrawable;
                trashBinBackgroundDrawable.SetStroke(Utils.PixelsFromDp(2), Android.Graphics.Color.White);
                trashBinView.SetColorFilter(whiteFilter);
                CurrentShapeView.Alpha = 1f;
                isAlreadyOnTrashBin = false;
            }
        }

        /// <summary>
        /// The bin is removed and forgotten, so the next text drag builds a fresh one in the white
        /// state.
        /// </summary>
        private void HideTextShapeTrashBin()
        {
            if (trashBinView != null)
            {
                RemoveView(trashBinView);
            }

            trashBinView = null;
        }

        /// <summary>
        /// With no bin, the hit rect stays empty and no point is on it.
        /// </summary>
        private bool IsTextShapeOnTrashBin(Point touchPoint)
        {
            Android.Graphics.Rect r = new Android.Graphics.Rect();
            trashBinView?.GetHitRect(r);
            return r.Contains((int)touchPoint.X, (int)touchPoint.Y);
        }

        /// <summary>
        /// Animation deltas are measured from the view's own position. The target is the start
        /// position shifted by the pixel difference between the two points. For example, from
        /// (100,200) to (540,960) the view moves by (440,760). The end handler detaches itself,
        /// clears the touch lock and then calls the callback.
        /// </summary>
        private void TranslateAnimateView(EditableImageViewShape view, Point fromGlobalPoint, Point toGlobalPoint, Action<EditableImageViewShape> animationEnded)
        {
            isAnimatingTextShape = true;
            float fromLocalX = view.GetX();
            float fromLocalY = view.GetY();
            float toLocalX = fromLocalX + (float)(toGlobalPoint.X - fromGlobalPoint.X);
            float toLocalY = fromLocalY + (float)(toGlobalPoint.Y - fromGlobalPoint.Y);

            EventHandler<Android.Views.Animations.Animation.AnimationEndEventArgs> ended = null;
            ended = (sender, args) =>
            {
                isAnimatingTextShape = false;
                ((TranslateAnimation)sender).AnimationEnd -= ended;
                animationEnded?.Invoke(view);
            };

            var animation = new TranslateAnimation(fromLocalX, toLocalX, fromLocalY, toLocalY)
            {
                Duration = AnimationDuration,
                FillAfter = true
            };

            animation.AnimationEnd += ended;
            view.StartAnimation(animation);
        }

        /// <summary>
        /// Each shape receives this view's coordinate converters, so it stores fractions of the
        /// image rectangle instead of pixels. A given editMode overrides CurrentEditMode, which
        /// lets text shapes be made in any mode.
        /// </summary>
        private EditableImageViewShape MakeNewShape(Common.Controls.EditMode? editMode = null)
        {
            var result = new EditableImageViewShape(Context, GlobalToLocal, LocalToGlobal, strokeColor, strokeWidth)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            result.SetEditMode(editMode ?? CurrentEditMode);
            return result;
        }

        /// <summary>
        /// Clearing CurrentShapeView ends the gesture's hold on the shape.
        /// </summary>
        private void RemoveCurrentShapeView()
        {
            RemoveShapeView(CurrentShapeView);
            CurrentShapeView = null;
        }

        /// <summary>
        /// Removes the shape from the child views, from ShapeViews and from the photo's list
        /// together, so the three stay in step, and marks the photo changed.
        /// </summary>
        private void RemoveShapeView(EditableImageViewShape shapeView)
        {
            RemoveView(shapeView);
            ShapeViews.Remove(shapeView);
            Photo.PhotoShapes.Remove(shapeView.Shape);
            Photo.IsChanged = true;
        }

        /// <summary>
        /// Adds the shape to all three places, the reverse of RemoveShapeView.
        /// </summary>
        private void AddShapeView(EditableImageViewShape shapeView)
        {
            AddView(shapeView);
            ShapeViews.Add(shapeView);
            Photo.PhotoShapes.Add(shapeView.Shape);
            Photo.IsChanged = true;
        }

        /// <summary>
        /// Finds where a fit-centred image lies inside this view. It needs a drawable on imageView.
        /// For example, a 4000×3000 photo in a 1080×1920 view: width = 1.333×1920 = 2560 &gt; 1080,
        /// so height = 810, Top = 960−405 = 555 and Bottom = 1365.
        /// </summary>
        private Android.Graphics.Rect ComputeBounds()
        {
            double aspectRatio = (double)imageView.Drawable.IntrinsicWidth / (double)imageView.Drawable.IntrinsicHeight;

            int width = (int)(aspectRatio * Height);
            // The photo is too wide for the full height, so it spans the width with bands above
            // and below; otherwise it spans the height with bands at the sides.
            if (width > Width) {
                int height = (int)(Width / aspectRatio);
                return new Android.Graphics.Rect() { Left = 0, Right = Width, Top = Height / 2 - height / 2, Bottom = Height / 2 + height / 2 };
            }
            return new Android.Graphics.Rect() { Left = Width / 2 - width / 2, Right = Width / 2 + width / 2, Top = 0, Bottom = Height };
        }

        /// <summary>
        /// Turns view pixels into fractions of the photo rectangle. With the bounds from the
        /// example above, (540,960) becomes (540/1080, (960−555)/810) = (0.5, 0.5).
        /// </summary>
        public Point GlobalToLocal(Point globalPoint)
        {
            var x = globalPoint.X;
            var y = globalPoint.Y;

            var bounds = ComputeBounds();
            x -= bounds.Left;
            x /= bounds.Right - bounds.Left;
            y -= bounds.Top;
            y /= bounds.Bottom - bounds.Top;

            return new Point(x, y);
        }

        /// <summary>
        /// The inverse of GlobalToLocal. For example, (0.5, 0.5) becomes (540, 960) with the same
        /// bounds.
        /// </summary>
        public Point LocalToGlobal(Point localPoint)
        {
            var x = localPoint.X;
            var y = localPoint.Y;

            var bounds = ComputeBounds();
            x *= bounds.Right - bounds.Left;
            x += bounds.Left;
            y *= bounds.Bottom - bounds.Top;
            y += bounds.Top;

            return new Point(x, y);
        }

        /// <summary>
        /// Renders the current photo with its shapes, then raises PhotosSaved with null event
        /// arguments.
        /// </summary>
        internal void OnSavePhotos(object sender, EventArgs e)
        {
            SavePhotoWithShapes(Photo);
            PhotosSaved?.Invoke(this, null);
        }

        internal void OnSaveChanges(object sender, EventArgs e)
        {
            SavePhotoChanges();
        }

        /// <summary>
        /// After the photo's own DeleteShape, the photo is marked changed and every shape view is
        /// rebuilt from its list.
        /// </summary>
        internal void OnDeleteShape(object sender, EventArgs e)
        {
            Photo.DeleteShape();
            Photo.IsChanged = true;

            RedrawShapes();
        }

        /// <summary>
        /// Saving first writes the current edited file, which SaveImageToAlbum then copies.
        /// </summary>
        internal void OnSaveToAlbum(object sender, EventArgs e)
        {
            SavePhotoChanges();
            SaveImageToAlbum();
        }

        internal void OnSaveSignatureCropped(object sender, EventArgs e)
        {
            SavePhotoWithShapesCropped(Photo);
            PhotosSaved?.Invoke(this, null);
        }

        /// <summary>
        /// Does nothing before the first photo is set. Otherwise it renders the photo and reports
        /// it through PhotoEdited.
        /// </summary>
        private void SavePhotoChanges()
        {
            if (Photo != null)
            {
                SavePhotoWithShapes(Photo);
                PhotoEdited?.Invoke(this, Photo);
            }
        }


        /// <summary>
        /// Decodes the original file again rather than using LoadedBitmap, and copies it to a
        /// mutable ARGB_8888 bitmap so a Canvas can draw on it. Any exception is reported and
        /// swallowed, and the photo is then not marked edited.
        /// </summary>
        private void SavePhotoWithShapes(Common.Models.PhotoFile photo)
        {
            try
            {
                var textTypeSize = Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Sp, EditableImageViewShape.TEXT_SIZE, Resources.DisplayMetrics);

                var originalBitmap = BitmapFactory.DecodeFile(photo.OriginalPath);
                var bitmap = originalBitmap.Copy(Bitmap.Config.Argb8888, true);
                var canvas = new Canvas(bitmap);
                Android.Graphics.Rect bounds = ComputeBounds();
                // Text size is set in sp for the screen, so it is scaled by the ratio of bitmap
                // width to displayed width. For example, 4000/1080 ≈ 3.7 makes the text 3.7 times
                // larger in pixels, the same size relative to the photo.
                float scaleX = (float)canvas.Width / (float)bounds.Width();

                foreach (var shape in photo.PhotoShapes)
                {
                    // The stored points are fractions, so each drawer maps them onto the full
                    // canvas size rather than onto the on-screen bounds.
                    var drawer = BaseShapeDrawer.Create(shape.ShapeType, touchSlop, textTypeSize * scaleX, strokeColor, strokeWidth);

                    drawer.Shape = shape;
                    drawer.GlobalToLocal = point =>
                    {
                        return new Point(point.X / canvas.Width, point.Y / canvas.Height);
                    };
                    drawer.LocalToGlobal = point =>
                    {
                        return new Point(point.X * canvas.Width, point.Y * canvas.Height);
                    };

                    drawer.OnDraw(canvas);
                }

                // Writes both the thumbnail and the resized edited image to the photo's temporary
                // paths, and keeps the returned bytes on the photo.
                bitmap.SaveThumbnailImage(photo.ThumbnailImagePathTemp);
                photo.FileBytes = bitmap.SaveResizedImage(photo.EditedImagePathTemp);
                photo.IsEdited = true;

                originalBitmap.Dispose();
                bitmap.Dispose();
                GC.Collect();
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex);
            }

        }

        
        /// <summary>
        /// Crops the drawing to the extent of the free-form strokes plus a 10 dp margin on each
        /// side, and draws it on a blank transparent bitmap of that size instead of on the photo.
        /// It needs at least one free-form point, because Min throws on an empty list, and that
        /// exception is caught and reported below.
        /// </summary>
        private void SavePhotoWithShapesCropped(Common.Models.PhotoFile photo)
        {
            try
            {
                var textTypeSize = Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Sp, EditableImageViewShape.TEXT_SIZE, Resources.DisplayMetrics);

                var originalBitmap = BitmapFactory.DecodeFile(photo.OriginalPath);
                var bitmap = originalBitmap.Copy(Bitmap.Config.Argb8888, true);
                Android.Graphics.Rect bounds = ComputeBounds();
                var canvas = new Canvas(bitmap);
                float scaleX = (float)canvas.Width / (float)bounds.Width();

                const int Padding = 10;
                Point marginPoint = new Point(Utils.PixelsFromDp(Padding), Utils.PixelsFromDp(Padding));

                // Collects the normalised points of every free-form shape; other shapes add none.
                List<Point> points = Photo.PhotoShapes.SelectMany(shape => shape is FreeFormShape ? (shape as FreeFormShape).Points : new List<Point>()).ToList();
                Point minPoint = new Point(points.Min(p => p.X), points.Min(p => p.Y));
                Point maxPoint = new Point(points.Max(p => p.X), points.Max(p => p.Y));

                Point absoluteMinPoint = GetAbsolutePoint(bounds, minPoint);
                Point absoluteMaxPoint = GetAbsolutePoint(bounds, maxPoint);


                // newWidth below reduces to maxX − minX + 2 × margin. For example, with bounds
                // 1080 wide, minX 200, maxX 700 and a 30 px margin: newLeft = 200 + 380 − 60 =
                // 520, so newWidth = 560 = 500 + 60.
                double newLeft = absoluteMinPoint.X + (bounds.Width() - absoluteMaxPoint.X) - marginPoint.X * 2;
                double newTop = absoluteMinPoint.Y + (bounds.Height() - absoluteMaxPoint.Y) - marginPoint.Y * 2;
                double newWidth = bounds.Width() - newLeft;
                double newHeight = bounds.Height() - newTop;
                Android.Graphics.Rect croppedBounds = new Android.Graphics.Rect(0, 0, (int)newWidth, (int)newHeight);

                // Rewrites the points of the photo's own shapes in place. Each point is shifted so
                // the smallest corner lands at the margin, then divided by the cropped size, so
                // later uses of these shapes see cropped coordinates.
                foreach (var shape in Photo.PhotoShapes)
                {
                    var freeFormShape = shape as FreeFormShape;

                    if (freeFormShape != null)
                    {
                        for (int i = 0; i < freeFormShape.Points.Count; i++)
                        {
                            Point absolutePoint = GetAbsolutePoint(bounds, freeFormShape.Points[i]);
                            Point localPoint = new Point(absolutePoint.X - absoluteMinPoint.X + marginPoint.X, absolutePoint.Y - absoluteMinPoint.Y + marginPoint.Y);
                            Point relativePoint = GetRelativePoint(croppedBounds, localPoint);
                            freeFormShape.Points[i] = relativePoint;
                        }
                    }
                }

                // CreateBitmap gives a transparent bitmap, so only the strokes appear in the
                // output.
                var croppedBitmap = Bitmap.CreateBitmap(croppedBounds.Width(), croppedBounds.Height(), Bitmap.Config.Argb8888);
                var newCanvas = new Canvas(croppedBitmap);

                foreach (var shape in photo.PhotoShapes)
                {
                    var drawer = BaseShapeDrawer.Create(shape.ShapeType, touchSlop, textTypeSize * scaleX, strokeColor, strokeWidth);


                    drawer.Shape = shape;
                    drawer.GlobalToLocal = point =>
                    {
                        return new Point(point.X / newCanvas.Width, point.Y / newCanvas.Height);
                    };
                    drawer.LocalToGlobal = point =>
                    {
                        return new Point(point.X * newCanvas.Width, point.Y * newCanvas.Height);
                    };

                    drawer.OnDraw(newCanvas);
                }

                croppedBitmap.SaveThumbnailImage(photo.ThumbnailImagePathTemp);
                photo.FileBytes = croppedBitmap.SaveResizedImage(photo.EditedImagePathTemp);
                photo.IsEdited = true;

                originalBitmap.Dispose();
                bitmap.Dispose();
                croppedBitmap.Dispose();
                GC.Collect();
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex);
            }
            }


    /// <summary>
    /// Uses only the rectangle's width and height, not Left or Top, so the result is relative to
    /// the rectangle's own corner.
    /// </summary>
    private static Point GetAbsolutePoint(Android.Graphics.Rect bounds, Point point)
    {
        return new Point(point.X * bounds.Width(), point.Y * bounds.Height());
    }
    /// <summary>
    /// The inverse of GetAbsolutePoint. It divides by the rectangle's width and height, which gives
    /// fractions of the cropped size.
    /// </summary>
    private static Point GetRelativePoint(Android.Graphics.Rect bounds, Point point)
    {
        return new Point(point.X / bounds.Width(), point.Y / bounds.Height());
    }





    /// <summary>
    /// Runs as async void, so callers cannot wait for it, and its errors are handled here. Write
    /// permission is requested first, and the method stops quietly if it is denied.
    /// </summary>
    public async void SaveImageToAlbum()
    {
        var hasPermission = await PermissionUtil.RequestPermission(Common.DependencyServices.Permission.Write);
        if (!hasPermission)
        {
            return;
        }

        // The target is a fixed subfolder of the public Pictures directory, created if it does not
        // exist yet.
        File sdImageMainDirectory = new File(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures), "Calbedex Field");
        if (!sdImageMainDirectory.Exists())
            sdImageMainDirectory.Mkdirs();

        // The millisecond timestamp gives repeated saves distinct names, and the extension is
        // taken from the edited file.
        string fileName = "Calbedex_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(Photo.EditedImagePathTemp);
        File newFile = new File(sdImageMainDirectory, fileName);

        string filePath = newFile.AbsolutePath;
        try
        {
            var fileBytes = System.IO.File.ReadAllBytes(Photo.EditedImagePathTemp);
            System.IO.File.WriteAllBytes(filePath, fileBytes);

            // The media scan broadcast makes the new file visible to gallery apps without a
            // rescan.
            Intent scanIntent = new Intent(Intent.ActionMediaScannerScanFile);
            scanIntent.SetData(Android.Net.Uri.FromFile(new File(filePath)));
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.SendBroadcast(scanIntent);

            ShowSavedToAlbumToast();
        }
        catch (Exception ex)
        {
            ShowSavedToAlbumToast(true);
            CalbedexUtil.ReportError(ex);
        }
    }

    /// <summary>
    /// Centres the toast on this view rather than on the screen by passing the view centre's offset
    /// from the display centre.
    /// </summary>
    private void ShowSavedToAlbumToast(bool failed = false)
    {
        var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        var windowManager = activity.WindowManager;
        var realDisplaySize = new Android.Graphics.Point();
        windowManager.DefaultDisplay.GetSize(realDisplaySize);

        var onScreenLocation = new int[2];
        GetLocationOnScreen(onScreenLocation);

        var centerPoint = new Android.Graphics.Point(onScreenLocation[0] + Width / 2, onScreenLocation[1] + Height / 2);
        var displayCenter = new Android.Graphics.Point(realDisplaySize.X / 2, realDisplaySize.Y / 2);

        var t = Android.Widget.Toast.MakeText(activity.ApplicationContext, failed ? "Could not save to album".T() : "Saved to album".T(), ToastLength.Short);
        // For example, a view centred at (540,1100) on a display centred at (540,960) gives
        // offsets (0,140), which moves the toast 140 px down from the centre of the screen.
        t.SetGravity(GravityFlags.CenterVertical | GravityFlags.CenterHorizontal, centerPoint.X - displayCenter.X, centerPoint.Y - displayCenter.Y);
        t.Show();
    }
}



}
