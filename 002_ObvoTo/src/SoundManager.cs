using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sound manager
/// </summary>
internal sealed class SoundManager : MonoBehaviour
{
	/////////////////
	#region Constant

	public const int SFX_CHANNEL_SIZE = 10;
	/// <summary>
	/// Channel map of sfxAudios: 0-5 one-shot effects, 6-8 loops (LOOP_SFXCHANNEL_START to
	/// LOOP_SFXCHANNEL_END, both inclusive), 9 the UI channel. Any change to these bounds must keep
	/// every index below SFX_CHANNEL_SIZE.
	/// </summary>
	public const int SFX_NORMAL_SIZE = 6; // 0-5
	public const int VA_CHANNEL_SIZE = 5;
	private const int LOOP_SFXCHANNEL_START = 6;
	private const int LOOP_SFXCHANNEL_END = 8;
	private const int UI_SFXCHANNEL = 9;

	#endregion // Constant


	/////////////////
	#region Fields

	// References
	private static GameObject bgmObject;
	private static GameObject sfxObject;
	private static GameObject vaObject;
	private static Transform soundManagerTransform;
	private static AudioSource bgmAudio;
	private static AudioSource[] sfxAudios;
	private static AudioSource[] vaAudios;
	private static AudioSource ambienceAudio;
	private static List<AudioSource> extSFXLoopAudio; // contains external sfx audios
	private static Dictionary<string, string> bgmList;
	private static Dictionary<string, AudioClip> sfxList;
	private static Dictionary<string, AudioClip> vaList;
	// Mute
	private static bool bgmMute;
	private static bool sfxMute;
	private static bool vaMute;
	// Volume
	private static float bgmVolume;
	private static float sfxVolume;
	private static float vaVolume;
	// Misc
	private static string vaPath;

	#endregion // Fields


	/////////////////
	#region Constructor & Destructor

	static SoundManager()
	{
		// Only the dictionaries and the external list are built here. The AudioSource fields stay
		// null until Awake runs, so the Play, Mute and Set methods need a SoundManager to have
		// woken first.
		Init();
	}

	#endregion // Constructor & Destructor


	/////////////////
	#region MonoBehaviour

	void Awake()
	{
		// Set this as a persistent object
		DontDestroyOnLoad(gameObject);
		gameObject.name = "Sound Manager";

		// Set references
		soundManagerTransform = GetComponent<Transform>();

		// Initialize BGM
		bgmObject = new GameObject("BGM Manager");
		bgmObject.transform.parent = soundManagerTransform;
		bgmAudio = bgmObject.AddComponent<AudioSource>();
		bgmAudio.playOnAwake = false;
		bgmAudio.loop = true;
		bgmAudio.volume = 1f; // ensure that the component's initial volume is 1 (for calculation)
		// The sources start at volume 1 so the first Set*Volume call fully decides the level.
		// Values from GameSettings go through the same 0-10 to 0-1 mapping as later changes.
		SetBGMVolume(GameSettings.BgmVolume);

		// Initialize SFX
		sfxObject = new GameObject("SFX Manager");
		sfxObject.transform.parent = soundManagerTransform;
		sfxVolume = 1f; // ensure that all SFX components has initial volume of 1 (for calculation)
		// Channels start null and are created on first request by GetSFXSource, GetSFXLoopSource
		// or GetUISFXSource, which copy the current volume and mute. So SetSFXVolume here mostly
		// records sfxVolume.
		sfxAudios = new AudioSource[SFX_CHANNEL_SIZE];

		// Set SFX volume
		SetSFXVolume(GameSettings.SfxVolume);

		// Initialize VA
		vaObject = new GameObject("VA Manager");
		vaObject.transform.parent = soundManagerTransform;
		vaVolume = 1f; // ensure that the component's initial volume is 1 (for calculation)
		vaAudios = new AudioSource[VA_CHANNEL_SIZE];
		SetVAVolume(GameSettings.VAVolume);

		// Not mute all
		bgmMute = false;
		sfxMute = false;
		vaMute = false;

		// Adjust the mute according to the game settings
		MuteBGM(!GameSettings.Bgm);
		MuteSFX(!GameSettings.Sfx);
		MuteVA(!GameSettings.VA);

		// Preload all Audio Clip
		LoadSounds();
	}

