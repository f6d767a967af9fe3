using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Screens and navigation: popups and the back key, game areas, the tutorial, SmartText, the language.</summary>
    public class ScreensTests : GameRun
    {
        static SceneTransitionManager Scenes { get { return App.Get<SceneTransitionManager>(); } }

        /// <summary>The device's back key, pressed for one frame, then a few frames for the scene loads.</summary>
        static void Back()
        {
            FrameLoop.PressKey(KeyCode.Escape);
            RunFor(0.2f);
        }

        static T Find<T>(string name) where T : Component
        {
            return Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);
        }

        [Fact]
        public void PopupsStackOverTheGameScreenAndTheBackKeyClosesThemTopFirstThenAsksToExit()
        {
            Boot();
            Assert.Equal(SceneTransitionManager.ScreenType.Game, Scenes.CurrentScreenType);
            Assert.False(Scenes.IsPopupVisible);

            Find<TopBar>("m_topbar").OnSettingsClicked();
            RunFor(0.2f);
            var settings = Scenes.GetCurrentPopup<SettingsPopup>();
            Assert.NotNull(settings);
            Assert.Equal(PopupType.Settings, Scenes.CurrentPopupType);
            Assert.Equal("SettingsPopup", SceneManager.GetActiveScene().name);

            Find<SettingsTab>("SettingsContent").OnLanguage();
            RunFor(0.2f);
            var languages = Scenes.GetCurrentPopup<LanguageSelectionPopup>();
            Assert.NotNull(languages);
            Assert.Same(settings, Scenes.PreviousPopup);
            Assert.True(languages.PopupCanvas.sortingOrder > settings.PopupCanvas.sortingOrder);

            Back();
            Assert.Equal(PopupType.Settings, Scenes.CurrentPopupType);
            Assert.Same(settings, Scenes.CurrentPopup);
            Assert.True(languages == null, "the closed popup's scene was not unloaded");

            Back();
            Assert.False(Scenes.IsPopupVisible);
            Assert.Equal(PopupType.None, Scenes.CurrentPopupType);

            Back();
            Assert.Equal(PopupType.ExitConfirmation, Scenes.CurrentPopupType);
            Back();
            Assert.False(Scenes.IsPopupVisible);
            Assert.Equal(ExitConfirmationPopup.Result.Cancel, ExitConfirmationPopup.PopupResult);
        }
    
        [Fact]
        public void TheTutorialStartsWhenTwoRoomsAreOwnedUnlocksTheInboxWaitsForTheSettingsAndIsSavedAsDone()
        {
            Boot();
            var tutorials = App.Get<TutorialManager>();
            var inbox = App.Get<GameAreaManager>().GetArea(GameAreas.Inbox);
            RunFor(0.5f);
            Assert.False(tutorials.IsTutorialActive());
            Assert.False(inbox.IsAvailable);

            BuyRooms(2);
            RunFor(0.2f);
            Assert.True(tutorials.IsTutorialActive());
            Assert.Equal("NUF_INBOX", tutorials.ActiveTutorialID);
            Assert.True(inbox.IsAvailable);
            Assert.True(inbox.IsCTA);

            Find<TopBar>("m_topbar").OnSettingsClicked();
            RunFor(0.2f);
            Assert.False(tutorials.IsTutorialActive());
            Assert.True(tutorials.IsTutorialFinished("NUF_INBOX"));
            Assert.False(inbox.IsCTA);
            RunFor(1);

            Restart();
            tutorials = App.Get<TutorialManager>();
            RunFor(0.5f);
            Assert.True(tutorials.IsTutorialFinished("NUF_INBOX"));
            Assert.False(tutorials.IsTutorialActive());
            Assert.True(App.Get<GameAreaManager>().GetArea(GameAreas.Inbox).IsAvailable);
        }

        /// <summary>Buys rooms with the first unbought room's buy button, with gold enough for them.</summary>
        static void BuyRooms(int count)
        {
            SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(1000, EconomyTracking.Context.Debug);
            for (int i = 0; i < count; i++)
            {
                Find<RoomUIUnpurchasedState>("Unpurchased(Clone)").OnBuyButton();
                RunFor(0.1f);
            }
            Assert.Equal(count, App.Get<Clicker.Core.CurrencyGeneratorManager>().GeneratorsUnlocked);
        }

        [Fact]
        public void SmartTextLaysOutBoldColourAndScaleTagsAndWrapsAtItsWidth()
        {
            Boot();
            var go = new GameObject("Label", typeof(RectTransform));
            go.transform.SetParent(Find<Transform>("Scene"), false);
            go.AddComponent<Canvas>();
            var label = go.AddComponent<MelriLor.UI.SmartText>();
            label.font = new Font();
            label.fontSize = 20;
            label.text = "ab <b>cd</b> <c=#FF0000>ef</c> <s=2>g</s> hijk lmnop";

            // The layout's width is the text on one line: 21 characters of 10, two bold ones a pixel wider, the scaled one twice as wide.
            Assert.Equal(18 * 10 + 2 * 11 + 20, label.preferredWidth);

            // The canvas fills the mesh through the generator, in an 80 by 200 rect.
            var generator = label.cachedSmartTextGenerator;
            generator.Populate(label.text, label.GetGenerationSettings(new Vector2(80, 200)), label.imageSet);
            var quads = Enumerable.Range(0, generator.Verts.Count / 4).Select(q => (TopLeft: generator.Verts[q * 4].position, BottomRight: generator.Verts[q * 4 + 2].position, Colour: generator.Verts[q * 4].color)).ToList();
            Assert.Equal(18, quads.Count);                                         // no tag is drawn; the spaces at the breaks are dropped
            Assert.All(quads, q => Assert.InRange(q.BottomRight.x, -40f, 40f));  // every line fits the width
            var baselines = quads.Select(q => q.BottomRight.y).Distinct().ToList();
            Assert.Equal(4, baselines.Count);                                      // "ab cd", "ef g", "hijk", "lmnop"

            Assert.Equal(10f, quads[0].BottomRight.x - quads[0].TopLeft.x);      // a
            Assert.Equal(11f, quads[3].BottomRight.x - quads[3].TopLeft.x);      // c, bold
            Assert.Equal(new Color32(255, 255, 255, 255), quads[0].Colour);
            Assert.Equal(new Color32(255, 0, 0, 255), quads[5].Colour);           // e
            Assert.Equal(new Color32(255, 0, 0, 255), quads[6].Colour);           // f
            Assert.Equal(new Color32(255, 255, 255, 255), quads[8].Colour);       // g, after the colour closed
            var e = quads[5];
            var g = quads[8];
            Assert.Equal(20f, g.BottomRight.x - g.TopLeft.x);                     // g at twice the size
            Assert.Equal(2 * (e.TopLeft.y - e.BottomRight.y), g.TopLeft.y - g.BottomRight.y);
            Assert.Equal(e.BottomRight.y, g.BottomRight.y);                        // on its line's baseline
            Assert.Equal(2 * (baselines[2] - baselines[3]), baselines[0] - baselines[1], 3);   // the line with g is twice as tall
        }

        [Fact]
        public void ChoosingALanguageChangesTheShownTextsAndIsKeptForTheNextStart()
        {
            Boot();
            var location = Find<UnityEngine.UI.Text>("m_environmentName");
            var label = new GameObject("Label", typeof(UnityEngine.UI.Text)).AddComponent<MelriLor.Localisation.LocaliseText>();
            label.Key = "LANGUAGE_ENGLISH";
            RunFor(0.1f);
            Assert.Equal("1. The Cellar", location.text);
            Assert.Equal("English", label.GetComponent<UnityEngine.UI.Text>().text);

            Find<TopBar>("m_topbar").OnSettingsClicked();
            RunFor(0.2f);
            Find<SettingsTab>("SettingsContent").OnLanguage();
            RunFor(0.2f);
            var english = Find<LanguageToggle>("LANGUAGE_ENGLISH");
            var french = Find<LanguageToggle>("LANGUAGE_FRENCH");
            french.OnClicked();

            Assert.Equal("French", MelriLor.Localisation.Localisation.Instance.CurrentLanguage);
            Assert.Equal("1. La Cave", location.text);
            Assert.Equal("Anglais", label.GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(french.transform.Find("m_activeState").gameObject.activeSelf);
            Assert.False(english.transform.Find("m_activeState").gameObject.activeSelf);

            Restart();
            Assert.Equal("French", MelriLor.Localisation.Localisation.Instance.CurrentLanguage);
            Assert.Equal("1. La Cave", Find<UnityEngine.UI.Text>("m_environmentName").text);
        }

        [Fact]
        public void TheSettingsButtonTogglesThePopupAPopupUnderAnotherCannotCloseAndTheInboxTabTakesTheFirstBackAndSoundSettingsAreKept()
        {
            Boot();
            var topBar = Find<TopBar>("m_topbar");
            var bottomBar = Object.FindObjectOfType<BottomBar>().transform.Find("m_contentParent").gameObject;
            Assert.True(bottomBar.activeInHierarchy);

            topBar.OnSettingsClicked();
            Assert.Equal(SceneTransitionManager.ShowPopupResult.FailedToShow, Scenes.ShowPopup(PopupType.Credits));   // refused while a load is running
            RunFor(0.2f);
            var settings = Scenes.GetCurrentPopup<SettingsPopup>();
            Assert.False(bottomBar.activeInHierarchy);                        // the settings show only the top bar
            int scenes = SceneManager.sceneCount;
            Assert.Equal(SceneTransitionManager.ShowPopupResult.Shown, Scenes.ShowPopup(PopupType.Settings));
            RunFor(0.2f);
            Assert.Equal(scenes, SceneManager.sceneCount);                    // asking for the popup on top loads nothing

            Find<SettingsTab>("SettingsContent").OnCredits();
            RunFor(0.2f);
            settings.OnCloseClicked();                                         // not on top: it stays
            Assert.Equal(PopupType.Credits, Scenes.CurrentPopupType);
            Assert.True(settings != null && settings.IsOpen);
            Back();
            Assert.Same(settings, Scenes.CurrentPopup);

            settings.ShowTab(1);                                               // the inbox tab
            Back();
            Assert.Same(settings, Scenes.CurrentPopup);
            Back();
            Assert.False(Scenes.IsPopupVisible);
            Assert.True(bottomBar.activeInHierarchy);

            topBar.OnSettingsClicked();
            RunFor(0.2f);
            Assert.Equal(PopupType.Settings, Scenes.CurrentPopupType);
            Find<UnityEngine.UI.Toggle>("MusicMute").isOn = true;              // the music slider's mute toggle, then the sounds' slider
            Find<UnityEngine.UI.Slider>("SFXSlider").value = 0.25f;
            topBar.OnSettingsClicked();                                        // the same button closes it
            RunFor(0.2f);
            Assert.False(Scenes.IsPopupVisible);
            RunFor(1);

            Restart();
            Assert.True(App.Get<AudioManager>().MusicMuted);
            Assert.False(App.Get<AudioManager>().SoundsMuted);
            Assert.Equal(0.25f, App.Get<AudioManager>().GetChannel(VolumeControl.Channel.SFX).GetVolumePercent(), 2);
        }

        [Fact]
        public void DuringTheTutorialTheBackKeyAsksToExitAnUnfinishedTutorialRunsAgainAndAFinishedOneKeepsItsAreasUnlocked()
        {
            Boot();
            var tutorials = App.Get<TutorialManager>();
            BuyRooms(2);
            RunFor(0.2f);
            Assert.True(tutorials.IsTutorialActive());

            Scenes.ShowPopup(PopupType.LanguageSelection);
            RunFor(0.2f);
            Back();                                                            // not a popup the tutorial lets the back key close
            Assert.Equal(PopupType.ExitConfirmation, Scenes.CurrentPopupType);
            Back();
            Assert.Equal(PopupType.LanguageSelection, Scenes.CurrentPopupType);
            RunFor(1);

            Restart();
            tutorials = App.Get<TutorialManager>();
            Assert.False(tutorials.IsTutorialFinished("NUF_INBOX"));
            RunFor(0.2f);
            Assert.True(tutorials.IsTutorialActive());                        // the condition still holds: it starts again
            Find<TopBar>("m_topbar").OnSettingsClicked();
            RunFor(0.2f);
            Assert.True(tutorials.IsTutorialFinished("NUF_INBOX"));
            App.Get<GameAreaManager>().LockArea(GameAreas.Inbox);
            RunFor(1);

            Restart();
            RunFor(0.2f);
            Assert.True(App.Get<GameAreaManager>().GetArea(GameAreas.Inbox).IsAvailable);   // the finished tutorial unlocks its areas again
            Assert.False(App.Get<TutorialManager>().IsTutorialActive());
        }

        [Fact]
        public void AnAreaAnnouncesOnlyChangesAndOnlyItsAvailabilityIsSaved()
        {
            Boot();
            var areas = App.Get<GameAreaManager>();
            var updates = new System.Collections.Generic.List<GameAreas>();
            areas.OnGameAreaUpdated += state => { if (state.GameArea == GameAreas.PvPRaids || state.GameArea == GameAreas.Multibuy) updates.Add(state.GameArea); };

            areas.UnlockArea(GameAreas.PvPRaids);
            areas.UnlockArea(GameAreas.PvPRaids);
            areas.CTAArea(GameAreas.PvPRaids);
            areas.CTAArea(GameAreas.PvPRaids);
            areas.BadgeArea(GameAreas.PvPRaids, BadgeTypes.Count, 3);
            areas.BadgeArea(GameAreas.PvPRaids, BadgeTypes.Count, 3);
            areas.UnlockArea(GameAreas.Multibuy);
            Assert.Equal(new[] { GameAreas.PvPRaids, GameAreas.PvPRaids, GameAreas.PvPRaids, GameAreas.Multibuy }, updates);
            RunFor(1);
            areas.LockArea(GameAreas.Multibuy);
            RunFor(1);

            Restart();
            var pvp = App.Get<GameAreaManager>().GetArea(GameAreas.PvPRaids);
            Assert.True(pvp.IsAvailable);
            Assert.False(pvp.IsCTA);
            Assert.Equal(BadgeTypes.None, pvp.BadgeType);
            Assert.False(App.Get<GameAreaManager>().GetArea(GameAreas.Multibuy).IsAvailable);
        }
    }
}
