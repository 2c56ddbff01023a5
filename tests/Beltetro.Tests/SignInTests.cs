/*
 * Checks the sign-in tab. A wrong password or an unreachable address shows its reason and stays on
 * the tab. Saved profiles can be listed, picked and deleted. Signing out forgets the workspaces,
 * and settings come back after a restart. Picking a profile that no longer exists makes Do throw
 * DeviceCommandException, whose message lists the profiles left.
 */
using System.Threading.Tasks;
using DeviceStandIn;
using Xunit;

namespace Beltetro.Tests
{
    public class SignInTests
    {
        [Fact]
        public async Task SignIn_WrongPasswordOrUnreachableServer_ShowsTheReasonAndStays_RightOneConnects()
        {
            using var s = new AppSession();
            // The wrong password yields a general 'Unable to connect.' line and, separately, the
            // reason.
            var screen = await s.SignIn("demo", "Wrong1");
            Assert.Contains("label Unable to connect.", screen);
            Assert.Contains("Wrong user name or password", screen);
            Assert.Contains("tab* Sign in", screen);

            // a mistyped address: the client's error is shown, nothing crashes
            await s.Do("type ServerAddressEntry http://127.0.0.1:1");
            await s.Do("type PasswordEntry Demo123");
            screen = await s.Do("tap Sign in");
            // The regex needs the failing address to appear in the error text after 'Unable to
            // connect.'
            Assert.Matches(@"label Unable to connect\. .*http://127\.0\.0\.1:1/", screen);
            Assert.DoesNotContain("UNHANDLED", screen);
            Assert.Contains("tab* Sign in", screen);

            // the right address: connected, on the workspace tab
            await s.Do("type ServerAddressEntry " + s.ServerUrl);
            // The first tap moves to the workspace tab; tapping Sign in again returns to the
            // sign-in tab, which now shows Connected.
            Assert.Contains("tab* Select workspace", await s.Do("tap Sign in"));
            Assert.Contains("label Connected", await s.Do("tap Sign in"));
        }

        [Fact]
        public async Task Profiles_SaveListPickAndDeleteAfterConfirming()
        {
            using var s = new AppSession();
            // Profiles are listed as 'user @ server', so these strings are exactly the picker
            // entries.
            var demo = "demo @ " + s.ServerUrl;
            var anna = "anna @ " + s.ServerUrl;
            await s.Do("type ServerAddressEntry " + s.ServerUrl);
            await s.Do("type UsernameEntry demo");
            await s.Do("type PasswordEntry Demo123");
            await s.Do("tap Save profile");
            await s.Do("type UsernameEntry anna");
            await s.Do("type PasswordEntry Anna2024");
            await s.Do("tap Save profile");

            // The address is changed before picking, so the pick visibly restores the saved
            // address.
            await s.Do("type ServerAddressEntry http://elsewhere");
            var screen = await s.Do("pick SavedLoginsPicker " + demo);
            Assert.Contains("#ServerAddressEntry: " + s.ServerUrl, screen);
            Assert.Contains("#UsernameEntry: demo", screen);
            // Seven stars for the seven characters of Demo123.
            Assert.Contains("#PasswordEntry: *******", screen);

            screen = await s.Do("tap Delete profile");
            Assert.Contains($"ALERT Delete: Delete selected profile: '{demo}'", screen);
            // Cancel keeps the profile; switching to anna and back confirms demo is still listed.
            await s.Do("answer Cancel");
            await s.Do("pick SavedLoginsPicker " + anna);
            screen = await s.Do("pick SavedLoginsPicker " + demo);
            Assert.Contains("#SavedLoginsPicker: " + demo, screen);

            await s.Do("tap Delete profile");
            await s.Do("answer Delete");
            var e = await Assert.ThrowsAsync<DeviceCommandException>(() => s.Do("pick SavedLoginsPicker " + demo));
            // The failed pick's message lists the remaining choices, so anna appearing there shows
            // only demo was removed.
            Assert.Contains(anna, e.Message);
        }

        [Fact]
        public async Task SignOut_ShowsDisconnectedAndForgetsTheWorkspaces()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            // Once a workspace is open, settings are reached through the drawer.
            await s.Do("tap drawer");
            await s.Do("tap Settings");
            var screen = await s.Do("tap Sign out");
            Assert.Contains("label Disconnected", screen);

            screen = await s.Do("tap Select workspace");
            Assert.DoesNotContain("Demo Trading", screen);

            // the saved login signs in again, but no workspace is active any more
            await s.Do("back");
            // After the restart, the saved login leads to the workspace selector with no dashboard
            // open.
            s.Restart();
            screen = s.Device.Screen();
            Assert.Contains("[WorkspaceSelectorPage]", screen);
            Assert.DoesNotContain("Sales overview", screen);
        }

        [Fact]
        public async Task Settings_AreSavedWhenTheTabsClose_RestoredAtTheNextStart()
        {
            using var s = new AppSession();
            await s.SignIn();
            await s.Do("tap Navigation");
            // Each setting is changed from its default; after the restart, the assertions read the
            // changed values. Dashboard items and Show paging/fulltext are left untouched, so
            // their on state is checked as a default that survives.
            await s.Do("toggle Dashboards");
            await s.Do("toggle Hide Toolbar");
            await s.Do("type Remeber last X steps 5");
            await s.Do("tap Appearance");
            var screen = await s.Do("pick ThemePicker Dark");
            Assert.Contains("THEME: Dark", screen);
            await s.Do("toggle Show list instead of table");
            await s.Do("toggle Better looking dashboard");
            await s.Do("tap Select workspace");
            // Opening a workspace closes the settings tabs, which is when these settings are
            // saved.
            screen = await s.Do("tap Demo Trading");
            Assert.Contains("[ObririoCustomerDashItemsPage]", screen);
            Assert.DoesNotContain("tool Refresh", screen); // the toolbar is hidden

            s.Restart();
            // The theme is applied during start, so it shows in the start output rather than in a
            // later screen.
            Assert.Contains("THEME: Dark", s.Device.StartOutput);
            Assert.DoesNotContain("tool Refresh", s.Device.Screen());
            await s.Do("tap drawer");
            await s.Do("tap Settings");
            screen = await s.Do("tap Navigation");
            Assert.Matches(@"label Dashboards\s+\d+ switch \[off\]", screen);
            Assert.Matches(@"label Dashboard items\s+\d+ switch \[on\]", screen);
            Assert.Matches(@"label Hide Toolbar\s+\d+ switch \[on\]", screen);
            Assert.Contains("entry: 5", screen);
            screen = await s.Do("tap Appearance");
            Assert.Contains("#ThemePicker: Dark", screen);
            Assert.Matches(@"label Show paging/fulltext\s+\d+ switch \[on\]", screen);
            Assert.Matches(@"label Show list instead of table\s+\d+ switch \[on\]", screen);
            Assert.Matches(@"label Better looking dashboard\s+\d+ switch \[off\]", screen);
        }
    }
}