	/// <summary>
	/// No public modifier is to prevent other class or module to invoke this method
	/// </summary>
	static void Init()
	{
		// Set names
		bgmList = new Dictionary<string, string>();
		sfxList = new Dictionary<string, AudioClip>();
		vaList = new Dictionary<string, AudioClip>();
		extSFXLoopAudio = new List<AudioSource>();

		// Load name
		bgmList.Add("BelraLin", "LaguLogoBelraLin");
		bgmList.Add("MainMenu", "BGM Opening Part 1");
		bgmList.Add("MainMenuLoop", "BGM Opening Part 2");
		bgmList.Add("OtherMenu", "BGM Menu Selection");
		bgmList.Add("Lose", "Sound Highlight Lose");
		bgmList.Add("Victory", "Sound Highlight Victory");
		bgmList.Add("BossBattleStart", "BGM_Own_Rangers_Boss_Battle_(part_1)");
		bgmList.Add("BossBattleLoop", "BGM_Own_Rangers_Boss_Battle_(part_2)");
		bgmList.Add("TakoHenshin", "Highlight henshin Tako");
		bgmList.Add("PinatHenshin", "Highlight henshin Pinat");
		bgmList.Add("TarraHenshin", "Highlight henshin Tarra");
		bgmList.Add("JasteenHenshin", "Highlight henshin Jasteen");
		bgmList.Add("TowaHenshin", "Highlight henshin Towa");
	}

	/// <summary>
	/// Preload Audio Clip to dictionary
	/// </summary>
	static void LoadSounds()
	{
		// sfxList is static and outlives scenes and instances. Without this guard a second Awake
		// would call Dictionary.Add with existing keys and throw.
		if (sfxList.Count > 0)
		{
			return;
		}

		// UI

		sfxList.Add("FromGame", LoadSFX("UI/pager_own_rangers"));
		// Resources.Load returns null for a missing file, but the key is still added, so PlaySFX
		// on that name plays a channel with no clip.
		sfxList.Add("ButtonClick", LoadSFX("UI/SFX Click Button"));
		sfxList.Add("Hover1", LoadSFX("UI/SFX Hover"));
		sfxList.Add("Hover2", LoadSFX("UI/SFX Hover 2"));
		sfxList.Add("PrevStage", LoadSFX("UI/Pindah Stage (kiri)"));
		sfxList.Add("NextStage", LoadSFX("UI/Pindah Stage (kanan)"));
		sfxList.Add("AchievementUnlocked", LoadSFX("UI/achievement unlocked"));
		sfxList.Add("GateClosed", LoadSFX("UI/Gate 2"));
		sfxList.Add("GateOpen", LoadSFX("UI/pintu kebuka"));
		sfxList.Add("ItemButton", LoadSFX("UI/Button 1"));

		// Gameplay

		// Enemy Spawn
		sfxList.Add("ESpawn", LoadSFX("Gameplay/SFX Enemy Spawn"));
		sfxList.Add("RevertRanger", LoadSFX("Gameplay/Revert to normal"));
		sfxList.Add("RangerDying", LoadSFX("Gameplay/Batre Habis"));
		sfxList.Add("BackButton", LoadSFX("Gameplay/Click Button"));

		// Item Collectibles
		sfxList.Add("Collect1", LoadSFX("Gameplay/Collect Item (1)"));
		sfxList.Add("Collect2", LoadSFX("Gameplay/Collect Item (2)"));
		sfxList.Add("Collect3", LoadSFX("Gameplay/Collect Item (3)"));
		sfxList.Add("Collect4", LoadSFX("Gameplay/Collect Item (4)"));
		sfxList.Add("Collect5", LoadSFX("Gameplay/Collect Item (5)"));

		// Dash & Jump
		sfxList.Add("Footstep", LoadSFX("Gameplay/Footstep"));
		sfxList.Add("Fall", LoadSFX("Gameplay/jatuh "));
		sfxList.Add("RJump", LoadSFX("Gameplay/Jump"));

		// Attack
		sfxList.Add("FireGun", LoadSFX("Gameplay/Laser Shoot (1)"));
		sfxList.Add("BulletHit", LoadSFX("Gameplay/LaserShoot (2)"));
		sfxList.Add("Explosion", LoadSFX("Gameplay/ledakan"));
		sfxList.Add("BotSpawned", LoadSFX("Gameplay/Mega Robot Muncul"));
		sfxList.Add("RFinalComboHit", LoadSFX("Gameplay/mukul (kepala)"));
		sfxList.Add("EComboHit", LoadSFX("Gameplay/mukul (musuh)"));
		sfxList.Add("RComboHit", LoadSFX("Gameplay/mukul"));

		// Henshin
		sfxList.Add("Henshin1", LoadSFX("Gameplay/Henshin pisah (1)"));
		sfxList.Add("Henshin2", LoadSFX("Gameplay/Henshin pisah (2)"));
		sfxList.Add("Henshin3", LoadSFX("Gameplay/Henshin pisah (3)"));

		// Miscs
		sfxList.Add("Warning", LoadSFX("Gameplay/countdown_warning"));
		sfxList.Add("LevelUp", LoadSFX("Gameplay/level up"));
		sfxList.Add("LevelUp2", LoadSFX("Gameplay/level up (keluar controller)"));
		sfxList.Add("SwapToGun", LoadSFX("Gameplay/ganti senjata"));
		sfxList.Add("SwitchJump", LoadSFX("Gameplay/swapping ranger (loncat)"));
		sfxList.Add("SwitchLand", LoadSFX("Gameplay/swapping ranger (mendarat)"));
		sfxList.Add("BorderHit", LoadSFX("Gameplay/kepentok"));
		sfxList.Add("Sekarat", LoadSFX("Tambahan/Hp sekarat (pisah)"));
		sfxList.Add("RangerTakoAttack", LoadSFX("Tambahan/Disc Tako (Pisah)"));
		sfxList.Add("BoxAncur", LoadSFX("Tambahan/Kayu"));
		sfxList.Add("Star", LoadSFX("Tambahan/Star"));
		sfxList.Add("CollectWeapon", LoadSFX("Tambahan/collect item"));

		// Others
		sfxList.Add("Dash", LoadSFX("Gameplay/dash karakter"));
	}

