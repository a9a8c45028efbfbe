// Stands in for Xamarin.Forms: Animation, the Animate extensions and ViewExtensions. Nothing is drawn, so an animation ends at once:
// on the main thread its callback gets the final value and its finished callback runs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public interface IAnimatable
	{
		void BatchBegin();

		void BatchCommit();
	}

	public partial class VisualElement : IAnimatable
	{
	}

	public class Animation : IEnumerable<Animation>
	{
		readonly List<Animation> _children = new List<Animation>();
		readonly Action<double> _step;
		readonly double _start;
		readonly double _end;
		readonly Action _finished;

		public Animation()
		{
			_step = f => { };
		}

		public Animation(Action<double> callback, double start = 0.0f, double end = 1.0f, Easing easing = null, Action finished = null)
		{
			_step = callback ?? throw new ArgumentNullException(nameof(callback));
			_start = start;
			_end = end;
			Easing = easing ?? Easing.Linear;
			_finished = finished;
		}

		public Easing Easing { get; }

		public IEnumerator<Animation> GetEnumerator() => _children.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _children.GetEnumerator();

		/// <summary>
		/// Unlike Xamarin.Forms, which keeps beginAt and finishAt so that the child runs only in
		/// that part of its parent, this stub checks them and then drops them, so the child gets
		/// the parent's whole 0 to 1 range.
		/// </summary>
		public void Add(double beginAt, double finishAt, Animation animation)
		{
			if (beginAt < 0 || beginAt > 1)
				throw new ArgumentOutOfRangeException(nameof(beginAt));
			if (finishAt < 0 || finishAt > 1)
				throw new ArgumentOutOfRangeException(nameof(finishAt));
			if (finishAt <= beginAt)
				throw new ArgumentException("finishAt must be greater than beginAt");
			_children.Add(animation);
		}

		public Animation Insert(double beginAt, double finishAt, Animation animation)
		{
			Add(beginAt, finishAt, animation);
			return this;
		}

		/// <summary>
		/// beginAt and finishAt are ignored here, unlike Xamarin.Forms, so the child runs over the
		/// parent's whole range.
		/// </summary>
		public Animation WithConcurrent(Animation animation, double beginAt = 0.0f, double finishAt = 1.0f)
		{
			_children.Add(animation);
			return this;
		}

		public Animation WithConcurrent(Action<double> callback, double start = 0.0f, double end = 1.0f, Easing easing = null, double beginAt = 0.0f, double finishAt = 1.0f) =>
			WithConcurrent(new Animation(callback, start, end, easing), beginAt, finishAt);

		public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null) =>
			owner.Animate(name, this, rate, length, easing, finished, repeat);

		/// <summary>
		/// Easing is not applied in this stub, whereas Xamarin.Forms passes the progress through it
		/// first; Finish calls this only with 1, so each callback gets its end value.
		/// </summary>
		public Action<double> GetCallback() => x =>
		{
			_step(Lerp(_start, _end, x));
			foreach (Animation child in _children)
				child.GetCallback()(x);
		};

		internal static double Lerp(double from, double to, double x) => x >= 1 ? to : from + (to - from) * x;

		internal void Finish()
		{
			GetCallback()(1);
			RunFinished();
		}

		void RunFinished()
		{
			_finished?.Invoke();
			foreach (Animation child in _children)
				child.RunFinished();
		}
	}

	public static class AnimationExtensions
	{
		static readonly ConditionalWeakTable<IAnimatable, HashSet<string>> Running = new ConditionalWeakTable<IAnimatable, HashSet<string>>();

		public static bool AbortAnimation(this IAnimatable self, string handle)
		{
			lock (Running)
				return Running.TryGetValue(self, out HashSet<string> names) && names.Remove(handle);
		}

		public static bool AnimationIsRunning(this IAnimatable self, string handle)
		{
			lock (Running)
				return Running.TryGetValue(self, out HashSet<string> names) && names.Contains(handle);
		}

		/// <summary>
		/// Rate, length, easing and repeat are ignored, unlike Xamarin.Forms, which steps the
		/// animation over length milliseconds. Here a single main-thread callback gives the final
		/// values and then finished(1, false). If the same name is started twice before that
		/// callback runs, the set keeps one entry: the second callback finds it gone and reports
		/// finished(1, true) without the final step.
		/// </summary>
		public static void Animate(this IAnimatable self, string name, Animation animation, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
		{
			if (self == null)
				throw new ArgumentNullException(nameof(self));
			if (name == null)
				throw new ArgumentNullException(nameof(name));
			if (animation == null)
				throw new ArgumentNullException(nameof(animation));
			lock (Running)
				Running.GetOrCreateValue(self).Add(name);
			Device.BeginInvokeOnMainThread(() =>
			{
				bool aborted = !self.AbortAnimation(name);
				if (!aborted)
					animation.Finish();
				finished?.Invoke(1, aborted);
			});
		}

		public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end, uint rate = 16, uint length = 250, Easing easing = null,
			Action<double, bool> finished = null, Func<bool> repeat = null) =>
			self.Animate(name, new Animation(callback, start, end, easing), rate, length, easing, finished, repeat);

		public static void Animate(this IAnimatable self, string name, Action<double> callback, uint rate = 16, uint length = 250, Easing easing = null,
			Action<double, bool> finished = null, Func<bool> repeat = null) =>
			self.Animate(name, callback, 0.0f, 1.0f, rate, length, easing, finished, repeat);

		public static void Animate<T>(this IAnimatable self, string name, Func<double, T> transform, Action<T> callback, uint rate = 16, uint length = 250, Easing easing = null,
			Action<T, bool> finished = null, Func<bool> repeat = null) =>
			self.Animate(name, x => callback(transform(x)), rate, length, easing, (x, aborted) => finished?.Invoke(transform(x), aborted), repeat);

		public static void Batch(this IAnimatable self, Action action)
		{
			self.BatchBegin();
			action();
			self.BatchCommit();
		}
	}

	public static class ViewExtensions
	{
		static Task<bool> AnimateTo(VisualElement view, string name, Action<double> callback, double start, double end, uint length, Easing easing)
		{
			var tcs = new TaskCompletionSource<bool>();
			view.Animate(name, callback, start, end, 16, length, easing, (f, aborted) => tcs.SetResult(aborted));
			return tcs.Task;
		}

		public static void CancelAnimations(this VisualElement view)
		{
			foreach (string name in new[] { nameof(FadeTo), nameof(TranslateTo), nameof(ScaleTo), nameof(RotateTo), nameof(LayoutTo) })
				view.AbortAnimation(name);
		}

		public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) =>
			AnimateTo(view, nameof(FadeTo), v => view.Opacity = v, view.Opacity, opacity, length, easing);

		public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250, Easing easing = null)
		{
			Rectangle start = view.Bounds;
			return AnimateTo(view, nameof(LayoutTo), v => view.Layout(new Rectangle(Animation.Lerp(start.X, bounds.X, v), Animation.Lerp(start.Y, bounds.Y, v),
				Animation.Lerp(start.Width, bounds.Width, v), Animation.Lerp(start.Height, bounds.Height, v))), 0, 1, length, easing);
		}

		public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) =>
			AnimateTo(view, nameof(RotateTo), v => view.Rotation = v, view.Rotation, rotation, length, easing);

		public static Task<bool> RelRotateTo(this VisualElement view, double drotation, uint length = 250, Easing easing = null) => view.RotateTo(view.Rotation + drotation, length, easing);

		public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) =>
			AnimateTo(view, nameof(ScaleTo), v => view.Scale = v, view.Scale, scale, length, easing);

		public static Task<bool> RelScaleTo(this VisualElement view, double dscale, uint length = 250, Easing easing = null) => view.ScaleTo(view.Scale + dscale, length, easing);

		public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
		{
			double startX = view.TranslationX, startY = view.TranslationY;
			return AnimateTo(view, nameof(TranslateTo), v =>
			{
				view.TranslationX = Animation.Lerp(startX, x, v);
				view.TranslationY = Animation.Lerp(startY, y, v);
			}, 0, 1, length, easing);
		}
	}
}
