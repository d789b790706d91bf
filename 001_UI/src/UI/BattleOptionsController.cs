/*
 * Shows the in-battle options window: volume sliders, a graphics-level selector and an optional
 * replay-capture button, all seeded from saved settings in Awake. Each slider handler writes its
 * value into the shared settings options and then pushes every volume to the audio manager. The
 * graphics choice is not applied while the window is open; it is stored and applied when the
 * window is destroyed. The quit and replay actions close the window before handing off.
 */
using System.Collections.Generic;
using BELNEZA.Keystone;
using DG.Tweening;
using BELNEZA.Keystone.UI;
using UIAnimations;
using UnityEngine;
using UnityEngine.UI;

namespace UI 
{
	public class BattleOptionsController : WindowController 
	{

		public Slider SoundFXSlider;
		public Slider MusicSlider;
		public Slider AmbienceSlider;
		public ArrowListSelectorWidget GFXSelector;

		public ReplayKitGroupController ReplayKitGroup;

		protected override void Awake() 
		{
			base.Awake();
			SoundFXSlider.value = SettingsManager.Instance.Settings.Options.sfxVol;
			MusicSlider.value = SettingsManager.Instance.Settings.Options.musicVol;
			AmbienceSlider.value = SettingsManager.Instance.Settings.Options.ambienceVol;
			PlayerGFXLevel.Load();

			List<string> names = new List<string>();
			for (int i = 0; i < PlayerGFXLevel.NumPlayerGFXLevelSettings; i++)
			{
				// Labels run in reverse order, so with 3 levels index 0 gets key suffix 2 and
				// index 2 gets suffix 0.
				names.Add(LocalizationManager.Instance.Localize("ID_18_1_GRAPHICS_" + (PlayerGFXLevel.NumPlayerGFXLevelSettings - i - 1)));
			}
			GFXSelector.Init(names);

			// Steps the selector forward from its initial index until it is no lower than the
			// stored level.
			while (GFXSelector.GetCurrentIndex() < PlayerGFXLevel.CurrentPlayerGFXLevel)
			{
				GFXSelector.NextArrowClicked();
			}

			if( ReplayKitGroup != null )
			{
				bool avail = ReplayManager.IsReplaySystemAvailable(); 
				ReplayKitGroup.Toggle(avail);
			}

		}


		public void OnAmbientVolumeChanged()
		{
			SettingsManager.Instance.Settings.Options.ambienceVol = AmbienceSlider.value;
			RefreshAudio();
		}

		public void OnSfxVolumeChanged()
		{
			SettingsManager.Instance.Settings.Options.sfxVol = SoundFXSlider.value;
			RefreshAudio();
		}

		public void OnMusicVolumeChanged()
		{
			SettingsManager.Instance.Settings.Options.musicVol = MusicSlider.value;
			RefreshAudio();
		}

		public void QuitBattle()
		{
			if (BattleManager.Instance != null)
			{
				// With no battle manager, nothing happens and the window stays open.
				Close();
				BattleManager.Instance.QuitBattle();
			}
		}


		public void OnClickReplayKit()
		{
			Close();
			ReplayManager.StartCaptureIntent();
		}

		private void RefreshAudio()
		{
			AudioManager.Instance.SetVolume(AudioManager.AudioType.MUSIC, SettingsManager.Instance.Settings.Options.musicVol);
			AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX, SettingsManager.Instance.Settings.Options.sfxVol);
			// UI sounds share the sfx volume; there is no separate UI setting.
			AudioManager.Instance.SetVolume(AudioManager.AudioType.UI, SettingsManager.Instance.Settings.Options.sfxVol);
			AudioManager.Instance.SetVolume(AudioManager.AudioType.AMBIENCE, SettingsManager.Instance.Settings.Options.ambienceVol);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// The selector index is saved directly as the level, so graphics only change once the
			// window is gone.
			PlayerGFXLevel.CurrentPlayerGFXLevel = GFXSelector.GetCurrentIndex();
			PlayerGFXLevel.Apply();
		}
	}
}