	/// <summary>
	/// Load VA clip from specified path
	/// The actual path is VA/"vaPath"/ + fileName
	/// Use this to avoid adding "Sounds/VA/" in the file path
	/// </summary>
	static AudioClip LoadVAClip(string fileName) 
	{
		// vaPath already ends in "/". For example, vaDirPath "Hero" and file "win" load
		// "Sounds/VA/Hero/win".
		return Resources.Load<AudioClip>("Sounds/VA/" + vaPath + fileName);
	}

	/// <summary>
	/// Add VA clip to the vaList
	/// </summary>
	static void AddVAClip(string name, string vaPath)
	{
		// The parameter shadows the static vaPath and goes through LoadVA, so the path is relative
		// to Sounds/VA/ only. For example, "Boredom/2" loads "Sounds/VA/Boredom/2".
		vaList.Add(name, LoadVA(vaPath));
	}

	/// <summary>
	/// Preload Audio Clip to dictionary
	/// </summary>
	public static void LoadVAClips(string vaDirPath)
	{
		// Clear vaList before switch to another one
        if (vaList.Count > 0)
        {
            // Clearing lets the same keys be added again for another voice directory; Add would
            // throw on the duplicates.
            vaList.Clear();
        }

		// This must be set before the LoadVAClip calls below, because they read it.
		vaPath = vaDirPath + "/";

		vaList.Add("combo sound1", LoadVAClip("combo sound1"));
		vaList.Add("combo sound2", LoadVAClip("combo sound2"));
		vaList.Add("combo sound3", LoadVAClip("combo sound3"));
		vaList.Add("combo sound4", LoadVAClip("combo sound4"));
		vaList.Add("combo sound5", LoadVAClip("combo sound5"));
		vaList.Add("win", LoadVAClip("win"));
		vaList.Add("jump", LoadVAClip("jump"));
		vaList.Add("hit", LoadVAClip("kena pukul"));
		vaList.Add("die", LoadVAClip("mati"));
		vaList.Add("chargeHenshin", LoadVAClip("henshin"));
		vaList.Add("chargeSpecial", LoadVAClip("special"));
		vaList.Add("specialmove", LoadVAClip("special_release"));
		vaList.Add("useWeapon", LoadVAClip("item hit (palu_pedang)"));
		vaList.Add("jatuh", LoadVAClip("jatoh"));

		// Boredom's
		AddVAClip("spawnBoredom1", "Boredom/2");
		AddVAClip("spawnBoredom2", "Boredom/3");
		AddVAClip("dieBoredom", "Boredom/5");
	}

	#endregion // MonoBehaviour


	/////////////////
	#region Mute

	/// <summary>
	/// Mute/unmute background music
	/// </summary>
	/// <param name="mute">Mute - convert to Unity's AudioSource::mute</param>
	public static void MuteBGM(bool mute)
	{
		bgmMute = mute;
		// The flag is kept separately from the source so that mute can be reported and copied.
		bgmAudio.mute = bgmMute;
		// A volume set while muted is applied as the sound comes back.
		if (!bgmMute)
		{
			bgmAudio.volume = bgmVolume;
		}
	}

