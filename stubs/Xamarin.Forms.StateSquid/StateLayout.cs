// Stands in for Xamarin.Forms.StateSquid: a layout shows the state views of its current state in place of its own children.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.StateSquid
{
    public enum State
    {
        None,
        Loading,
        Success,
        Empty,
        Error,
        Custom
    }

    public class StateView : ContentView
    {
        public static readonly BindableProperty StateKeyProperty =
            BindableProperty.Create(nameof(StateKey), typeof(State), typeof(StateView), State.None);

        public static readonly BindableProperty CustomStateKeyProperty =
            BindableProperty.Create(nameof(CustomStateKey), typeof(string), typeof(StateView));

        public static readonly BindableProperty RepeatCountProperty =
            BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(StateView), 0);

        public static readonly BindableProperty RepeatTemplateProperty =
            BindableProperty.Create(nameof(RepeatTemplate), typeof(DataTemplate), typeof(StateView));

        public State StateKey
        {
            get => (State)GetValue(StateKeyProperty);
            set => SetValue(StateKeyProperty, value);
        }

        public string CustomStateKey
        {
            get => (string)GetValue(CustomStateKeyProperty);
            set => SetValue(CustomStateKeyProperty, value);
        }

        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }

        public DataTemplate RepeatTemplate
        {
            get => (DataTemplate)GetValue(RepeatTemplateProperty);
            set => SetValue(RepeatTemplateProperty, value);
        }
    }

    public static class StateLayout
    {
        public static readonly BindableProperty CurrentStateProperty =
            BindableProperty.CreateAttached("CurrentState", typeof(State), typeof(StateLayout), State.None,
                propertyChanged: (bindable, oldValue, newValue) => ShowState(bindable as Layout<View>, (State)newValue));

        public static readonly BindableProperty StateViewsProperty =
            BindableProperty.CreateAttached("StateViews", typeof(IList<StateView>), typeof(StateLayout), null,
                defaultValueCreator: bindable => new List<StateView>());

        // The layout's own children, kept aside while a state view stands in their place.
        static readonly BindableProperty OwnChildrenProperty =
            BindableProperty.CreateAttached("OwnChildren", typeof(IList<View>), typeof(StateLayout), null);

        public static State GetCurrentState(BindableObject bindable) => (State)bindable.GetValue(CurrentStateProperty);

        public static void SetCurrentState(BindableObject bindable, State value) => bindable.SetValue(CurrentStateProperty, value);

        public static IList<StateView> GetStateViews(this BindableObject bindable) => (IList<StateView>)bindable.GetValue(StateViewsProperty);

        public static void SetStateViews(BindableObject bindable, IList<StateView> value) => bindable.SetValue(StateViewsProperty, value);

        static void ShowState(Layout<View> layout, State state)
        {
            if (layout == null)
            {
                return;
            }

            var ownChildren = (IList<View>)layout.GetValue(OwnChildrenProperty);
            if (ownChildren == null)
            {
                ownChildren = layout.Children.ToList();
                layout.SetValue(OwnChildrenProperty, ownChildren);
            }

            // Set back to None, a layout without children of its own shows its Success view: its
            // callers (the balance and welcome boxes) set None once their content is loaded.
            var key = state == State.None && ownChildren.Count == 0 ? State.Success : state;
            var stateViews = (layout.GetStateViews() ?? new List<StateView>()).Where(v => v.StateKey == key).ToList();
            var shown = new List<View>();
            foreach (var stateView in stateViews)
            {
                if (stateView.RepeatTemplate != null && stateView.RepeatCount > 0)
                {
                    shown.AddRange(Enumerable.Range(0, stateView.RepeatCount).Select(_ => (View)stateView.RepeatTemplate.CreateContent()));
                }
                else
                {
                    shown.Add(stateView);
                }
            }

            layout.Children.Clear();
            foreach (var view in stateViews.Count > 0 ? shown : ownChildren)
            {
                layout.Children.Add(view);
            }
        }
    }
}
