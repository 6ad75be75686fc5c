/*
 * Starts the app, types a username, and checks the login view shows it, a password field and a
 * disabled sign-in button.
 */
using Xunit;

namespace Mobile.Core.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppStartsOnTheSignInPage()
        {
            // Disposing the harness in the using block runs even when an assertion throws.
            using (var app = AppHarness.Start())
            {
                var screen = app.Run("type Username anna");

                Assert.Contains("== LoginView ==", screen);
                Assert.Contains("Username: anna", screen);
                Assert.Contains("Password:", screen);
                Assert.Contains("[SIGN IN] (disabled)", screen);
            }
        }
    }
}