	/// <summary>
	/// Mute/unmute sound effect
	/// </summary>
	/// <param name="mute">Mute - convert to Unity's AudioSource::mute</param>
	public static void MuteSFX(bool mute)
	{
		sfxMute = mute;

		// SFX channels
		for (var i = 0; i < sfxAudios.Length; i++)
		{
			var audio = sfxAudios[i];
			// Channels are created lazily, so unused slots are still null.
			if (audio != null)
			{
				audio.mute = sfxMute;
			}
		}

		// External SFX audios
		foreach (var exAudio in extSFXLoopAudio)
		{
			// Registered sources are used without a null check, so owners unregister them before
			// destroying them. The list is also emptied on every scene load.
			exAudio.mute = sfxMute;
		}

		// Ambience
		if (ambienceAudio != null)
		{
			ambienceAudio.mute = sfxMute;
		}

		if (!sfxMute)
		{
			SetAllSFXVolume(sfxVolume);
		}
	}

	/// <summary>
	/// Mute/unmute VA
	/// </summary>
	/// <param name="mute">Mute - convert to Unity's AudioSource::mute</param>
	public static void MuteVA(bool mute)
	{
		vaMute = mute;

		foreach (var audio in vaAudios)
		{
			if (audio != null)
				audio.mute = vaMute;
		}

		if (!vaMute)
		{
			SetAllVAVolume(vaVolume);
		}
	}

	/// <summary>
	/// Set background music playback time
	/// Used for returning the BGM from background after pausing the game
	/// </summary>
	/// <param name="time">Time in seconds.</param>
	public static void SetBGMTime(float time)
	{
		bgmAudio.time = time;
	}

	/// <summary>
	/// Sets background music volume
	/// </summary>
	/// <param name="vol">Volume. Values from 0 to 10</param>
	public static void SetBGMVolume(int vol)
	{
		// This maps 0-10 to 0-1, so 7 gives 0.7; the 10f divisor avoids integer division (7 / 10
		// would be 0). While muted only the stored value changes; MuteBGM applies it on unmuting.
		bgmVolume = vol / 10f;
		if (!bgmMute)
		{
			bgmAudio.volume = bgmVolume;
		}
	}

	/// <summary>
	/// Sets sound effect volume
	/// </summary>
	/// <param name="vol">Volume. Values from 0 to 10</param>
	public static void SetSFXVolume(int vol)
	{
		// Same mapping as BGM. While muted the channels keep their old volume and only sfxVolume
		// changes, until MuteSFX applies it on unmuting.
		sfxVolume = vol / 10f;
		if (!sfxMute)
		{
			SetAllSFXVolume(sfxVolume);
		}
	}

	/// <summary>
	/// Sets VA volume
	/// </summary>
	/// <param name="vol">Volume. Values from 0 to 10</param>
	public static void SetVAVolume(int vol)
	{
		vaVolume = vol / 10f;
		if (!vaMute)
		{
			SetAllVAVolume(vaVolume);
		}
	}

	/// <summary>
	/// Sets the bool value that indicates whether or not the game SFX uses low volume
	/// </summary>
	public static bool LowGameSFXVolume { private get; set; }

	/// <summary>
	/// Write-only. It halves the value in low mode, so 0.8 gives 0.4. It does nothing until
	/// PlayAmbienceSFX has created the source.
	/// </summary>
	static float AmbienceVolume
	{
		set
		{
			if (ambienceAudio == null)
				return;

			if (LowGameSFXVolume)
			{
				ambienceAudio.volume = value * 0.5f;
			}
			else
			{
				ambienceAudio.volume = value;
			}
		}
	}

	/// <summary>
	/// Sets the SFX volume.
	/// If game SFX low volume is set to true, game SFX vol = 0.5 * vol
	/// </summary>
	/// <param name="vol">Value</param>
	static void SetAllSFXVolume(float vol)
	{
		// Set SFX channels volume
		for (var i = 0; i < sfxAudios.Length; i++)
		{
			var audio = sfxAudios[i];
			if (audio != null)
			{
				// Channels 0-8 are game SFX and are halved in low mode; only the UI channel keeps
				// full volume. For example, vol 0.8 gives 0.4 on 0-8 and 0.8 on 9. Toggling
				// LowGameSFXVolume alone reapplies nothing until this runs again.
				if (i < UI_SFXCHANNEL && LowGameSFXVolume)
				{
					audio.volume = vol * 0.5f;
				}
				else
				{
					audio.volume = vol;
				}
			}
		}

		// Set External SFX audios
		foreach (var exAudio in extSFXLoopAudio)
			exAudio.volume = LowGameSFXVolume ? vol * 0.5f : vol;

		// Set Ambience
		AmbienceVolume = vol;
	}

