/*
 * A detail content page whose Appearing handler clears FirstAppearing the first time it runs.
 */
using System;
using OBRIRIO.WEB.Shared.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainDetailPage : ContentPage
    {
        private bool FirstAppearing = true;
        public MainDetailPage()
        {
            InitializeComponent();
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            // Later appearances find the flag false and do nothing.
            if ( FirstAppearing )
            {
                FirstAppearing = false;
            }          
        }
    }
}
