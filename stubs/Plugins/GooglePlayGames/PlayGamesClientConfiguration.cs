// Stand-in for Google Play Games' client configuration (GooglePlayGames.BasicApi.PlayGamesClientConfiguration and its Builder).

namespace GooglePlayGames.BasicApi
{
    /// <summary>Built and handed to PlayGamesPlatform.InitializeInstance, which ignores it.</summary>
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