	/// <summary>
	/// Sets the VA volume.
	/// </summary>
	/// <param name="vol">Value</param>
	static void SetAllVAVolume(float vol)
	{
		foreach (var audio in vaAudios)
		{
			if (audio != null)
				audio.volume = vol;
		}
	}

	/// <summary>
	/// Is BGM mute?
	/// </summary>
	/// <value><c>true</c> if is BGM mute; otherwise, <c>false</c>.</value>
	public static bool IsBGMMute { get { return bgmMute; } }

	/// <summary>
	/// Is sound effect mute?
	/// </summary>
	/// <value><c>true</c> if is SFX mute; otherwise, <c>false</c>.</value>
	public static bool IsSFXMute { get { return sfxMute; } }

	/// <summary>
	/// Is VA mute?
	/// </summary>
	/// <value><c>true</c> if is VA mute; otherwise, <c>false</c>.</value>
	public static bool IsVAMute { get { return vaMute; } }

	#endregion // Mute


	/////////////////
	#region Play sound

	/// <summary>
	/// Plays the background music
	/// </summary>
	/// <param name="name">Registered name</param>
	public static void PlayBGM(string name, bool loop = true)
	{
		string fileName;
		// An unregistered name does nothing, and the current music keeps playing.
		if (bgmList.TryGetValue(name, out fileName))
		{
			var clip = LoadBGM(fileName);
			PlayBGM(clip, loop);
		}
	}

	/// <summary>
	/// Plays the background music
	/// </summary>
	/// <param name="clip">Audio Clip</param>
	public static void PlayBGM(AudioClip clip, bool loop = true)
	{
		// Set BGM will loop or not
		bgmAudio.loop = loop;

		// If the new clip is different from previous
		if (clip != bgmAudio.clip)
		{
			// A different clip stops the old one first. A null clip leaves the source stopped with
			// no clip.
			if (bgmAudio.isPlaying)
			{
				bgmAudio.Stop();
			}

			bgmAudio.clip = clip;
			if (clip != null)
			{
				bgmAudio.Play();
			}
		}
		else
		{
			// Play it if the current clip is the same with the new clip
			if (!bgmAudio.isPlaying)
			{
				// For the same clip, Play is only called when it is not playing, so repeated
				// requests never restart the current music.
				bgmAudio.Play();
			}
		}
	}

	/// <summary>
	/// Plays looping sound effect with pitch value of 1
	/// Uses the SFX loop channels (6 - 8)
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="pitch">Pitch.</param>
	public static void PlaySFXLoop(string name, float pitch = 1f)
	{
		AudioClip clip = null;
		if (sfxList.TryGetValue(name, out clip))
		{
			PlaySFXLoop(clip, pitch);
		}
	}

	/// <summary>
	/// Plays looping sound effect with pitch value of 1
	/// Uses the SFX loop channels (6 - 8)
	/// </summary>
	/// <param name="clip">Clip.</param>
	/// <param name="pitch">Pitch.</param>
	public static void PlaySFXLoop(AudioClip clip, float pitch = 1f)
	{
		// This is null when all three loop channels are busy; the request is then dropped.
		var source = GetSFXLoopSource();
		if (source != null)
		{
			source.pitch = pitch;
			source.clip = clip;
			source.Play();
		}
	}
	
	/// <summary>
	/// Plays looping ambience sound effect with pitch value of 1
	/// Uses a single dedicated ambience source
	/// </summary>
	/// <param name="clip">Clip.</param>
	/// <param name="pitch">Pitch.</param>
	public static void PlayAmbienceSFX(AudioClip clip, float pitch = 1f)
	{
		if (ambienceAudio == null)
		{
			// Created on first use and takes the current mute and volume. After that, MuteSFX,
			// StopSFX and SetAllSFXVolume keep it in step.
			ambienceAudio = sfxObject.AddComponent<AudioSource>();
			ambienceAudio.playOnAwake = false;
			ambienceAudio.loop = true;
			ambienceAudio.mute = sfxMute;
			AmbienceVolume = sfxVolume;
		}

		// Play restarts from the beginning even if this clip is already looping here.
		ambienceAudio.pitch = pitch;
		ambienceAudio.clip = clip;
		ambienceAudio.Play();
	}

	/// <summary>
	/// Plays sound. Request available SFX channel according to the name
	/// </summary>
	/// <param name="name">SFX name</param>
	public static void PlaySFX(string name, float pitch = 1f)
	{
		AudioClip clip = null;
		if (sfxList.TryGetValue(name, out clip))
		{
			PlaySFX(clip, pitch);
		}
	}

