/*
 * Drives the app through text commands on an AppSession and checks the screen text each command
 * returns. The tests cover sign-up, the debug page, offline answers served from stored responses,
 * and usage events. Each test creates its own session in a using declaration, so the session is
 * disposed when the test ends. Steps build on each other: switches toggled, profiles saved and
 * pages left open by one command shape what later commands see, so reordering them changes what
 * the assertions find.
 */
using System.Threading.Tasks;
using Xunit;

namespace Beltetro.Tests
{
    public class DebugTests
    {
        /// <summary>
        /// Fills the four sign-up entries in a fixed order, then taps the button and returns the
        /// screen after the tap. The company name is always Acme, so only the email and the two
        /// passwords vary between calls. The button is 'Sign Up' with a capital U, unlike the 'Sign
        /// up' link on the sign-in tab.
        /// </summary>
        static async Task<string> FillSignUp(AppSession s, string email, string password, string confirm)
        {
            await s.Do("type EmailEntry " + email);
            await s.Do("type PasswordEntry " + password);
            await s.Do("type ConfirmPasswordEntry " + confirm);
            await s.Do("type CompanyNameEntry Acme");
            return await s.Do("tap Sign Up");
        }

        [Fact]
        public async Task SignUp_Success_SavesTheEarlierEntriesAsProfileAndPrefillsSignIn()
        {
            using var s = new AppSession();
            // The server address and a username are typed on the sign-in tab before it is left;
            // after sign-up these earlier entries come back as a saved profile, which the
            // saved-logins pick further down selects.
            await s.Do("type ServerAddressEntry " + s.ServerUrl);
            await s.Do("type UsernameEntry olduser");
            var screen = await s.Do("tap Sign up");
            Assert.Contains("picker #CountriesPicker: United States", screen);
            // Before any field is filled, the sign-up button is disabled, and with a server
            // address known the country picker starts on United States.
            Assert.Contains("button Sign Up (disabled)", screen);
            await s.Do("pick CountriesPicker Germany");

            screen = await FillSignUp(s, "new.user@example.com", "Secret12", "Secret12");
            Assert.Contains("ALERT Sign Up: Check your email", screen);
            // Answering the alert returns to the sign-in tab with the new account filled in; the
            // eight stars match the eight characters of Secret12.
            screen = await s.Do("answer OK");
            Assert.Contains("tab* Sign in", screen);
            Assert.Contains("#UsernameEntry: new.user@example.com", screen);
            Assert.Contains("#PasswordEntry: ********", screen);
            Assert.Contains("EVENT: Application.Settings.SaveProfile", screen);
            // Picking the profile built from the earlier entries shows they were saved alongside
            // the new account.
            screen = await s.Do("pick SavedLoginsPicker olduser @ " + s.ServerUrl);
            Assert.Contains("#UsernameEntry: olduser", screen);

            // the new account signs in
            await s.Do("type UsernameEntry new.user@example.com");
            await s.Do("type PasswordEntry Secret12");
            // Reaching the workspace selector shows the server accepts the account just created.
            screen = await s.Do("tap Sign in");
            Assert.Contains("[WorkspaceSelectorPage]", screen);
        }

