/*
 * A Xamarin.Forms view that holds a nullable date-time, splits it into a date part, a time part
 * and a null flag, and binds its own XAML to itself. Setting DateTimeValue pushes values into the
 * other properties. Setting DateValue or TimeValue rebuilds the stored value but raises no change
 * event for DateTimeValue.
 */
using System;
using Beltetro.Layouts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeView : ContentView
    {
        private bool _ValueIsNull;

        public bool ValueIsNull
        {
            get { return _ValueIsNull; }
            set
            {
                if (value != _ValueIsNull)
                {
                    _ValueIsNull = value;

                    // Clearing DateTimeValue re-enters this setter with the same value, and the
                    // inequality check stops that from looping.
                    if (DateTimeValue != null && value == true)
                        DateTimeValue = null;

                    OnPropertyChanged(nameof(ValueIsNull));
                }
            }
        }

        private DateTime? _DateTimeValue;

        public DateTime? DateTimeValue
        {
            get { return _DateTimeValue; }
            set
            {
                _DateTimeValue = value;
                ValueIsNull = value == null;
                DateValue = value == null ? DateTime.MinValue : value.Value.Date;
                // Milliseconds are dropped, so 14:30:15.250 becomes 14:30:15.
                TimeValue = value == null ? TimeSpan.Zero : new TimeSpan(value.Value.Hour, value.Value.Minute, value.Value.Second);

                OnPropertyChanged(nameof(DateTimeValue));

                // The DateValue and TimeValue setters overwrite the backing field with their sum,
                // so this puts back the exact value, null included.
                _DateTimeValue = value;
            }
        }

        private DateTime _DateValue;
        public DateTime DateValue
        {
            get { return _DateValue; }
            set
            {
                _DateValue = value;
                OnPropertyChanged(nameof(DateValue));

                // A midnight date plus a 9h15m TimeValue gives that date at 09:15.
                _DateTimeValue = _DateValue + _TimeValue;
            }
        }

        private TimeSpan _TimeValue;
        private TimeSpan ZeroTimespan = TimeSpan.Zero;
        public TimeSpan TimeValue
        {
            get { return _TimeValue; }
            set
            {
                _TimeValue = value;
                OnPropertyChanged(nameof(TimeValue));

                _DateTimeValue = _DateValue + _TimeValue;
            }
        }

        public DateTimeView()
        {
            InitializeComponent();
            
            // The XAML bindings resolve against this view's own properties.
            BindingContext = this;
        }
    }
}
