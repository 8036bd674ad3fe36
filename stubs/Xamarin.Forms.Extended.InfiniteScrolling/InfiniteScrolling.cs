// Stands in for Xamarin.Forms.Extended.InfiniteScrolling: a collection that loads more through its callbacks when a list shows its last item.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    interface IInfiniteScrollLoader
    {
        bool CanLoadMore { get; }

        Task LoadMoreAsync();
    }

    public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader
    {
        public Func<bool> OnCanLoadMore { get; set; }

        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        bool IInfiniteScrollLoader.CanLoadMore => OnLoadMore != null && (OnCanLoadMore?.Invoke() ?? true);

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        async Task IInfiniteScrollLoader.LoadMoreAsync()
        {
            var items = await OnLoadMore();
            if (items != null)
            {
                AddRange(items);
            }
        }
    }

    // Attached to a ListView: when the list shows its last item, the items source loads more.
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty IsLoadingMoreProperty =
            BindableProperty.Create(nameof(IsLoadingMore), typeof(bool), typeof(InfiniteScrollBehavior), false, BindingMode.OneWayToSource);

        ListView listView;

        public bool IsLoadingMore
        {
            get => (bool)GetValue(IsLoadingMoreProperty);
            private set => SetValue(IsLoadingMoreProperty, value);
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            listView = bindable;
            // A behavior has no binding context of its own: it binds against the list's.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += HandleBindingContextChanged;
            bindable.ItemAppearing += HandleItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.BindingContextChanged -= HandleBindingContextChanged;
            bindable.ItemAppearing -= HandleItemAppearing;
            listView = null;
            base.OnDetachingFrom(bindable);
        }

        void HandleBindingContextChanged(object sender, EventArgs e) => BindingContext = listView?.BindingContext;

        async void HandleItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsLoadingMore || !(listView?.ItemsSource is IInfiniteScrollLoader loader) || !loader.CanLoadMore)
            {
                return;
            }
            var items = listView.ItemsSource.Cast<object>().ToList();
            if (items.Count == 0 || !Equals(e.Item, items[items.Count - 1]))
            {
                return;
            }

            IsLoadingMore = true;
            try
            {
                await loader.LoadMoreAsync();
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
    }
}
