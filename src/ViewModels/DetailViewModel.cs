/*
 * Declares a detail view model that only calls the NavigationViewModel constructor.
 */
namespace Beltetro.ViewModels
{
    class DetailViewModel : NavigationViewModel
    {
        public DetailViewModel():base()
        {
        }
    }
}
