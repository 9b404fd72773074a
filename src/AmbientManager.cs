/*
 * Chooses and plays ambient FMOD events on several independent channels, re-evaluating the
 * conditions of every track each frame. Start builds per-channel state sized from Channels and
 * subscribes to player config changes. ChangeVolume and ChangeMasterVolume turn settings into bus
 * volumes, and ChangeVolume can switch the whole system off or on through ToggleAmbience. Update
 * asks CheckAmbientTrack about each track and picks the first passing one per channel, giving it
 * an emitter. It then fades or stops the others and starts the chosen one once no stopping track
 * holds it back. The arrays _currentTracks, _audioSources and _stopReasons are indexed by channel
 * and must be built in Start before Update runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using SocialSimulator.Data;

public class AmbientManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, so it refers to the most recently started manager.
	/// </summary>
	public static AmbientManager Instance;

	public float TimeToFade = 5;
	public float CrossFadeTime = 5;
	public float AmbientVolume = 0.5f;
	public float CutsceneVolume = 1;
	public float GlobalVolume = 1;

	/// <summary>
	/// The order of each channel's Infos is its priority, because Update takes the first passing
	/// track.
	/// </summary>
	public AmbientChannel[] Channels;

	private AmbientTrackInfo[] _currentTracks;
	/// <summary>
	/// For each channel, every track with a live emitter maps to its play state; a stopping track
	/// stays here until its event has ended.
	/// </summary>
	private Dictionary<AmbientTrackInfo, PlayInfo>[] _audioSources;
	/// <summary>
	/// _stopReasons[q][i] holds the previous frame's result for Channels[q].Infos[i]; Update reads
	/// it before overwriting it to decide whether to fade in.
	/// </summary>
	private AmbientStopReason[][] _stopReasons;

	/// <summary>
	/// Grown on demand to the highest once-per-day track index seen; each entry stores the day
	/// number on which that track last finished.
	/// </summary>
	private long[] lastDay;

	public AnimationCurve FadeOutCurve;
	public AnimationCurve FadeInCurve;
	/// <summary>
	/// VolumeCurve output is used as a base-10 exponent: an output of 0 gives gain 1 and an output
	/// of -1 gives 0.1.
	/// </summary>
	public AnimationCurve VolumeCurve;

	private FMOD.Studio.Bus masterBus;
	private FMOD.Studio.Bus ambientBus;

	void Start()
	{
		Instance = this;
		_audioSources = new Dictionary<AmbientTrackInfo, PlayInfo>[Channels.Length];
		_currentTracks = new AmbientTrackInfo[Channels.Length];
		for(int i = 0; i < _audioSources.Length; i++)
		{
			_audioSources[i] = new Dictionary<AmbientTrackInfo, PlayInfo>();
		}

		// "bus:/" is the FMOD path of the master bus.
		masterBus = RuntimeManager.GetBus("bus:/");
		ambientBus = RuntimeManager.GetBus("bus:/Ambient");

		var audioSettings = FarmSceneManager.PlayerConfig;
		ChangeVolume(audioSettings.AmbientVolume);
		// One reason slot per track in each channel, so the jagged array mirrors Channels[q].Infos
		// exactly.
		_stopReasons = new AmbientStopReason[Channels.Length][];
		for(int i = 0; i < _stopReasons.Length; i++)
		{
			_stopReasons[i] = new AmbientStopReason[Channels[i].Infos.Length];
		}

		ChangeVolume(audioSettings.AmbientVolume);
		ChangeMasterVolume(audioSettings.MasterVolume);

		// OnDestroy removes this handler again, so the static event keeps no reference to a
		// destroyed manager.
		FarmSceneManager.PlayerConfigChanged += FarmSceneManager_ConfigLoaded;
	}

	void OnDestroy()
	{
		FarmSceneManager.PlayerConfigChanged -= FarmSceneManager_ConfigLoaded;
	}

    private void FarmSceneManager_ConfigLoaded(object sender, EventArgs e)
    {
		var audioSettings = FarmSceneManager.PlayerConfig;
		ChangeVolume(audioSettings.AmbientVolume);
		ChangeMasterVolume(audioSettings.MasterVolume);
	}

    public void ChangeCutsceneVolume(float volume)
	{
		CutsceneVolume = volume;
		ChangeVolume(AmbientVolume);
	}

	public void ChangeMasterVolume(float volume)
	{
		GlobalVolume = volume;
		// Below 0.03 the master bus is muted instead of being set to a near-zero volume, and its
		// stored volume is left as it was.
		bool mute = GlobalVolume < 0.03f;
		masterBus.setMute(mute);
		if (!mute)
		{
			float curVol;
			masterBus.getVolume(out curVol);
			float newVol = Mathf.Pow(10, VolumeCurve.Evaluate(GlobalVolume));
			// Skipping equal values avoids redundant FMOD calls whenever settings are reapplied.
			if (newVol != curVol)
			{
				masterBus.setVolume(newVol);
			}
		}
	}

	public void ChangeVolume(float volume)
	{
		AmbientVolume = volume;
		// The effective ambient level is the setting times the cutscene volume, and ambience
		// toggles only when that product crosses 0.03 in the direction that changes state. With
		// AmbientVolume 0.5 and CutsceneVolume 0.04, the product 0.02 switches it off; raising
		// CutsceneVolume back to 1 gives 0.5 and switches it on.
		if ((_on && AmbientVolume * CutsceneVolume < 0.03f) ||
			(!_on && AmbientVolume * CutsceneVolume >= 0.03f))
		{
			ToggleAmbience();
			// After the toggle, the bus mute state mirrors _on.
			ambientBus.setMute(!_on);
		}
		if(_on)
		{
			float curVol;
			ambientBus.getVolume(out curVol);
			float newVol = Mathf.Pow(10, VolumeCurve.Evaluate(AmbientVolume * CutsceneVolume));
			if (newVol != curVol)
			{
				ambientBus.setVolume(newVol);
			}
		}
	}

	/// <summary>
	/// Starts true, so the first ChangeVolume toggles only when the product is below 0.03.
	/// </summary>
	private bool _on = true;

	/// <summary>
	/// Caches scene prefix checks. The outer key is a track's SectionNameStart array, compared by
	/// reference, and the inner key is the scene name.
	/// </summary>
	private Dictionary<string[], Dictionary<string, bool>> _matches = new Dictionary<string[], Dictionary<string, bool>>();
	/// <summary>
	/// Caches tag checks, keyed by scene name and then by the reference of a track's SectionTags
	/// array. Each result is computed once and reused on later frames.
	/// </summary>
	private Dictionary<string, Dictionary<string[], bool>> _tagsMatch = new Dictionary<string, Dictionary<string[], bool>>();

	private bool Contains(string[] array, string tag)
    {
		for(int i = 0; i < array.Length; i++)
        {
			if(array[i] == tag)
            {
				return true;
            }
        }
		return false;
    }

	/// <summary>
	/// Returns NONE when the track may play now, TIME when it fails only on its daytime window, and
	/// OTHER for any other failure. Checks run in order: scene prefix, scene tags, weather, season,
	/// holiday, the Fixed flag and cutscene tags, then time of day and character count.
	/// CharacterAnimation can finally replace the combined result.
	/// </summary>
	private AmbientStopReason CheckAmbientTrack(AmbientTrackInfo song)
	{
		bool condition = true;

		if (GameData.Instance != null)
		{
			if (GameData.Instance._atlas != null && GameData.Instance._atlas.CurrentScene != null)
			{
				bool validSceneData = true;
				// An empty prefix list accepts every scene; otherwise the scene name must start
				// with one of the prefixes, so a prefix "Town" accepts "Town_North".
				if (song.SectionNameStart.Length != 0)
				{
					validSceneData = false;
					if(!_matches.ContainsKey(song.SectionNameStart))
                    {
						_matches[song.SectionNameStart] = new Dictionary<string, bool>();
                    }
					if(!_matches[song.SectionNameStart].ContainsKey(GameData.Instance._atlas.CurrentScene))
                    {
						for (int i = 0; i < song.SectionNameStart.Length; i++)
						{
							if (GameData.Instance._atlas.CurrentScene.StartsWith(song.SectionNameStart[i]))
							{
								validSceneData = true;
								break;
							}
						}
						_matches[song.SectionNameStart][GameData.Instance._atlas.CurrentScene] = validSceneData;
					}
					else
					{
						validSceneData = _matches[song.SectionNameStart][GameData.Instance._atlas.CurrentScene];
					}
				}

				if (validSceneData)
				{
					bool validTags = true;
					if (song.SectionTags.Length != 0)
					{
                        if(!_tagsMatch.ContainsKey(GameData.Instance._atlas.CurrentScene))
                        {
							_tagsMatch[GameData.Instance._atlas.CurrentScene] = new Dictionary<string[], bool>();
                        }
						if(!_tagsMatch[GameData.Instance._atlas.CurrentScene].ContainsKey(song.SectionTags))
                        {
							// A tag starting with "!" requires the scene not to have that tag, and
							// any other tag requires the scene to have it. For tags {"Indoor",
							// "!Night"}, a scene tagged only "Indoor" passes and one tagged
							// "Indoor" and "Night" fails.
							foreach (string tag in song.SectionTags)
							{
								if (tag.StartsWith("!"))
								{
									if (!Contains(GameData.Instance.GetSceneInfos(GameData.Instance._atlas.CurrentScene).Tags, tag.Substring(1)))
									{
										continue;
									}
									validTags = false;
									break;
								}
								else if (!Contains(GameData.Instance.GetSceneInfos(GameData.Instance._atlas.CurrentScene).Tags, tag))
								{
									validTags = false;
									break;
								}
							}
							_tagsMatch[GameData.Instance._atlas.CurrentScene][song.SectionTags] = validTags;
						}
                        else
						{
							validTags = _tagsMatch[GameData.Instance._atlas.CurrentScene][song.SectionTags];
						}
					}
					if (!validTags)
					{
						return AmbientStopReason.OTHER;
					}
					bool validWeather = true;
					// A null or empty weather list allows any weather; otherwise the current
					// weather must be one of the listed types.
					if (song.WeatherTypes != null && song.WeatherTypes.Length > 0)
					{
						validWeather = false;
						foreach (SocialSimulator.Data.WeatherType wt in song.WeatherTypes)
						{
							if (GameData.Instance.CurrentSimulation.Weather == wt)
							{
								validWeather = true;
							}
						}
					}

					FLAGGED_SEASON season = GameData.Instance.CurrentSimulation.CurrentTime.GetFlaggedSeason();
					// Passes when every bit of the current season flag is also set in the track's
					// Seasons mask.
					bool validSeason = (season & song.Seasons) == season;


					bool validHoliday = true;
					if (!string.IsNullOrEmpty(song.Holiday))
                    {
						// "BloodMoon" is checked through BloodMoonActive; any other holiday string
						// must equal the name that IsHoliday returns.
						if(song.Holiday == "BloodMoon")
                        {
							if (GameData.Instance.BloodMoonActive())
                            {
								validHoliday = true;
							}
                            else
                            {
								validHoliday = false;
                            }
						}
                        else if(GameData.Instance.IsHoliday() != song.Holiday)
                        {
							validHoliday = false;
						}
					}
					// validWeather also serves as the gate for the Fixed flag and the cutscene
					// tags, so a failure in any of these ends as OTHER.
					if (song.Fixed && !GameData.Instance.PillarsData.PlayedCutscene)
                    {
						validWeather = false;
                    }

					// Every non-blank cutscene tag must appear in MusicManager.Instance.Tags;
					// blank entries are ignored.
					if (song.CutsceneTags != null && song.CutsceneTags.Length > 0)
                    {
						foreach(string tag in song.CutsceneTags)
                        {
							if (!string.IsNullOrWhiteSpace(tag))
							{
								bool found = false;

								foreach (string mtag in MusicManager.Instance.Tags)
								{
									if (tag == mtag)
									{
										found = true;
										break;
									}
								}
								if (!found)
								{
									validWeather = false;
									break;
								}
							}
                        }
                    }

					// Only time, everything else must pass
					if (validWeather && validSeason && validHoliday)
					{
						int currTOD = GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay();

						// Unless a track sets IgnoreSeasonalTime, months 1 and 3 remap the time of
						// day through the summer or winter curve. The time is divided by 86400,
						// evaluated on the curve, and scaled back by FarmTime.TICKS_IN_DAY.
						if (!song.IgnoreSeasonalTime)
						{
							if (GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() == 1)
							{
								currTOD = (int)(GameData.Instance.ConfigData.WeatherProbabilities.SummerCurve.Evaluate(currTOD / 86400f) * FarmTime.TICKS_IN_DAY);
							}
							else if (GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() == 3)
							{
								currTOD = (int)(GameData.Instance.ConfigData.WeatherProbabilities.WinterCurve.Evaluate(currTOD / 86400f) * FarmTime.TICKS_IN_DAY);
							}
						}

						// When start is below end the window is [start, end); otherwise it wraps
						// past the day boundary. With start 70000 and end 20000, a time of 80000
						// or 10000 passes, while 30000 returns TIME.
						if (song.DayTimeStart < song.DayTimeEnd)
						{
							if (currTOD >= song.DayTimeStart && currTOD < song.DayTimeEnd)
							{
								// A minimum of 0 turns off the character count check.
								if (song.MinimumCharactersInScene == 0 || GameData.Instance.GetNumberCharactersInScene() >= song.MinimumCharactersInScene)
								{
									condition = true;
								}
								else
								{
									return AmbientStopReason.OTHER;
								}
							}
							else
							{
								return AmbientStopReason.TIME;
							}
						}
						else
						{
							if (currTOD >= song.DayTimeStart || currTOD < song.DayTimeEnd)
							{
								if (song.MinimumCharactersInScene == 0 || GameData.Instance.GetNumberCharactersInScene() >= song.MinimumCharactersInScene)
								{
									condition = true;
								}
								else
								{
									return AmbientStopReason.OTHER;
								}
							}
							else
							{
								return AmbientStopReason.TIME;
							}
						}
					}
					else
					{
						condition = false;
					}
				}
				else
				{
					condition = false;
				}
			}
			else
			{
				condition = false;
			}
		}
		else
		{
			// Without GameData, only title tracks can play, and only while the main menu is
			// active.
			if (song.TitleMusic && FarmSceneManager.Singleton && FarmSceneManager.Singleton.IsMainMenu)
            {
				condition = true;
			}
            else
            {
				condition = false;
            }
		}

		// -1 means no animation requirement. Any other value makes the result depend only on
		// whether that character animation is active, replacing every earlier true or false
		// outcome except the early returns above.
		if(song.CharacterAnimation != -1)
        {
			if(GameData.Instance && GameData.Instance.CharacterAnimated(song.CharacterAnimation))
            {
				condition = true;
            }
            else
            {
				condition = false;
            }
        }

		if (!condition)
		{
			return AmbientStopReason.OTHER;
		}
		return AmbientStopReason.NONE;
	}

	void Update()
	{
		if (_on)
		{
			// Each channel is handled on its own; q indexes Channels, _audioSources,
			// _currentTracks and _stopReasons alike.
			for (int q = 0; q < _audioSources.Length; q++)
			{
				AmbientTrackInfo track = null;
				int index = -1;
				AmbientStopReason reason = AmbientStopReason.NONE;

				for (int i = 0; i < Channels[q].Infos.Length; i++)
				{
					AmbientTrackInfo song = Channels[q].Infos[i];

					AmbientStopReason temp = CheckAmbientTrack(song);
					// The first passing track wins, but later tracks are still checked so that
					// every stop reason stays current. reason captures the winner's previous-frame
					// result before it is overwritten.
					if (index == -1 && temp == AmbientStopReason.NONE)
					{
						reason = _stopReasons[q][i];
						track = Channels[q].Infos[i];
						index = i;
					}
					_stopReasons[q][i] = temp;
				}

				// An emitter is added when the chosen track changes, or when the chosen track has
				// lost its entry while other entries remain. A track with an empty event path
				// never gets an emitter.
				if (track != _currentTracks[q] || (track != null && !string.IsNullOrEmpty(track.Track) && _audioSources[q].Count > 0))
				{
					if (track != null && !string.IsNullOrEmpty(track.Track) && !_audioSources[q].ContainsKey(track))
					{
						StudioEventEmitter sourceTypePrimary = gameObject.AddComponent<StudioEventEmitter>();
						sourceTypePrimary.Event = track.Track;
						PlayInfo pinfo = new PlayInfo() { PrimarySource = sourceTypePrimary, FadeTime = 0 };
						_audioSources[q][track] = pinfo;
					}
					_currentTracks[q] = track;
                }

                List<AmbientTrackInfo> removeTracks = null;
				bool canStart = true;
                // Removals are collected and applied after the loop because a dictionary cannot
                // change while it is being enumerated.
                foreach (var details in _audioSources[q])
				{
					PLAYBACK_STATE state;
					// If the playback state cannot be read, the entry is removed only once it has
					// been started, so a new emitter that has not yet played is kept.
					if (details.Value.PrimarySource.EventInstance.getPlaybackState(out state) == FMOD.RESULT.OK)
					{
						switch (state)
						{
							case PLAYBACK_STATE.PLAYING:
							case PLAYBACK_STATE.STARTING:
							case PLAYBACK_STATE.SUSTAINING:
								{
									if (details.Key != _currentTracks[q])
									{
										// A track that is no longer chosen, fails only on time and
										// has a FadeTime fades out over that many unscaled
										// seconds. With FadeTime 4 and Volume 0.8, after 1 second
										// the volume is 0.8 × FadeOutCurve(0.75); at 4 seconds the
										// event is stopped and released.
										if (CheckAmbientTrack(details.Key) == AmbientStopReason.TIME && details.Key.FadeTime > 0)
										{
											details.Value.FadeTime += Time.unscaledDeltaTime;
											float newVol = details.Key.Volume;
											if (details.Value.FadeTime > 0)
											{
												details.Value.FadeTime = Mathf.Clamp(details.Value.FadeTime, 0, details.Key.FadeTime);
												newVol *= FadeOutCurve.Evaluate(1 - details.Value.FadeTime / details.Key.FadeTime);
											}
											// Any remaining fade-in factor is applied here without
											// being advanced.
											if (details.Value.FadeInTime > 0)
											{
												newVol *= FadeInCurve.Evaluate(1 - details.Value.FadeInTime / details.Key.FadeInTime);
											}
											details.Value.PrimarySource.EventInstance.setVolume(newVol);
											if (details.Value.FadeTime >= details.Key.FadeTime)
											{
												details.Value.PrimarySource.EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
												details.Value.PrimarySource.EventInstance.release();
											}
										}
										else
										{
											// A track dropped for any other reason stops at once,
											// and canStart holds back the new track for this
											// frame.
											details.Value.StoppedManually = true;
											canStart = false;
											details.Value.PrimarySource.EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
											details.Value.PrimarySource.EventInstance.release();
										}
									}
									else
									{
										float newVol = details.Key.Volume;
										// If the chosen track is playing while partly faded out,
										// FadeTime counts back down so its volume recovers instead
										// of jumping; FadeInTime counts down the same way.
										if (details.Value.FadeTime > 0)
										{
											details.Value.FadeTime = Mathf.Clamp(details.Value.FadeTime - Time.unscaledDeltaTime, 0, details.Key.FadeTime);
											newVol *= FadeOutCurve.Evaluate(1 - details.Value.FadeTime / details.Key.FadeTime);
										}
										if (details.Value.FadeInTime > 0)
										{
											details.Value.FadeInTime = Mathf.Clamp(details.Value.FadeInTime - Time.unscaledDeltaTime, 0, details.Key.FadeInTime);
											newVol *= FadeInCurve.Evaluate(1 - details.Value.FadeInTime / details.Key.FadeInTime);
										}
										details.Value.PrimarySource.EventInstance.setVolume(newVol);
									}
									break;
								}
							default:
								{
									if (state == PLAYBACK_STATE.STOPPING)
									{
										// A manually stopped track that becomes chosen again is
										// replayed on the same emitter. Otherwise its StoppedTime
										// grows, and it blocks new starts until that time reaches
										// the track's FadeTime.
										if(details.Value.StoppedManually)
                                        {
											if(details.Key == _currentTracks[q])
                                            {
												details.Value.PrimarySource.Play();
											}
                                            else
                                            {
												details.Value.StoppedTime += Time.unscaledDeltaTime;
												if (details.Key.FadeTime > details.Value.StoppedTime)
												{
													canStart = false;
												}
											}
										}
                                        else
                                        {
											// A track that ended by itself is removed. A
											// once-per-day track also records the current day
											// number, the tick count divided by
											// FarmTime.TICKS_IN_DAY, at its index in
											// Channels[q].Infos.
											if(details.Key.PlayOncePerDay)
                                            {
												int dayIndex = Array.IndexOf(Channels[q].Infos, details.Key);
												if (lastDay == null || lastDay.Length <= dayIndex)
												{
													Array.Resize(ref lastDay, dayIndex + 1);
												}
												lastDay[dayIndex] = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY;
 											}
											if (removeTracks == null)
											{
												removeTracks = new List<AmbientTrackInfo>();
											}
											removeTracks.Add(details.Key);
											Destroy(details.Value.PrimarySource);
										}
									}
									else
									{
										if (removeTracks == null)
										{
											removeTracks = new List<AmbientTrackInfo>();
										}
										removeTracks.Add(details.Key);
										Destroy(details.Value.PrimarySource);
									}
									break;
								}
						}
					}
                    else if(details.Value.Started)
                    {
						if (removeTracks == null)
						{
							removeTracks = new List<AmbientTrackInfo>();
						}
						removeTracks.Add(details.Key);
						Destroy(details.Value.PrimarySource);
					}
                }
				if(removeTracks != null)
                {
					foreach(var key in removeTracks)
                    {
						_audioSources[q].Remove(key);
					}
				}

				if (track != null && !string.IsNullOrEmpty(track.Track) && _audioSources[q].ContainsKey(track))
				{
					// Started prevents the track from being replayed every frame. The fade-in runs
					// only when the track's previous reason was TIME, so entering its time window
					// ramps it up from silence, while any other change starts it at full Volume.
					if (!_audioSources[q][track].Started && canStart)
					{
						_audioSources[q][track].PrimarySource.Play();
						_audioSources[q][track].Started = true;
						if (reason == AmbientStopReason.TIME && track.FadeInTime > 0)
						{
							_audioSources[q][track].FadeInTime = track.FadeInTime;
							_audioSources[q][track].PrimarySource.EventInstance.setVolume(0);
						}
						else
						{
							_audioSources[q][track].PrimarySource.EventInstance.setVolume(track.Volume);
						}
					}
				}
			}
		}
	}

	public void ToggleAmbience()
	{
		// Turning off stops every emitter without FMOD fade-out, destroys it and clears the
		// current tracks. Turning on only flips the flag, and Update rebuilds the emitters on the
		// next frame.
		if (_on)
		{
			for (int q = 0; q < _audioSources.Length; q++)
			{
				foreach (var details in _audioSources[q])
				{
					details.Value.PrimarySource.AllowFadeout = false;
					details.Value.PrimarySource.Stop();
					Destroy(details.Value.PrimarySource);
				}
				_audioSources[q].Clear();
				_currentTracks[q] = null;
			}
		}
		_on = !_on;
	}
}
