/*
 * Drives the screens through the same handlers their buttons call: the top bar, the settings tab,
 * the language toggles and the device's back key. After each action it steps game frames, so a
 * popup's scene can load or unload before the checks run. The checks cover the popup stack and its
 * order, the active scene, canvas sorting order, the shown texts and the music. Settings are
 * checked again after Restart to see what the save keeps. Each test boots first, because every
 * helper looks up objects or managers in the running game.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Screens and navigation: popups and the back key, game areas, the language.</summary>
    public class ScreensTests : GameRun
    {
        /// <summary>
        /// App.Get is called again on each use, so nothing is held across a Restart and later calls
        /// always reach the new game's manager.
        /// </summary>
        static SceneTransitionManager Scenes { get { return App.Get<SceneTransitionManager>(); } }

        /// <summary>The device's back key, pressed for one frame, then a few frames for the scene loads.</summary>
        static void Back()
        {
            FrameLoop.PressKey(KeyCode.Escape);
            // The 0.2 seconds let a closed popup's scene unload. The null check on the language
            // popup after the first Back depends on that unload having happened.
            RunFor(0.2f);
        }

        static T Find<T>(string name) where T : Component
        {
            // First throws if no object of this type has the name, so a renamed object fails the
            // test here rather than at a later assert. If several objects share the name, the one
            // FindObjectsOfType returns first is used.
            return Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);
        }

        [Fact]
        public void PopupsStackOverTheGameScreenAndTheBackKeyClosesThemTopFirstThenAsksToExit()
        {
            BootAfterTheTutorial();
            Assert.Equal(SceneTransitionManager.ScreenType.Game, Scenes.CurrentScreenType);
            Assert.False(Scenes.IsPopupVisible);

            Find<TopBar>("m_topbar").OnSettingsClicked();
            RunFor(0.2f);
            var settings = Scenes.GetCurrentPopup<SettingsPopup>();
            Assert.NotNull(settings);
            Assert.Equal(PopupType.Settings, Scenes.CurrentPopupType);
            // The active scene takes the popup's name, which shows that each popup is loaded as a
            // scene of its own.
            Assert.Equal("SettingsPopup", SceneManager.GetActiveScene().name);

            Find<SettingsTab>("SettingsContent").OnLanguage();
            RunFor(0.2f);
            var languages = Scenes.GetCurrentPopup<LanguageSelectionPopup>();
            Assert.NotNull(languages);
            // The previous popup and a higher canvas sorting order together show that the language
            // popup is stacked on top of the settings, not in their place.
            Assert.Same(settings, Scenes.PreviousPopup);
            Assert.True(languages.PopupCanvas.sortingOrder > settings.PopupCanvas.sortingOrder);

            Scenes.ClosePopupOrSection(PopupType.LanguageSelection);    // closed by its type, only the top one goes
            RunFor(0.2f);
            Assert.Same(settings, Scenes.CurrentPopup);
            Find<SettingsTab>("SettingsContent").OnLanguage();
            RunFor(0.2f);
            // The reference is taken again because the earlier language popup went with its
            // unloaded scene.
            languages = Scenes.GetCurrentPopup<LanguageSelectionPopup>();

            Back();
            Assert.Equal(PopupType.Settings, Scenes.CurrentPopupType);
            Assert.Same(settings, Scenes.CurrentPopup);
            // Unity's overloaded == reports a destroyed object as null, so this is true only once
            // the popup's scene was really unloaded.
            Assert.True(languages == null, "the closed popup's scene was not unloaded");

            Back();
            Assert.False(Scenes.IsPopupVisible);
            Assert.Equal(PopupType.None, Scenes.CurrentPopupType);

            // With no popup left, Back opens the exit confirmation. A further Back closes it, and
            // the recorded result is Cancel.
            Back();
            Assert.Equal(PopupType.ExitConfirmation, Scenes.CurrentPopupType);
            Back();
            Assert.False(Scenes.IsPopupVisible);
            Assert.Equal(ExitConfirmationPopup.Result.Cancel, ExitConfirmationPopup.PopupResult);
        }
    
        [Fact]
        public void ChoosingALanguageChangesTheShownTextsAndIsKeptForTheNextStart()
        {
            Boot();
            var location = Find<UnityEngine.UI.Text>("m_environmentName");
            // The label is built at runtime with a key of its own, so the test also covers a text
            // created after boot, not only the texts in loaded scenes.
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
            // No frames run before the checks, so the language change and the retexting of both
            // labels must happen within this call.
            french.OnClicked();

            // The toggles' active state is checked as well, so only the chosen language is shown
            // as selected.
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
        public void TheSettingsButtonTogglesThePopupAPopupUnderAnotherCannotCloseAndTheInboxTabTakesTheFirstBackSoundSettingsAreKeptAndTheMusicFollowsTheMute()
        {
            BootAfterTheTutorial();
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
            topBar.OnSettingsClicked();                                        // over the credits: closes down to the settings, once in the stack
            RunFor(0.2f);
            Assert.Same(settings, Scenes.CurrentPopup);

            settings.ShowTab(1);                                               // the inbox tab
            Back();
            Assert.Same(settings, Scenes.CurrentPopup);
            Back();
            Assert.False(Scenes.IsPopupVisible);
            Assert.True(bottomBar.activeInHierarchy);
            var music = Find<MusicController>("m_musicController");
            Assert.Equal(MusicKey.Dungeon, music.CurrentTrackType);           // back in the dungeon: the game's music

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
            music = Find<MusicController>("m_musicController");
            topBar = Find<TopBar>("m_topbar");
            // Opening and closing the settings returns to the dungeon while the music is muted,
            // which is the case the next check needs.
            topBar.OnSettingsClicked();
            RunFor(0.2f);
            topBar.OnSettingsClicked();
            RunFor(0.2f);
            Assert.Equal(MusicKey.NotPlaying, music.CurrentTrackType);        // back in the dungeon with the music muted: none plays
            topBar.OnSettingsClicked();
            RunFor(0.2f);
            Find<UnityEngine.UI.Toggle>("MusicMute").isOn = false;
            Assert.Equal(MusicKey.Dungeon, music.CurrentTrackType);           // unmuted, it plays again
            RunFor(2.5f);
            Assert.Equal(MusicPlayer.PlayerState.Playing, music.GetComponentInChildren<MusicPlayer>().CurrentState);   // faded in, its song plays on
        }

        [Fact]
        public void AnAreaAnnouncesOnlyChangesAndOnlyItsAvailabilityIsSaved()
        {
            Boot();
            var areas = App.Get<GameAreaManager>();
            var updates = new System.Collections.Generic.List<GameAreas>();
            // Only these two areas are recorded, so updates from any other area during the test
            // stay out of the list.
            areas.OnGameAreaUpdated += state => { if (state.GameArea == GameAreas.PvPRaids || state.GameArea == GameAreas.Multibuy) updates.Add(state.GameArea); };

            areas.UnlockArea(GameAreas.PvPRaids);
            areas.UnlockArea(GameAreas.PvPRaids);
            areas.CTAArea(GameAreas.PvPRaids);
            areas.CTAArea(GameAreas.PvPRaids);
            areas.BadgeArea(GameAreas.PvPRaids, BadgeTypes.Count, 3);
            areas.BadgeArea(GameAreas.PvPRaids, BadgeTypes.Count, 3);
            areas.UnlockArea(GameAreas.Multibuy);
            // Each pair of identical calls produces one update: unlock, CTA and badge give one PvP
            // entry each, and the Multibuy unlock adds the fourth. Repeating a call that changes
            // nothing announces nothing.
            Assert.Equal(new[] { GameAreas.PvPRaids, GameAreas.PvPRaids, GameAreas.PvPRaids, GameAreas.Multibuy }, updates);
            RunFor(1);
            areas.LockArea(GameAreas.Multibuy);
            RunFor(1);

            Restart();
            var pvp = App.Get<GameAreaManager>().GetArea(GameAreas.PvPRaids);
            Assert.True(pvp.IsAvailable);
            Assert.False(pvp.IsCTA);
            Assert.Equal(BadgeTypes.None, pvp.BadgeType);
            // After the restart the PvP area is still available but has lost its CTA and badge.
            // Multibuy, which was locked before the restart, stays locked. This shows that only
            // availability is saved.
            Assert.False(App.Get<GameAreaManager>().GetArea(GameAreas.Multibuy).IsAvailable);
        }
    }
}
