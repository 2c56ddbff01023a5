/*
 * Resolves the event named by EventName on the view's runtime type by reflection when attached,
 * builds a handler of that event's own delegate type bound to OnEvent, and subscribes it.
 * Detaching unsubscribes that handler and drops every reference to the view. The binding context
 * is copied from the view so that Command and CommandParameter bindings resolve against the view's
 * data.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Beltetro.Behaviors
{
    /// <summary>
    /// Runs a command when the named event of the view is raised. The command gets
    /// CommandParameter when one is set, otherwise the event's arguments.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private View associatedView;
        private EventInfo eventInfo;
        private Delegate eventHandler;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// It is read only in OnAttachedTo, so it must be set before the behavior is attached;
        /// changing it afterwards has no effect.
        /// </summary>
        public string EventName { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            associatedView = bindable;

            // A behavior does not inherit the binding context of its view, so it follows it here.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += View_BindingContextChanged;

            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // An unknown event name fails at attach time, not silently when the event would have
            // fired.
            if (eventInfo == null)
                throw new ArgumentException($"{nameof(EventToCommandBehavior)}: no event '{EventName}' on {bindable.GetType().Name}");

            var onEvent = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent takes (object, object), so it binds to a handler type only when both of its
            // parameters are reference types; otherwise CreateDelegate throws.
            eventHandler = onEvent.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // eventInfo is still null when attaching failed on an unknown event name, and then
            // there is nothing to remove.
            eventInfo?.RemoveEventHandler(bindable, eventHandler);
            bindable.BindingContextChanged -= View_BindingContextChanged;
            eventInfo = null;
            eventHandler = null;
            associatedView = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        private void View_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = associatedView.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // A null CommandParameter also falls back to the event's arguments. For example, an
            // ItemTapped event with no parameter set passes its ItemTappedEventArgs.
            var parameter = CommandParameter ?? eventArgs;
            // A command whose CanExecute is false ignores the event without any error.
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
