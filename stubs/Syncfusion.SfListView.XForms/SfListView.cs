// Stand-in for Syncfusion's SfListView (not served here): a vertical list that shows one view per
// item of ItemsSource, made from ItemTemplate. A tap runs TapCommand with ItemTappedEventArgs, and
// a drag raises ItemDragging and, with DragDropController.UpdateSource, moves the item in ItemsSource.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).ShowItems());

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        public static readonly BindableProperty DragStartModeProperty =
            BindableProperty.Create(nameof(DragStartMode), typeof(DragStartMode), typeof(SfListView), DragStartMode.None);

        public static readonly BindableProperty AutoFitModeProperty =
            BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);

        readonly StackLayout _items = new StackLayout();

        public SfListView()
        {
            Content = _items;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Executed on a tap with an <see cref="ItemTappedEventArgs"/> as its parameter.</summary>
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        /// <summary>Held for the XAML that sets it; this stand-in keeps no selection.</summary>
        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        /// <summary>None, the default, disables dragging: <see cref="SendItemDrag"/> then does nothing.</summary>
        public DragStartMode DragStartMode
        {
            get => (DragStartMode)GetValue(DragStartModeProperty);
            set => SetValue(DragStartModeProperty, value);
        }

        /// <summary>Held for the XAML that sets it; nothing is measured here.</summary>
        public AutoFitMode AutoFitMode
        {
            get => (AutoFitMode)GetValue(AutoFitModeProperty);
            set => SetValue(AutoFitModeProperty, value);
        }

        public DragDropController DragDropController { get; } = new DragDropController();

        public event EventHandler<ItemDraggingEventArgs> ItemDragging;

        /// <summary>Plays the renderer's part for a tap on <paramref name="item"/>: runs TapCommand.</summary>
        public void SendItemTapped(object item)
        {
            if (!Items().Contains(item))
            {
                throw new ArgumentException("The item is not in the list.", nameof(item));
            }

            var args = new ItemTappedEventArgs { ItemData = item };
            if (TapCommand?.CanExecute(args) == true)
            {
                TapCommand.Execute(args);
            }
        }

        /// <summary>
        /// Plays the renderer's part for a drag of the item at index <paramref name="from"/> (0-based) that is
        /// dropped at index <paramref name="to"/>: raises ItemDragging for the start and the drop, then, if
        /// DragDropController.UpdateSource is set, moves the item in ItemsSource. Nothing happens while
        /// DragStartMode is None, as no drag starts.
        /// </summary>
        public void SendItemDrag(int from, int to)
        {
            if (DragStartMode == DragStartMode.None)
            {
                return;
            }

            var items = Items();
            if (from < 0 || from >= items.Length || to < 0 || to >= items.Length)
            {
                throw new ArgumentOutOfRangeException(from < 0 || from >= items.Length ? nameof(from) : nameof(to));
            }

            var item = items[from];
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs { Action = DragAction.Start, ItemData = item, OldIndex = from, NewIndex = from });
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs { Action = DragAction.Drop, ItemData = item, OldIndex = from, NewIndex = to });

            if (DragDropController.UpdateSource && from != to && ItemsSource is IList list)
            {
                list.RemoveAt(from);
                list.Insert(to, item);
            }
        }

        object[] Items() => ItemsSource?.Cast<object>().ToArray() ?? new object[0];

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }

            if (newSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }

            ShowItems();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowItems();

        void ShowItems()
        {
            _items.Children.Clear();
            foreach (var item in Items())
            {
                var view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                _items.Children.Add(view);
            }
        }
    }
}
