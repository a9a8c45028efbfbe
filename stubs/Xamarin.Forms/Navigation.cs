// Stands in for Xamarin.Forms: INavigation, NavigationProxy and the navigation event arguments.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public interface INavigation
	{
		IReadOnlyList<Page> ModalStack { get; }

		IReadOnlyList<Page> NavigationStack { get; }

		void InsertPageBefore(Page page, Page before);

		Task<Page> PopAsync();

		Task<Page> PopAsync(bool animated);

		Task<Page> PopModalAsync();

		Task<Page> PopModalAsync(bool animated);

		Task PopToRootAsync();

		Task PopToRootAsync(bool animated);

		Task PushAsync(Page page);

		Task PushAsync(Page page, bool animated);

		Task PushModalAsync(Page page);

		Task PushModalAsync(Page page, bool animated);

		void RemovePage(Page page);
	}

	public interface IPageContainer<out T> where T : Page
	{
		T CurrentPage { get; }
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class NavigationProxy : INavigation
	{
		INavigation _inner;
		readonly Lazy<List<Page>> _modalStack = new Lazy<List<Page>>(() => new List<Page>());
		readonly Lazy<List<Page>> _pushStack = new Lazy<List<Page>>(() => new List<Page>());

		public INavigation Inner
		{
			get => _inner;
			set
			{
				if (_inner == value)
					return;
				_inner = value;
				if (ReferenceEquals(_inner, null))
				{
					_pushStack.Value.Clear();
					_modalStack.Value.Clear();
					return;
				}
				if (_pushStack.IsValueCreated && _pushStack.Value.Count > 0)
				{
					foreach (Page page in _pushStack.Value)
						_inner.PushAsync(page);
					_pushStack.Value.Clear();
				}
				if (_modalStack.IsValueCreated && _modalStack.Value.Count > 0)
				{
					foreach (Page page in _modalStack.Value)
						_inner.PushModalAsync(page);
					_modalStack.Value.Clear();
				}
			}
		}

		public void InsertPageBefore(Page page, Page before) => OnInsertPageBefore(page, before);

		public IReadOnlyList<Page> ModalStack => GetModalStack();

		public IReadOnlyList<Page> NavigationStack => GetNavigationStack();

		public Task<Page> PopAsync() => OnPopAsync(true);

		public Task<Page> PopAsync(bool animated) => OnPopAsync(animated);

		public Task<Page> PopModalAsync() => OnPopModal(true);

		public Task<Page> PopModalAsync(bool animated) => OnPopModal(animated);

		public Task PopToRootAsync() => OnPopToRootAsync(true);

		public Task PopToRootAsync(bool animated) => OnPopToRootAsync(animated);

		public Task PushAsync(Page root) => PushAsync(root, true);

		public Task PushAsync(Page root, bool animated)
		{
			if (root.RealParent != null)
				throw new InvalidOperationException("Page must not already have a parent.");
			return OnPushAsync(root, animated);
		}

		public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

		public Task PushModalAsync(Page modal, bool animated)
		{
			if (modal.RealParent != null && !(modal.RealParent is IApplicationController))
				throw new InvalidOperationException("Page must not already have a parent.");
			return OnPushModal(modal, animated);
		}

		public void RemovePage(Page page) => OnRemovePage(page);

		protected virtual IReadOnlyList<Page> GetModalStack() => _inner == null ? _modalStack.Value : _inner.ModalStack;

		protected virtual IReadOnlyList<Page> GetNavigationStack() => _inner == null ? _pushStack.Value : _inner.NavigationStack;

		protected virtual void OnInsertPageBefore(Page page, Page before)
		{
			if (_inner == null)
			{
				int index = _pushStack.Value.IndexOf(before);
				if (index == -1)
					throw new ArgumentException("before must be in the pushed stack of the current context");
				_pushStack.Value.Insert(index, page);
			}
			else
			{
				_inner.InsertPageBefore(page, before);
			}
		}

		protected virtual Task<Page> OnPopAsync(bool animated) => _inner == null ? Task.FromResult(Pop()) : _inner.PopAsync(animated);

		protected virtual Task<Page> OnPopModal(bool animated) => _inner == null ? Task.FromResult(PopModal()) : _inner.PopModalAsync(animated);

		protected virtual Task OnPopToRootAsync(bool animated)
		{
			if (_inner == null)
			{
				if (_pushStack.Value.Count > 0)
					_pushStack.Value.RemoveRange(1, _pushStack.Value.Count - 1);
				return Task.FromResult<Page>(null);
			}
			return _inner.PopToRootAsync(animated);
		}

		protected virtual Task OnPushAsync(Page page, bool animated)
		{
			if (_inner == null)
			{
				_pushStack.Value.Add(page);
				return Task.FromResult(page);
			}
			return _inner.PushAsync(page, animated);
		}

		protected virtual Task OnPushModal(Page modal, bool animated)
		{
			if (_inner == null)
			{
				_modalStack.Value.Add(modal);
				return Task.FromResult<object>(null);
			}
			return _inner.PushModalAsync(modal, animated);
		}

		protected virtual void OnRemovePage(Page page)
		{
			if (_inner == null)
				_pushStack.Value.Remove(page);
			else
				_inner.RemovePage(page);
		}

		Page Pop()
		{
			List<Page> list = _pushStack.Value;
			// An empty push stack gives null in this stub. Xamarin.Forms reads the last element
			// without a count check, so it throws ArgumentOutOfRangeException before any task is
			// returned.
			if (list.Count == 0)
				return null;
			Page result = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return result;
		}

		Page PopModal()
		{
			List<Page> list = _modalStack.Value;
			// An empty modal stack gives null here too, where Xamarin.Forms throws
			// ArgumentOutOfRangeException.
			if (list.Count == 0)
				return null;
			Page result = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return result;
		}
	}

	public class NavigationEventArgs : EventArgs
	{
		public NavigationEventArgs(Page page) => Page = page ?? throw new ArgumentNullException(nameof(page));

		public Page Page { get; }
	}

	public class PoppedToRootEventArgs : NavigationEventArgs
	{
		public PoppedToRootEventArgs(Page page, IEnumerable<Page> poppedPages) : base(page) => PoppedPages = poppedPages ?? throw new ArgumentNullException(nameof(poppedPages));

		public IEnumerable<Page> PoppedPages { get; }
	}

	public abstract class ModalEventArgs : EventArgs
	{
		protected ModalEventArgs(Page modal) => Modal = modal;

		public Page Modal { get; }
	}

	public class ModalPushingEventArgs : ModalEventArgs
	{
		public ModalPushingEventArgs(Page modal) : base(modal)
		{
		}
	}

	public class ModalPushedEventArgs : ModalEventArgs
	{
		public ModalPushedEventArgs(Page modal) : base(modal)
		{
		}
	}

	public class ModalPoppingEventArgs : ModalEventArgs
	{
		public ModalPoppingEventArgs(Page modal) : base(modal)
		{
		}

		public bool Cancel { get; set; }
	}

	public class ModalPoppedEventArgs : ModalEventArgs
	{
		public ModalPoppedEventArgs(Page modal) : base(modal)
		{
		}
	}
}