        [Fact]
        public async Task SignUp_Refusals_ShowTheServerReason_SignInGoesBack()
        {
            using var s = new AppSession();
            // no server address yet: no countries, nothing crashes
            var screen = await s.Do("tap Sign up");
            Assert.DoesNotContain("UNHANDLED", screen);
            // Without a server address, the country picker has no entries.
            Assert.Contains("picker #CountriesPicker: (none)", screen);
            // The sign-in tab is needed to type the address, and the sign-up page is then reopened
            // with the address set.
            await s.Do("tap Sign In");
            await s.Do("type ServerAddressEntry " + s.ServerUrl);
            await s.Do("tap Sign up");

            // Three refusals in turn: a password with no uppercase letter, a confirmation that
            // does not match, and an email that already has an account. Each alert carries its
            // reason after 'Error on Sign Up:' and must be answered before the next try.
            screen = await FillSignUp(s, "x@example.com", "secret12", "secret12");
            Assert.Contains("ALERT Error on Sign Up: Password requires an uppercase character.", screen);
            await s.Do("answer OK");
            screen = await FillSignUp(s, "x@example.com", "Secret12", "Secret13");
            Assert.Contains("ALERT Error on Sign Up: Password and confirmation do not match.", screen);
            await s.Do("answer OK");
            screen = await FillSignUp(s, "demo@example.com", "Secret12", "Secret12");
            Assert.Contains("ALERT Error on Sign Up: An account for demo@example.com already exists.", screen);
            screen = await s.Do("answer OK");
            // After OK on a refusal, the app stays on the sign-up page so the entries can be
            // corrected.
            Assert.Contains("[SignUpPage]", screen);

            screen = await s.Do("tap Sign In");
            Assert.Contains("[SettingsPage]", screen);
            Assert.DoesNotContain("[SignUpPage]", screen);
        }

        [Fact]
        public async Task DebugPage_SwitchesThemePopupLogAndVariables()
        {
            using var s = new AppSession();
            // The failed sign-in leaves its 401 answer, which the debug page then shows.
            await s.SignIn("demo", "Wrong1");
            var screen = await s.Do("tap Debug settings");
            Assert.Contains("== Debug settings [ObririoClientDebugPage]", screen);
            Assert.Contains("401 Wrong user name or password.", screen);

            // signed out, the countries answer stored by the sign-up page opens from the stored responses
            await s.Do("toggle AllowOfflineSwitch");
            await s.Do("back");
            await s.Do("tap Sign up");
            await s.Do("tap Sign In");
            await s.Do("tap Debug settings");
            await s.Do("tap Offline responses");
            // Opening the stored entry for the countries address shows its JSON body in an editor.
            Assert.Contains("editor: [{\"Code\":\"AT\"", await s.Do("tap " + s.ServerUrl + "/api/countries"));
            await s.Do("back");
            await s.Do("back");
            // With both switches on, the app is offline; the theme button flips between Dark and
            // Light on each tap, so two taps end on Light.
            screen = await s.Do("toggle IsOfflineSwitch");
            Assert.Contains("#AllowOfflineSwitch [on]", screen);
            Assert.Contains("#IsOfflineSwitch [on]", screen);
            Assert.Contains("THEME: Dark", await s.Do("tap Change theme"));
            Assert.Contains("THEME: Light", await s.Do("tap Change theme"));
            Assert.Contains("[ActionsPopupPage]", await s.Do("tap Test popup"));
            await s.Do("back");

            // Each variable is a name label, a number, then a value label; the regex allows any
            // whitespace and digits in between, so only the name-value pairing is checked.
            // Connected is False here after the failed sign-in.
            screen = await s.Do("tap Client variables");
            Assert.Matches(@"label Connected\s+\d+ label False", screen);
            Assert.Matches(@"label Allow offline\s+\d+ label True", screen);
            Assert.Matches(@"label Offline\s+\d+ label True", screen);
            Assert.Contains("label " + s.ServerUrl, screen);
            await s.Do("back");
            // Two backs are needed, one to leave the variables page and one to leave the debug
            // page.
            screen = await s.Do("back");
            Assert.Contains("[SettingsPage]", screen);
        }

