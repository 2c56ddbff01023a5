/*
 * Checks each text change and sets the entry's text back to its previous value when the new text
 * holds a character that is not a digit.
 */
using System.Linq;
using Xamarin.Forms;

namespace Beltetro.Behaviors
{
    /// <summary>
    /// Lets only digits be typed into an entry; any other input is undone.
    /// </summary>
    public class NumericValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += Entry_TextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= Entry_TextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text passes, so the entry can be cleared. '-' and '.' fail, so only whole
            // non-negative numbers remain; for example, typing "12a" restores "12".
            if (!string.IsNullOrEmpty(e.NewTextValue) && !e.NewTextValue.All(char.IsDigit))
                ((Entry)sender).Text = e.OldTextValue;
        }
    }
}