	public static void PlayUISFX(string name)
	{
		AudioClip clip = null;
		if (sfxList.TryGetValue(name, out clip))
		{
			// The UI channel is never checked for being busy, so a new UI sound cuts off the
			// previous one.
			var source = GetUISFXSource();
			source.clip = clip;
			source.Play();
		}
	}

	/// <summary>
	/// Plays sound on an unused SFX channel
	/// </summary>
	/// <param name="clip">SFX Clip</param>
	public static void PlaySFX(AudioClip clip, float pitch = 1f)
	{
		// This is null when all six one-shot channels are playing, and the sound is then dropped.
		var source = GetSFXSource();
		if (source != null)
		{
			source.pitch = pitch;
			source.clip = clip;
			source.Play();
		}
	}

	/// <summary>
	/// Get unused AudioSource reference SFX channels (0 - 5)
	/// </summary>
	/// <returns>Unused AudioSource</returns>
	static AudioSource GetSFXSource()
	{
		// First fit: the lowest slot that is empty (and created now) or idle wins, so at most one
		// source is added per call.
		for (var i = 0; i < SFX_NORMAL_SIZE; i++)
		{
			// Add AudioSource
			if (sfxAudios[i] == null)
			{
				sfxAudios[i] = sfxObject.AddComponent<AudioSource>();
				sfxAudios[i].playOnAwake = false;
				sfxAudios[i].loop = false;

				// Apply configuration
				var vol = sfxVolume;
				if (LowGameSFXVolume)
				{
					vol *= 0.5f;
				}
				sfxAudios[i].volume = vol;
				sfxAudios[i].mute = sfxMute;

				return sfxAudios[i];
			}

			// AudioSource is found but it is not playing
			if (!sfxAudios[i].isPlaying)
			{
				return sfxAudios[i];
			}
		}

		// No unused AudioSource is found
		return null;
	}

	/// <summary>
	/// Get unused AudioSource reference SFX channels (6 - 8)
	/// </summary>
	/// <returns>Unused AudioSource</returns>
	static AudioSource GetSFXLoopSource()
	{
		for (int i = LOOP_SFXCHANNEL_START; i <= LOOP_SFXCHANNEL_END; i++)
		{
			// Add AudioSource
			if (sfxAudios[i] == null)
			{
				sfxAudios[i] = sfxObject.AddComponent<AudioSource>();
				sfxAudios[i].playOnAwake = false;
				// Loop channels differ from the one-shot ones only by loop = true.
				sfxAudios[i].loop = true;

				// Apply configuration
				var vol = sfxVolume;
				if (LowGameSFXVolume)
				{
					vol *= 0.5f;
				}
				sfxAudios[i].volume = vol;
				sfxAudios[i].mute = sfxMute;

				return sfxAudios[i];
			}
			
			// AudioSource is found but it is not playing
			if (!sfxAudios[i].isPlaying)
			{
				return sfxAudios[i];
			}
		}
		
		// No unused AudioSource is found
		return null;
	}

	static AudioSource GetUISFXSource()
	{
		int i = UI_SFXCHANNEL;

		// Add AudioSource
		// For UI, we are not going to check the source's isPlaying
		if (sfxAudios[i] == null)
		{
			sfxAudios[i] = sfxObject.AddComponent<AudioSource>();
			sfxAudios[i].playOnAwake = false;
			sfxAudios[i].loop = false;
			
			// Apply configuration
			sfxAudios[i].volume = sfxMute ? 0 : sfxVolume;
		}
		
		return sfxAudios[i];
	}

	/// <summary>
	/// Plays sound. Request available VA channel according to the name
	/// </summary>
	/// <param name="name">VA name</param>
	public static void PlayVA(string name)
	{
		AudioClip clip = null;
		if (vaList.TryGetValue(name, out clip))
		{
			PlayVA(clip);
		}
	}

	/// <summary>
	/// Plays VA
	/// </summary>
	/// <param name="clip">Voice Audio Clip</param>
	public static void PlayVA(AudioClip clip)
	{
		// AudioSource
		var source = GetVASource();
		
		// Send request and get reply
		if (source != null && clip != null)
		{
			// Config: clip, play
			source.clip = clip;
			source.Play();
		}
	}
	
