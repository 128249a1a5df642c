/*
 * Checks the empty-form case: with no server address, tapping the login button must keep the login
 * page and ask for both user name and password.
 */
using Xunit;

namespace KidsBookTeacher.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginPageAndAsksForBothFields()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(null, "tap Acceder", "pick 1");

                Assert.Contains("== LoginPage", output);
                Assert.Contains("entry UserEntry", output);
                Assert.Contains("Debe escribir su usuario y contraseña", output);
            }
        }
    }
}