        [Fact]
        public async Task Offline_VisitedScreensComeFromTheStoreWithTheServerStopped_ListAndDelete()
        {
            using var s = new AppSession();
            await s.OpenWorkspace();
            await s.Do("tap Settings");
            await s.Do("tap Debug settings");
            // Storing is allowed only once a workspace is open, so the two screens visited
            // afterwards, Sales overview and Products, are the ones expected from the store later.
            await s.Do("toggle AllowOfflineSwitch");
            await s.Do("back");
            await s.Do("tap Home");
            await s.Do("tap Sales overview");
            await s.Do("tap Home");
            await s.Do("tap Products");

            await s.Do("tap Settings");
            await s.Do("tap Debug settings");
            // The app is switched offline before the server stops, so the later loads must come
            // from stored answers.
            await s.Do("toggle IsOfflineSwitch");
            s.StopServer();
            await s.Do("back");
            await s.Do("tap Home");
            var screen = await s.Do("tap Sales overview");
            // '8 products' and the Office chair cell can only come from stored answers, since the
            // server no longer runs.
            Assert.Contains("label 8 products", screen);
            await s.Do("tap Home");
            screen = await s.Do("tap Products");
            Assert.Contains("cell 1,0 Office chair", screen);
            // a data set never visited: its reason, not a cancellation
            await s.Do("tap Home");
            await s.Do("tap Orders");
            // The alert names the address that was never stored, here the actions of dataset 2.
            Assert.Contains("ALERT Error on loading data: Not available offline: /api/workspaces/1/datasets/2/actions", await s.Do("tap Orders list"));
            await s.Do("answer OK");

            await s.Do("tap Settings");
            screen = await s.Do("tap Debug settings");
            // The debug page lists each dataset answer that was served offline.
            Assert.Contains("/datasets/1/data: offline answer", screen);
            screen = await s.Do("tap Offline responses");
            Assert.Contains("label " + s.ServerUrl + "/api/workspaces/1/datasets/1/data", screen);
            // The stored data request is a POST, and the list shows its method next to its
            // address.
            Assert.Contains("label POST", screen);
            screen = await s.Do("tap " + s.ServerUrl + "/api/workspaces/1/datasets/1/data");
            Assert.Contains("editor: {\"Rows\":", screen);
            await s.Do("back");
            await s.Do("back");
            // a workspace whose dashboards were never stored: its reason, and the app still answers
            await s.Do("back");
            await s.Do("tap Select workspace");
            Assert.Contains("ALERT Error on loading workspace dashboards: Not available offline", await s.Do("tap Northwind Services"));
            await s.Do("answer OK");
            // From the workspace selector, the sign-in tab leads back to the debug page. After
            // deleting, no list row is left, checked by the absence of ' row' in the screen text.
            await s.Do("tap Sign in");
            await s.Do("tap Debug settings");
            await s.Do("tap Delete offline data");
            screen = await s.Do("tap Offline responses");
            Assert.DoesNotContain(" row", screen);
        }

        [Fact]
        public async Task UsageEvents_ReachTheEventTracker()
        {
            using var s = new AppSession();
            // Start events are written before any command runs, so they are read from the
            // session's whole output rather than from a returned screen.
            Assert.Contains("EVENT: Application.Start {}", s.Output.ToString());
            Assert.Contains("EVENT: Application.Settings.Start {}", s.Output.ToString());
            await s.Do("type ServerAddressEntry " + s.ServerUrl);
            await s.Do("type UsernameEntry eventuser");
            Assert.Contains("EVENT: Application.Settings.SaveProfile {}", await s.Do("tap Save profile"));
            // The profile saved just above is picked and then deleted; the delete event appears
            // only once the confirm alert is answered with Delete.
            await s.Do("pick SavedLoginsPicker eventuser @ " + s.ServerUrl);
            await s.Do("tap Delete profile");
            Assert.Contains("EVENT: Application.Settings.DeleteProfile {}", await s.Do("answer Delete"));
            Assert.Contains("EVENT: Application.NavigationSettings.Appearing {}", await s.Do("tap Navigation"));
            await s.Do("tap Sign in");
            // SignIn with no arguments uses the session's default login.
            var screen = await s.SignIn();
            Assert.Contains("EVENT: Application.Settings.Login {}", screen);
            // Opening a workspace from the selector leaves the settings tabs, which raises their
            // Disappearing event.
            Assert.Contains("EVENT: Application.SettingsTabsPage.Disappearing {}", await s.Do("tap Demo Trading"));
            // One background command yields both the Sleep and the Resume event in the same screen
            // text.
            screen = await s.Do("background");
            Assert.Contains("EVENT: Application.Sleep {}", screen);
            Assert.Contains("EVENT: Application.Resume {}", screen);
        }
    }
}