	/// <summary>
	/// Get unused AudioSource reference from the VA channels
	/// </summary>
	/// <returns>The va source.</returns>
	static AudioSource GetVASource()
	{
		// Five voice channels, first idle one wins. When all five are playing the line is dropped.
		for (var i = 0; i < VA_CHANNEL_SIZE; i++)
		{
			var audioSource = vaAudios[i];

			// Add AudioSource
			if (audioSource == null)
			{
				audioSource = vaObject.AddComponent<AudioSource>();
				audioSource.playOnAwake = false;
				audioSource.loop = false;
				audioSource.volume = vaVolume;
				audioSource.mute = vaMute;

				vaAudios[i] = audioSource;
				return audioSource;
			}
			
			// AudioSource is found but it is not playing
			if (!audioSource.isPlaying)
			{
				return audioSource;
			}
		}

		// No unused AudioSource is found
		return null;
	}

	#endregion // Play sound


	/////////////////
	#region Stop sound

	/// <summary>
	/// Pauses background music
	/// </summary>
	public static void PauseBGM()
	{
		// Pause keeps the playback position; StopBGM resets it.
		if (bgmAudio.isPlaying)
		{
			bgmAudio.Pause();
		}
	}

	/// <summary>
	/// Stops background music
	/// </summary>
	public static void StopBGM()
	{
		if (bgmAudio.isPlaying)
		{
			bgmAudio.Stop();
		}
	}

	/// <summary>
	/// Stops sound effect
	/// </summary>
	public static void StopSFX()
	{
		// SFX channels
		for (var i = 0; i < sfxAudios.Length; i++)
		{
			if (sfxAudios[i] != null && sfxAudios[i].isPlaying)
			{
				sfxAudios[i].Stop();
			}
			if (sfxAudios[i] != null && i >= LOOP_SFXCHANNEL_START && i <= LOOP_SFXCHANNEL_END)
			{
				sfxAudios[i].clip = null;
			}
		}

		// External SFX audios
		foreach (var exAudio in extSFXLoopAudio)
		{
			if (exAudio.isPlaying)
			{
				exAudio.Stop();
			}
		}

		// Ambience
		if (ambienceAudio != null && ambienceAudio.isPlaying)
		{
			ambienceAudio.Stop();
		}
	}

	/// <summary>
	/// Stops the sound effect loop channels
	/// </summary>
	public static void StopSFXLoop()
	{
		for (int i = LOOP_SFXCHANNEL_START; i <= LOOP_SFXCHANNEL_END; i++)
		{
			var sfxAudio = sfxAudios[i];
			if (sfxAudio != null)
			{
				sfxAudio.Stop();
				// The clip is cleared because ResumeSFXLoop restarts every loop channel that still
				// has a clip.
				sfxAudio.clip = null;
			}
		}

		// External SFX audios
		foreach (var exAudio in extSFXLoopAudio)
		{
			if (exAudio.isPlaying)
			{
				exAudio.Stop();
				exAudio.clip = null;
			}
		}

		// Ambience
		if (ambienceAudio != null && ambienceAudio.isPlaying)
		{
			ambienceAudio.Stop();
			// Ambience is stopped here but is never paused or resumed by PauseSFXLoop and
			// ResumeSFXLoop.
			ambienceAudio.clip = null;
		}
	}

	/// <summary>
	/// Stops sfx with the specified name
	/// </summary>
	/// <param name="name">Sound name</param>
	public static void StopSFXLoop(string name)
	{
		AudioClip clip = null;
		if (sfxList.TryGetValue(name, out clip))
		{
			for (int i = LOOP_SFXCHANNEL_START; i <= LOOP_SFXCHANNEL_END; i++)
			{
				var sfxAudio = sfxAudios[i];
				if (sfxAudio != null
				    && sfxAudio.isPlaying
				    && sfxAudio.clip == clip)
				{
					sfxAudio.Stop();
					sfxAudio.clip = null;
					// It returns after the first match, so if the same clip loops on two channels
					// the other keeps playing. External sources are not searched.
					return;
				}
			}
		}
	}

	/// <summary>
	/// Stops sound effect which have the same clip reference
	/// </summary>
	/// <param name="clip">SFX Clip</param>
	public static void StopSFXLoop(AudioClip clip)
	{
		for (int i = LOOP_SFXCHANNEL_START; i <= LOOP_SFXCHANNEL_END; i++)
		{
			var sfxAudio = sfxAudios[i];
			if (sfxAudio != null
			    && sfxAudio.isPlaying
			    && sfxAudio.clip == clip)
			{
				sfxAudio.Stop();
				sfxAudio.clip = null;
				return;
			}
		}
	}

