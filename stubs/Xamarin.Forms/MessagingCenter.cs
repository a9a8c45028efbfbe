// Stands in for Xamarin.Forms: MessagingCenter (subscribers held weakly, messages keyed by text, sender type and argument type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Xamarin.Forms
{
	public interface IMessagingCenter
	{
		void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;

		void Send<TSender>(TSender sender, string message) where TSender : class;

		void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;

		void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;

		void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;

		void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
	}

	public class MessagingCenter : IMessagingCenter
	{
		public static IMessagingCenter Instance { get; } = new MessagingCenter();

		sealed class Sender : Tuple<string, Type, Type>
		{
			public Sender(string message, Type senderType, Type argType) : base(message, senderType, argType)
			{
			}
		}

		sealed class Subscription
		{
			readonly WeakReference _subscriber;
			readonly WeakReference _weakTarget;
			readonly object _strongTarget;
			readonly MethodInfo _method;
			readonly Func<object, object, bool> _filter;

			public Subscription(object subscriber, Delegate callback, Func<object, object, bool> filter)
			{
				_subscriber = new WeakReference(subscriber);
				_method = callback.Method;
				if (callback.Target != null && ReferenceEquals(callback.Target, subscriber))
					_weakTarget = new WeakReference(callback.Target);
				else
					_strongTarget = callback.Target;
				_filter = filter;
			}

			public object Subscriber => _subscriber.Target;

			public void InvokeCallback(object sender, object args)
			{
				if (!_filter(sender, args))
					return;
				object target = null;
				if (!_method.IsStatic)
				{
					target = _weakTarget != null ? _weakTarget.Target : _strongTarget;
					if (target == null)
						return;
				}
				// This stub unwraps a callback's exception and rethrows it with its own stack
				// trace. Xamarin.Forms calls MethodInfo.Invoke without a catch, so there the
				// sender gets it wrapped in a TargetInvocationException.
				try
				{
					_method.Invoke(target, _method.GetParameters().Length == 1 ? new[] { sender } : new[] { sender, args });
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		readonly Dictionary<Sender, List<Subscription>> _subscriptions = new Dictionary<Sender, List<Subscription>>();

		public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Instance.Send(sender, message, args);

		void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));
			InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
		}

		public static void Send<TSender>(TSender sender, string message) where TSender : class => Instance.Send(sender, message);

		void IMessagingCenter.Send<TSender>(TSender sender, string message)
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));
			InnerSend(message, typeof(TSender), null, sender, null);
		}

		public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class =>
			Instance.Subscribe(subscriber, message, callback, source);

		void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
		{
			if (subscriber == null)
				throw new ArgumentNullException(nameof(subscriber));
			if (callback == null)
				throw new ArgumentNullException(nameof(callback));
			bool Filter(object sender, object args) => (source == null || ReferenceEquals(sender, source)) && sender is TSender;
			InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), callback, Filter);
		}

		public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class =>
			Instance.Subscribe(subscriber, message, callback, source);

		void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
		{
			if (subscriber == null)
				throw new ArgumentNullException(nameof(subscriber));
			if (callback == null)
				throw new ArgumentNullException(nameof(callback));
			bool Filter(object sender, object args) => (source == null || ReferenceEquals(sender, source)) && sender is TSender;
			InnerSubscribe(subscriber, message, typeof(TSender), null, callback, Filter);
		}

		public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);

		void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);

		public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender>(subscriber, message);

		void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), null, subscriber);

		void InnerSend(string message, Type senderType, Type argType, object sender, object args)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			List<Subscription> subscriptions;
			lock (_subscriptions)
			{
				if (!_subscriptions.TryGetValue(new Sender(message, senderType, argType), out List<Subscription> list))
					return;
				subscriptions = list.ToList();
			}
			foreach (Subscription subscription in subscriptions)
			{
				lock (_subscriptions)
				{
					if (!_subscriptions.TryGetValue(new Sender(message, senderType, argType), out List<Subscription> list) || !list.Contains(subscription))
						continue;
				}
				if (subscription.Subscriber != null)
					subscription.InvokeCallback(sender, args);
			}
		}

		void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, Delegate callback, Func<object, object, bool> filter)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			var key = new Sender(message, senderType, argType);
			var value = new Subscription(subscriber, callback, filter);
			lock (_subscriptions)
			{
				if (_subscriptions.TryGetValue(key, out List<Subscription> list))
					list.Add(value);
				else
					_subscriptions[key] = new List<Subscription> { value };
			}
		}

		void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
		{
			if (subscriber == null)
				throw new ArgumentNullException(nameof(subscriber));
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			var key = new Sender(message, senderType, argType);
			lock (_subscriptions)
			{
				if (!_subscriptions.TryGetValue(key, out List<Subscription> list))
					return;
				list.RemoveAll(sub => sub.Subscriber == null || ReferenceEquals(sub.Subscriber, subscriber));
				if (list.Count == 0)
					_subscriptions.Remove(key);
			}
		}
	}
}
