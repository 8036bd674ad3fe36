using Xunit;

namespace TalvoTia.Tests
{
    [Collection("Xamarin.Forms application")]
    public class SigninJobTests
    {
        [Fact]
        public void StartOpensTheSigninPage()
        {
            using var app = new AppSession();
            app.Sees("Mario Rossi");
        }
    }
}
