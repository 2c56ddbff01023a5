/*
 * Gives view models the current application as App, or null otherwise.
 */
using System;
using Xamarin.Forms;

namespace Beltetro.Common
{
    [Serializable]
    public class ViewModelBase : ModelBase
    {
        public App App
        {
            get { return Application.Current as App; }
        }
    }
}
