using Xunit;

namespace Talreren.Tests
{
    public class StartAndSignInTests
    {
        [Theory]
        [InlineData("Origin", "BurgerMainPage")]
        [InlineData("Nortara", "[MainPage")]
        [InlineData("SolneVia", "AppShell")]
        public void FirstLaunchGoesThroughPermissionAndLoadingToLoginThenTheBrandsLayout(string brand, string layout)
        {
            using var app = new AppRun();

            var output = app.Run(brand, AppRun.SignIn);

            var permission = output.IndexOf("[PermissionPage]");
            var loading = output.IndexOf("[LoadingPage]");
            var login = output.IndexOf("LoginPage]");
            Assert.True(permission >= 0 && permission < loading && loading < login, output);
            Assert.Contains(layout, output.Substring(login));
        }
    }
}