	/// <summary>
	/// Pauses all sound effect loop (for pausing purpose)
	/// </summary>
	public static void PauseSFXLoop()
	{
		// SFX channels
		for (int i = LOOP_SFXCHANNEL_START; i <= LOOP_SFXCHANNEL_END; i++)
		{
			var sfxAudio = sfxAudios[i];
			if (sfxAudio != null && sfxAudio.isPlaying)
			{
				sfxAudio.Pause();
			}
		}

		// External SFX audios
		foreach (var exAudio in extSFXLoopAudio)
		{
			if (exAudio.isPlaying)
			{
				exAudio.Pause();
			}
		}
	}

	/// <summary>
	/// Resumes all sound effect loop (for unpausing purpose)
	/// Using Play() because it is stopped by Pause()
	/// </summary>
	public static void ResumeSFXLoop()
	{
		// SFX channels
		for (int i = LOOP_SFXCHANNEL_START; i <= LOOP_SFXCHANNEL_END; i++)
		{
			var sfxAudio = sfxAudios[i];
			// Every loop channel still holding a clip is played, whether this code paused it or
			// not; that is why the stop methods clear the clip.
			if (sfxAudio != null && sfxAudio.clip != null)
			{
				sfxAudio.Play();
			}
		}

		// External SFX audios
		foreach (var exAudio in extSFXLoopAudio)
		{
			if (exAudio.clip != null)
			{
				exAudio.Play();
			}
		}
	}

	/// <summary>
	/// Stops VA
	/// </summary>
	public static void StopVA()
	{
		foreach (var source in vaAudios)
		{
			if (source != null && source.isPlaying)
			{
				source.Stop();
			}
		}
	}

	#endregion // Stop sound


	/////////////////
	#region Helper

	/// <summary>
	/// Gets playing BGM
	/// </summary>
	public static AudioClip BGMClip { get { return bgmAudio.clip; } }
	
	/// <summary>
	/// Determines if the audio source is configured for looping or not
	/// </summary>
	public static bool BGMLoop { get { return bgmAudio.loop; } }

	/// <summary>
	/// Gets a value indicating whether or not an audio source attached to bgm is playing any audio clip
	/// </summary>
	/// <returns>The bgm.</returns>
	public static bool PlayingBGM { get { return bgmAudio.isPlaying; } }
	
	/// <summary>
	/// Register an external AudioSource that is in a looping mode to SFX manager
	/// So that this can be controlled by SFX manager
	/// </summary>
	/// <param name="source">Source.</param>
    public static void RegisterSFXLoop(AudioSource source)
    {
		// Assign the volume settings from SFX manager
		float vol;
		// A muted state is applied as volume 0 rather than through AudioSource.mute.
		if (sfxMute)
		{
			vol = 0;
		}
		else
		{
			vol = LowGameSFXVolume ? sfxVolume * 0.5f : sfxVolume;
		}
		source.volume = vol;

		// Register
		extSFXLoopAudio.Add(source);
    }

	/// <summary>
	/// Unregister an external AudioSource, removes it from the list
	/// It doesn't stop the audio
	/// </summary>
	/// <param name="source">Source.</param>
	public static void UnregisterSFXLoop(AudioSource source) 
	{
		if (extSFXLoopAudio == null)
			return;

		// List.Remove drops only the first occurrence, so a source registered twice stays in the
		// list once.
		extSFXLoopAudio.Remove(source);
	}

	/// <summary>
	/// Load BGM clip
	/// </summary>
	/// <returns>The BGM.</returns>
	/// <param name="fileName">File name.</param>
	public static AudioClip LoadBGM(string fileName)
	{
		return Resources.Load<AudioClip>("Sounds/BGM/" + fileName);
	}

	/// <summary>
	/// Load SFX clip
	/// </summary>
	/// <returns>The SFX.</returns>
	/// <param name="fileName">File name.</param>
	public static AudioClip LoadSFX(string fileName)
	{
		return Resources.Load<AudioClip>("Sounds/SFX/" + fileName);
	}
	
	/// <summary>
	/// Load VA clip
	/// </summary>
	/// <returns>The VA.</returns>
	/// <param name="filePath">File path.</param>
	public static AudioClip LoadVA(string filePath)
	{
		return Resources.Load<AudioClip>("Sounds/VA/" + filePath);
	}

	#endregion // Helper


	#region Event Handler

	void OnLevelWasLoaded(int level)
	{
		// On every scene load the external loops and the voice clips are dropped. LoadVAClips must
		// run again before PlayVA finds any name.
		if (extSFXLoopAudio.Count > 0)
			extSFXLoopAudio.Clear();

		if (vaList.Count > 0)
			vaList.Clear();
	}

	#endregion
}
