/*
 * Picks the background music each frame from the ordered Songs rules and plays it through FMOD
 * StudioEventEmitters added to this GameObject. Update tests the songs in order, and the first
 * whose scene, weather, cutscene, holiday, day, season, time and once-per-day conditions hold
 * wins. Grouped songs are instead played from a shuffled rotation. _audioSources maps each song to
 * its emitter and play state. Songs that are no longer current are faded or stopped, finished
 * entries are removed with their emitters destroyed, and the new song starts only when canSilence
 * stays true. Volume from the player config drives the "bus:/Music" bus, and a zero volume mutes
 * through ToggleMusic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class SongInfo
{
	public string Song;
	public string[] SectionNameStart;
	public WeatherType[] WeatherTypes;
	/// <summary>
	/// DayTimeStart and DayTimeEnd form a time-of-day window, compared against GetTimeOfDay. When
	/// Start is not less than End, the window wraps past midnight.
	/// </summary>
	public long DayTimeStart;
	public long DayTimeEnd;
	public FLAGGED_DAY_OF_WEEK DaysOfWeek = FLAGGED_DAY_OF_WEEK.MONDAY | FLAGGED_DAY_OF_WEEK.TUESDAY | FLAGGED_DAY_OF_WEEK.WEDNESDAY | FLAGGED_DAY_OF_WEEK.THURSDAY | FLAGGED_DAY_OF_WEEK.FRIDAY | FLAGGED_DAY_OF_WEEK.SATURDAY | FLAGGED_DAY_OF_WEEK.SUNDAY;
	public FLAGGED_SEASON Seasons = FLAGGED_SEASON.SPRING | FLAGGED_SEASON.SUMMER | FLAGGED_SEASON.FALL | FLAGGED_SEASON.WINTER;
	public bool IgnoreSeasonalTime;

	public bool TitleMusic;
	/// <summary>
	/// Once this song's emitter ends on its own, the same day number is stored in lastDay and the
	/// song is skipped for the rest of that day.
	/// </summary>
	public bool PlayOncePerDay;

	/// <summary>
	/// When above zero, playback is stopped after this many unscaled seconds, then SilenceTime
	/// seconds pass before the entry is dropped.
	/// </summary>
	public float TimeToPlay;
	public float SilenceTime;

	/// <summary>
	/// -1 disables the character-animation test; any other value overrides all other conditions.
	/// </summary>
	public int CharacterAnimation = -1;

	/// <summary>
	/// 0 means no group. Songs sharing a nonzero Group are rotated through GroupList.
	/// </summary>
	public int Group;
	public bool PlayAfter;

	public bool NotCutscene;
	public string Holiday;

	/// <summary>
	/// When set, an outgoing song is faded by FadeOutCurve over FadeOutTime seconds instead of
	/// being stopped straight away with FMOD's fade-out.
	/// </summary>
	public bool FadeOutInCode;
	public float FadeOutTime;
	/// <summary>
	/// Seconds an outgoing song keeps blocking the next song from starting.
	/// </summary>
	public float FadeTime = 2;

	public string[] CutsceneTags;
	public bool Fixed;

	public bool FishingContest;
}
/// <summary>
/// Per-emitter playback state for one song, kept in _audioSources.
/// </summary>
public class PlayInfo
{
	public StudioEventEmitter PrimarySource;
	/// <summary>
	/// Elapsed seconds of a code-driven fade-out, counted from 0 once the song is no longer
	/// current.
	/// </summary>
	public float FadeTime;
	public bool Started;
	/// <summary>
	/// Set when the song was stopped because another song replaced it, as opposed to ending by
	/// itself.
	/// </summary>
	public bool StoppedManually;
	public float TotalPlayTime;
	public float StoppedTime;
	public bool StoppedForSilence;
	public float FadeInTime;
}

public class MusicManager : MonoBehaviour
{
	public float TimeToFade = 5;
	public float GlobalVolume = 0.5f;
	/// <summary>
	/// Keyed by SongInfo reference, so each song has at most one emitter at a time.
	/// </summary>
	private Dictionary<SongInfo, PlayInfo> _audioSources = new Dictionary<SongInfo, PlayInfo>();
	public static MusicManager Instance;
	public SongInfo[] Songs;
	private SongInfo _currentSong;
	public string[] Tags = new string[0];
	/// <summary>
	/// Holds one entry per index in Songs: the day number (CurrentTime / TICKS_IN_DAY) on which
	/// that song last finished.
	/// </summary>
	private long[] lastDay;
	/// <summary>
	/// -1 means no group is active. A different group value forces the rotation to be rebuilt.
	/// </summary>
	private int CurrentGroup = -1;
	/// <summary>
	/// Rotation order of the active group. Its head is the song that plays.
	/// </summary>
	private List<SongInfo> GroupList;
	public bool _on = true;
	public bool MusicOffUntilSceneChange;
	private FMOD.Studio.Bus bus;

	public AnimationCurve FadeOutCurve, FadeInCurve;

	// Start is called before the first frame update
	private void Start()
	{
		Instance = this;
		// Sized once from Songs, so lastDay indices stay in step only while Songs keeps its
		// length.
		lastDay = new long[Songs.Length];
		bus = RuntimeManager.GetBus("bus:/Music");

		ChangeVolume(FarmSceneManager.PlayerConfig.MusicVolume);
		// Config changes re-apply the volume; OnDestroy removes this handler.
		FarmSceneManager.PlayerConfigChanged += FarmSceneManager_ConfigLoaded;
	}

	private void FarmSceneManager_ConfigLoaded(object sender, EventArgs e)
	{
		ChangeVolume(FarmSceneManager.PlayerConfig.MusicVolume);
	}

	private void OnDestroy()
	{
		FarmSceneManager.PlayerConfigChanged -= FarmSceneManager_ConfigLoaded;
	}

	public void ChangeVolume(float volume)
	{
		GlobalVolume = volume;

		// Keeps _on in step with the volume. A volume of 0 mutes, and any nonzero volume unmutes.
		// For ChangeVolume(0) with _on true, ToggleMusic sets _on to false, so setVolume is
		// skipped.
		if ((_on && GlobalVolume == 0) || (!_on && GlobalVolume != 0))
		{
			ToggleMusic();
		}

		if (_on)
		{
			// Maps volume 0..1 to a gain of 0.1..1 on a log scale. For 0.5, Lerp gives −0.5 and
			// 10^−0.5 ≈ 0.316; for 1 the gain is 1.
			float amp = Mathf.Pow(10f, Mathf.Lerp(-1f, 0f, GlobalVolume));
			bus.setVolume(amp);
		}
	}

	// Update is called once per frame
	private void Update()
	{
		if (_on)
		{
			SongInfo newSong = null;
			// i is the index of the matched song in Songs, and stays -1 when none matches.
			int i = -1;

			// With music held off, newSong stays null, so the current song is faded out and
			// nothing new starts.
			if (!MusicOffUntilSceneChange)
			{
				for (int k = 0; k < Songs.Length; k++)
				{
					SongInfo song = Songs[k];
					bool playSong = true;

					if (GameData.Instance != null)
					{
						// Title music plays whenever the demo overlay is showing, whatever the
						// other conditions.
						if (song.TitleMusic && GameData.Instance.DemoScreenOverlay && GameData.Instance.DemoScreenOverlay.activeInHierarchy)
						{
							playSong = true;
						}
						else
						{
							// The contest song plays while a contest is accepted and either its
							// cutscene has not played or the hour is before 16.
							if (song.FishingContest && GameData.Instance.FishingData != null && GameData.Instance.FishingData.Accepted && (!GameData.Instance.FishingData.CutscenePlayed || GameData.Instance.CurrentSimulation.CurrentTime.GetHour() < 16))
							{
								playSong = true;
							}
							else
							{
								if (GameData.Instance._atlas != null)
								{
									if (GameData.Instance._atlas.CurrentScene == null)
									{
										// With no current scene, only title music that is already
										// current keeps playing.
										playSong = _currentSong == song && _currentSong.TitleMusic;
									}
									else
									{
										bool sceneMatch = true;

										// An empty SectionNameStart matches every scene. Otherwise
										// the scene name must start with one of the prefixes.
										if (song.SectionNameStart.Length > 0)
										{
											sceneMatch = false;
											for (int l = 0; l < song.SectionNameStart.Length; l++)
											{
												if (GameData.Instance._atlas.CurrentScene.StartsWith(song.SectionNameStart[l]))
												{
													sceneMatch = true;
													break;
												}
											}
										}

										if (sceneMatch)
										{
											bool meetsConditions = true;

											// Weather is an any-of test against the listed types.
											if (song.WeatherTypes != null && song.WeatherTypes.Length > 0)
											{
												meetsConditions = false;
												foreach (WeatherType weatherType in song.WeatherTypes)
												{
													if (GameData.Instance.CurrentSimulation.Weather == weatherType)
													{
														meetsConditions = true;
													}
												}
											}

											// NotCutscene songs are blocked in every cutscene mode
											// except FISHING.
											if (song.NotCutscene && GameData.Instance && GameData.Instance.CutsceneMode != CutsceneMode.NONE && GameData.Instance.CutsceneMode != CutsceneMode.FISHING)
											{
												meetsConditions = false;
											}

											// Cutscene tags are an all-of test: each non-blank tag
											// must appear in Tags.
											if (song.CutsceneTags != null && song.CutsceneTags.Length > 0)
											{
												foreach (string tag in song.CutsceneTags)
												{
													if (!string.IsNullOrWhiteSpace(tag))
													{
														bool found = false;

														foreach (string current in Tags)
														{
															if (tag == current)
															{
																found = true;
																break;
															}
														}

														if (!found)
														{
															meetsConditions = false;
															break;
														}
													}
												}
											}
											
											if (song.Fixed)
											{
												if (!GameData.Instance.PillarsData.PlayedCutscene)
												{
													meetsConditions = false;
												}
											}

											if (meetsConditions)
											{
												int currentTimeOfDay = GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay();
												FLAGGED_DAY_OF_WEEK currentDay = FarmTime.FlaggedDaysOfWeek[GameData.Instance.CurrentSimulation.CurrentTime.GetDay()];
												bool checkDayTime = true;
												// BloodMoon, Funeral and Wedding are checked
												// specially. A funeral or wedding counts only within
												// its configured [start, end) time and when one is
												// recorded for today's total day. Any other Holiday
												// name must equal IsHoliday().
												if (!string.IsNullOrEmpty(song.Holiday))
												{
													if (song.Holiday == "BloodMoon")
													{
														if (GameData.Instance.BloodMoonActive())
														{
															checkDayTime = true;
														}
														else
														{
															checkDayTime = false;
														}
													}
													else if (song.Holiday == "Funeral")
													{
														if (GameData.Instance.ConfigData.SocialParameters.FuneralStartTime <= currentTimeOfDay && currentTimeOfDay < GameData.Instance.ConfigData.SocialParameters.FuneralEndTime && GameData.Instance.Funerals.ContainsKey((long)GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay()))
														{
															checkDayTime = true;
														}
														else
														{
															checkDayTime = false;
														}
													}
													else if (song.Holiday == "Wedding")
													{
														if (GameData.Instance.ConfigData.SocialParameters.WeddingStartTime <= currentTimeOfDay && currentTimeOfDay < GameData.Instance.ConfigData.SocialParameters.WeddingEndTime && GameData.Instance.Weddings.ContainsKey((long)GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay()))
														{
															checkDayTime = true;
														}
														else
														{
															checkDayTime = false;
														}
													}
													else if (GameData.Instance.IsHoliday() != song.Holiday)
													{
														checkDayTime = false;
													}
												}
												
												if (checkDayTime)
												{
													// The day's flag must be included in DaysOfWeek, and
													// the same test on the next branch applies to
													// seasons.
													if ((currentDay & song.DaysOfWeek) != currentDay)
													{
														playSong = false;
													}
													else
													{
														FLAGGED_SEASON currentSeason = GameData.Instance.CurrentSimulation.CurrentTime.GetFlaggedSeason();
														if ((currentSeason & song.Seasons) != currentSeason)
														{
															playSong = false;
														}
														else if (song.DayTimeStart < song.DayTimeEnd)
														{
                                                            if (((song.IgnoreSeasonalTime ? song.DayTimeStart : GameData.Instance.AdjustTimeForSeason(song.DayTimeStart)) <= currentTimeOfDay && currentTimeOfDay < (song.IgnoreSeasonalTime ? song.DayTimeEnd : GameData.Instance.AdjustTimeForSeason(song.DayTimeEnd))))
                                                            {
                                                                playSong = true;
                                                            }
                                                            else
                                                            {
                                                                playSong = false;
                                                            }
                                                        }
														else if ((song.IgnoreSeasonalTime ? song.DayTimeStart : GameData.Instance.AdjustTimeForSeason(song.DayTimeStart)) <= currentTimeOfDay || currentTimeOfDay < (song.IgnoreSeasonalTime ? song.DayTimeEnd : GameData.Instance.AdjustTimeForSeason(song.DayTimeEnd)))
                                                        {
                                                            playSong = true;
                                                        }
                                                        else
                                                        {
                                                            playSong = false;
                                                        }
													}
												}
												else
												{
													playSong = false;
												}
											}
											else
											{
												playSong = false;
											}
										}
										else
										{
											playSong = false;
										}
									}
								}
								else
								{
									playSong = false;
								}

								// Skipped if this song already finished on the current day.
								if (song.PlayOncePerDay && lastDay[k] == GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY)
								{
									playSong = false;
								}
							}
						}
					}
					else if (song.TitleMusic && FarmSceneManager.Singleton && FarmSceneManager.Singleton.IsMainMenu)
					{
						playSong = true;
					}
					else
					{
						playSong = false;
					}

					// The character-animation test replaces whatever was decided above, including
					// title music.
					if (song.CharacterAnimation != -1)
					{
						if (GameData.Instance && GameData.Instance.CharacterAnimated(song.CharacterAnimation))
						{
							playSong = true;
						}
						else
						{
							playSong = false;
						}
					}

					// The first matching song wins, so its order in Songs sets its priority.
					if (playSong)
					{
						newSong = Songs[k];
						i = k;
						break;
					}
				}

				List<SongInfo> GroupInfo = new List<SongInfo>();
				// When the matched song belongs to a new group, the members are collected in Songs
				// order and then shuffled into GroupList.
				if (newSong != null && newSong.Group != 0)
				{
					if (newSong.Group != CurrentGroup)
					{
						int toRemove = -1;

						for (int k = 0; k < Songs.Length; k++)
						{
							if (newSong.Group == Songs[k].Group)
							{
								GroupInfo.Add(Songs[k]);

								// If the outgoing song was once-per-day, the last PlayAfter member
								// is pinned to the head of the rotation.
								if (Songs[k].PlayAfter && _currentSong != null && _currentSong.PlayOncePerDay) toRemove = GroupInfo.Count - 1;
							}
						}

						GroupList = new List<SongInfo>();
						if (toRemove != -1)
						{
							GroupList.Add(GroupInfo[toRemove]);
							GroupInfo.RemoveAt(toRemove);
						}

						System.Random random = new System.Random();

						while (GroupInfo.Count > 0)
						{
							int next;
							// With a pinned head, insert positions run from 1 to Count, so the
							// pinned song stays first; otherwise any position, 0 included, can be
							// chosen.
							if (toRemove != -1) next = random.Next(GroupList.Count) + 1;
							else next = random.Next(GroupList.Count + 1);
							GroupList.Insert(next, GroupInfo[0]);
							GroupInfo.RemoveAt(0);
						}

						CurrentGroup = newSong.Group;
					}

					// The song that plays is the rotation head, which may differ from the song
					// that matched.
					newSong = GroupList[0];
				}
				else
				{
					CurrentGroup = -1;
					GroupList = null;
				}
			}

			// On a song change, or when the current song's entry has been removed, an emitter is
			// registered for the new song. It is started only at the end of Update, once
			// canSilence allows.
			if (newSong != _currentSong || (_currentSong != null && !_audioSources.ContainsKey(_currentSong)))
			{
				if (newSong != null && !string.IsNullOrEmpty(newSong.Song) && !_audioSources.ContainsKey(newSong))
				{
					StudioEventEmitter emitter = gameObject.AddComponent<StudioEventEmitter>();
					emitter.Event = newSong.Song;

					PlayInfo info = new PlayInfo { PrimarySource = emitter, FadeTime = 0 };

					_audioSources[newSong] = info;
				}

				_currentSong = newSong;
			}
			else if (_currentSong != null)
			{
				// Unscaled time is used, so play time keeps counting while Time.timeScale is 0.
				_audioSources[_currentSong].TotalPlayTime += Time.unscaledDeltaTime;

				if (_currentSong.TimeToPlay > 0 && _audioSources[_currentSong].TotalPlayTime > _currentSong.TimeToPlay)
				{
					_audioSources[_currentSong].PrimarySource.EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
					_audioSources[_currentSong].PrimarySource.EventInstance.release();

					_audioSources[_currentSong].StoppedForSilence = true;
				}
			}

			List<SongInfo> toRemoveRemove = new List<SongInfo>();
			bool canSilence = true;
			foreach (KeyValuePair<SongInfo, PlayInfo> pair in _audioSources)
			{
				// Entries stopped for silence count only for the current song. After SilenceTime
				// it is removed and the group head moves to the tail, so the next Update picks the
				// next group song.
				if (pair.Value.StoppedForSilence)
				{
					if (pair.Key == _currentSong)
					{
						_audioSources[_currentSong].StoppedTime += Time.unscaledDeltaTime;
						if (_audioSources[_currentSong].StoppedTime > _currentSong.SilenceTime)
						{
							toRemoveRemove.Add(_currentSong);

							if (_currentSong.Group != 0)
							{
								GroupList.Add(GroupList[0]);
								GroupList.RemoveAt(0);
							}
						}
					}
					continue;
				}

				// Removals are collected and applied after the loop, because the dictionary cannot
				// change while it is being enumerated.
				FMOD.Studio.PLAYBACK_STATE state;
				FMOD.RESULT result = pair.Value.PrimarySource.EventInstance.getPlaybackState(out state);
				if (result == FMOD.RESULT.OK)
				{
					if (state == FMOD.Studio.PLAYBACK_STATE.STARTING || state == FMOD.Studio.PLAYBACK_STATE.SUSTAINING || state == FMOD.Studio.PLAYBACK_STATE.PLAYING)
					{
						if (pair.Key != _currentSong)
						{
							// Outgoing songs fade in code or are stopped.
							if (pair.Key.FadeOutInCode)
							{
								pair.Value.FadeTime += Time.unscaledDeltaTime;
								float amp = 1.0f;

								if (pair.Value.FadeTime > 0)
								{
									pair.Value.FadeTime = Mathf.Clamp(pair.Value.FadeTime + Time.unscaledDeltaTime, 0, pair.Key.FadeOutTime);
									// The curve runs from 1 at the start of the fade to 0 at its
									// end. With FadeOutTime 4 and 1 second elapsed, the curve is
									// read at 0.75.
									amp *= FadeOutCurve.Evaluate(1 - (pair.Value.FadeTime / pair.Key.FadeOutTime));
								}
								pair.Value.PrimarySource.EventInstance.setVolume(amp);

								if (pair.Value.FadeTime >= pair.Key.FadeOutTime)
								{
									pair.Value.PrimarySource.EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
									pair.Value.PrimarySource.EventInstance.release();
									continue;
								}
								else if (pair.Value.FadeTime < pair.Key.FadeTime) canSilence = false;
							}
							else
							{
								// Marked manual so that its STOPPING phase counts as a
								// replacement, and the new song waits at least this frame.
								pair.Value.StoppedManually = true;
								canSilence = false;
								pair.Value.PrimarySource.EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
								pair.Value.PrimarySource.EventInstance.release();
							}
						}
					}
					else if (state == FMOD.Studio.PLAYBACK_STATE.STOPPING)
					{
						// A song that ends on its own is dropped at once, and a once-per-day song
						// records today in lastDay.
						if (!pair.Value.StoppedManually)
						{
							if (pair.Key.PlayOncePerDay && GameData.Instance && GameData.Instance.CurrentSimulation != null)
							{
								if (i != -1) lastDay[i] = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY;
							}

							toRemoveRemove.Add(pair.Key);
							Destroy(pair.Value.PrimarySource);
						}
						else if (pair.Key == _currentSong)
						{
							canSilence = false;
						}
						else
						{
							// A replaced song blocks the next song until it has been stopping for
							// longer than its FadeTime. With FadeTime 2, the next song starts
							// after more than 2 seconds.
							pair.Value.StoppedTime += Time.unscaledDeltaTime;

							if (pair.Key.FadeTime > pair.Value.StoppedTime)
							{
								canSilence = false;
							}
						}
					}
					else
					{
						if (!pair.Value.StoppedManually && pair.Key.PlayOncePerDay && GameData.Instance && GameData.Instance.CurrentSimulation != null)
						{
							if (i != -1) lastDay[i] = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY;
						}
						else if (pair.Value.StoppedManually)
						{
							pair.Value.StoppedTime += Time.unscaledDeltaTime;

							if (pair.Key.FadeTime > pair.Value.StoppedTime)
							{
								canSilence = false;
							}
						}

						toRemoveRemove.Add(pair.Key);
						Destroy(pair.Value.PrimarySource);
					}
				}
				else if (pair.Value.Started)
				{
					toRemoveRemove.Add(pair.Key);
					Destroy(pair.Value.PrimarySource);
				}
			}
			foreach (SongInfo key in toRemoveRemove)
			{
				_audioSources.Remove(key);
			}

			if (newSong != null && !string.IsNullOrEmpty(newSong.Song))
			{
				// The new song starts once, and only when no outgoing song set canSilence to false
				// this frame.
				if (_audioSources.ContainsKey(newSong) && !_audioSources[newSong].Started && canSilence)
				{
					_audioSources[newSong].PrimarySource.Play();
					_audioSources[newSong].Started = true;
				}
			}
		}
	}

	/// <summary>
	/// Turning music off stops every emitter at once, with no fade-out, destroys them and forgets
	/// the current song. Turning it on only unmutes the bus, and the next Update selects a song
	/// again.
	/// </summary>
	public void ToggleMusic()
	{
		if (_on)
		{
			foreach (KeyValuePair<SongInfo, PlayInfo> pair in _audioSources)
			{
				pair.Value.PrimarySource.AllowFadeout = false;
				pair.Value.PrimarySource.Stop();
				Destroy(pair.Value.PrimarySource);
			}
			_audioSources.Clear();

			_currentSong = null;
		}

		_on = !_on;
		bus.setMute(!_on);
	}

}
