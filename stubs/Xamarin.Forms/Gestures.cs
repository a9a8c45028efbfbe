// Stands in for Xamarin.Forms: gesture recognizers and their event arguments. A host acts through SendTapped, SendPan, SendPinch and SendSwiped.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public interface IGestureRecognizer : INotifyPropertyChanged
	{
	}

	public class GestureRecognizer : Element, IGestureRecognizer
	{
		internal GestureRecognizer()
		{
		}
	}

	public class TappedEventArgs : EventArgs
	{
		public TappedEventArgs(object parameter) => Parameter = parameter;

		public object Parameter { get; }
	}

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

		public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

		public TapGestureRecognizer()
		{
		}

		[Obsolete("Deprecated: TapGestureRecognizer(Action<View, object>) is obsolete as of version 1.0.0. Please use TapGestureRecognizer() and the Tapped event or Command instead.")]
		public TapGestureRecognizer(Action<View, object> tappedCallback)
		{
			TappedCallback = tappedCallback ?? throw new ArgumentNullException(nameof(tappedCallback));
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public int NumberOfTapsRequired
		{
			get => (int)GetValue(NumberOfTapsRequiredProperty);
			set => SetValue(NumberOfTapsRequiredProperty, value);
		}

		[Obsolete("Deprecated: TappedCallback is obsolete as of version 1.0.0. Please use Tapped event or Command instead.")]
		public Action<View, object> TappedCallback { get; set; }

		[Obsolete("Deprecated: TappedCallbackParameter is obsolete as of version 1.0.0. Please use CommandParameter instead.")]
		public object TappedCallbackParameter { get; set; }

		public event EventHandler Tapped;

		/// <summary>A tap on <paramref name="sender"/>: runs Command when it can execute, then raises Tapped with the view as sender.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendTapped(View sender)
		{
			ICommand cmd = Command;
			if (cmd != null && cmd.CanExecute(CommandParameter))
				cmd.Execute(CommandParameter);
			Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
#pragma warning disable 0618
			TappedCallback?.Invoke(sender, TappedCallbackParameter);
#pragma warning restore 0618
		}
	}

	public class PanUpdatedEventArgs : EventArgs
	{
		public PanUpdatedEventArgs(GestureStatus type, int gestureId, double totalx, double totaly) : this(type, gestureId)
		{
			TotalX = totalx;
			TotalY = totaly;
		}

		public PanUpdatedEventArgs(GestureStatus type, int gestureId)
		{
			StatusType = type;
			GestureId = gestureId;
		}

		public int GestureId { get; }

		public GestureStatus StatusType { get; }

		public double TotalX { get; }

		public double TotalY { get; }
	}

	public class PanGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty TouchPointsProperty = BindableProperty.Create(nameof(TouchPoints), typeof(int), typeof(PanGestureRecognizer), 1);

		public int TouchPoints
		{
			get => (int)GetValue(TouchPointsProperty);
			set => SetValue(TouchPointsProperty, value);
		}

		public event EventHandler<PanUpdatedEventArgs> PanUpdated;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPan(Element sender, double totalX, double totalY, int gestureId) =>
			PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(GestureStatus.Running, gestureId, totalX, totalY));

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPanStarted(Element sender, int gestureId) => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(GestureStatus.Started, gestureId));

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPanCompleted(Element sender, int gestureId) => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(GestureStatus.Completed, gestureId));

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPanCanceled(Element sender, int gestureId) => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(GestureStatus.Canceled, gestureId));
	}

	public class PinchGestureUpdatedEventArgs : EventArgs
	{
		public PinchGestureUpdatedEventArgs(GestureStatus status, double scale, Point origin) : this(status)
		{
			ScaleOrigin = origin;
			Scale = scale;
		}

		public PinchGestureUpdatedEventArgs(GestureStatus status)
		{
			Status = status;
			Scale = 1;
		}

		public double Scale { get; }

		public Point ScaleOrigin { get; }

		public GestureStatus Status { get; }
	}

	public sealed class PinchGestureRecognizer : GestureRecognizer
	{
		public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;

		/// <summary>
		/// Xamarin.Forms also keeps an IsPinching flag across these calls and offers a call for a
		/// canceled pinch; this stub has neither, so a host can report a pinch only as Started,
		/// Running or Completed.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPinch(Element sender, double delta, Point currentScalePoint) =>
			PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(GestureStatus.Running, delta, currentScalePoint));

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPinchStarted(Element sender, Point initialScalePoint) =>
			PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(GestureStatus.Started, 1, initialScalePoint));

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPinchEnded(Element sender) => PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(GestureStatus.Completed));
	}

	public class SwipedEventArgs : EventArgs
	{
		public SwipedEventArgs(object parameter, SwipeDirection direction)
		{
			Parameter = parameter;
			Direction = direction;
		}

		public object Parameter { get; }

		public SwipeDirection Direction { get; }
	}

	public sealed class SwipeGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeGestureRecognizer), null);

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwipeGestureRecognizer), null);

		public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(SwipeDirection), typeof(SwipeGestureRecognizer), default(SwipeDirection));

		public static readonly BindableProperty ThresholdProperty = BindableProperty.Create(nameof(Threshold), typeof(uint), typeof(SwipeGestureRecognizer), (uint)100);

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public SwipeDirection Direction
		{
			get => (SwipeDirection)GetValue(DirectionProperty);
			set => SetValue(DirectionProperty, value);
		}

		/// <summary>
		/// Nothing in this stub reads Threshold. In Xamarin.Forms the swipe controller adds up pan
		/// distance and calls SendSwiped only once that distance passes Threshold, whereas here the
		/// host must decide that itself before calling SendSwiped.
		/// </summary>
		public uint Threshold
		{
			get => (uint)GetValue(ThresholdProperty);
			set => SetValue(ThresholdProperty, value);
		}

		public event EventHandler<SwipedEventArgs> Swiped;

		/// <summary>A swipe on <paramref name="sender"/> in <paramref name="direction"/>: when the recognizer listens for that direction,
		/// runs Command and raises Swiped.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendSwiped(View sender, SwipeDirection direction)
		{
			if ((Direction & direction) == 0)
				return;
			ICommand cmd = Command;
			if (cmd != null && cmd.CanExecute(CommandParameter))
				cmd.Execute(CommandParameter);
			Swiped?.Invoke(sender, new SwipedEventArgs(CommandParameter, direction));
		}
	}
}
