using MelriLor.Core;
using Xunit;
using Localisation = MelriLor.Localisation.Localisation;

namespace Game.Tests
{
    public class LocalisationTests : Fresh
    {
        [Fact]
        public void TranslatesFromTheStringTableFillingParametersAndShowsAMissingKeyAsItself()
        {
            var localisation = Singleton<Localisation>.Instance;

            Assert.True(localisation.StringsLoaded);
            Assert.Equal("English", localisation.CurrentLanguage);
            Assert.Equal("12 points", localisation.TranslateWithParameter("PVP_POINT_MULTIPLE", 12));
            Assert.Equal("NO_SUCH_KEY", localisation.Translate("NO_SUCH_KEY"));
        }
    }
}
