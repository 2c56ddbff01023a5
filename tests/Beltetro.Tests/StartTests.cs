/*
 * Checks that the first start shows a progress page and then the sign-in tabs, and that after a
 * workspace is opened, a restart goes straight to its dashboard without the settings page.
 */
using System.Threading.Tasks;
using Xunit;

namespace Beltetro.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task NewUserSeesSplashThenSignInTabs_SavedLoginGoesStraightToDashboard()
        {
            using var s = new AppSession();
            Assert.Contains("[ProgressPage]", s.Device.StartOutput);
            Assert.Contains("[SettingsPage]", s.Device.Screen());

            var screen = await s.OpenWorkspace();
            Assert.Contains("== Sales overview [ObririoCustomerDashItemsPage]", screen);

            s.Restart();
            Assert.DoesNotContain("[SettingsPage]", s.Device.StartOutput);
            Assert.Contains("== Sales overview [ObririoCustomerDashItemsPage]", s.Device.Screen());
        }
    }
}
