using System;
using System.IO;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Xunit;

// FMODManager's flags, its singleton and the stand-ins' state are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FMODBankManagerTests : IDisposable {
	/// <summary>
	/// The folder gets a random name for each test instance, so the bank files made or added by one
	/// test never reach another.
	/// </summary>
	readonly string banksFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	readonly FMODBankManager audio = new FMODBankManager();
	readonly FMODManager manager = FMODManager.GetInstances();
	
	public FMODBankManagerTests(){
		foreach(string bank in new[] { "music", "ui", "ambience", "footsteps", "hit", "summon", "trap", "zh/victoryanimat", "en/hero1", "zh/hero1", "zh/hero2" }){
			AddBankFile(bank);
		}
		RuntimeUtils.BanksFolder = banksFolder;
		RuntimeManager.LoadedBanks.Clear();
		RuntimeManager.Instances.Clear();
		RuntimeManager.Buses.Clear();
		manager.setIsInitFMODOK(true);
		// The flag is static and the launch load sets it to true, as the first test checks, so it
		// is reset here and each test starts unlaunched.
		manager.setIsLoadBankOK(false);
	}
	
	public void Dispose(){
		Directory.Delete(banksFolder, true);
	}
	
	/// <summary>
	/// Makes a zero-byte file; only its presence counts, and CreateDirectory builds the zh/ or en/
	/// subfolder a language bank needs.
	/// </summary>
	void AddBankFile(string bank){
		string file = Path.Combine(banksFolder, bank + ".bank");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, new byte[0]);
	}
	
	static int Loads(string bank){
		return RuntimeManager.LoadedBanks.TryGetValue(bank + ".bank", out int loads) ? loads : 0;
	}
	
	FMODBankManager Started(){
		audio.LaunchGameLoadBank("EN", "ZH");
		return audio;
	}
	
	[Fact]
	public void LaunchGameLoadBankLoadsTheLaunchBanksAndTheDefaultVictoryBank(){
		Started();
		foreach(string bank in new[] { "music", "ui", "ambience", "footsteps", "hit", "zh/victoryanimat" }){
			Assert.Equal(1, Loads(bank));
		}
		// No en/victoryanimat file exists here, so the launch falls back to the zh default.
		Assert.Equal(0, Loads("en/victoryanimat"));
		Assert.True(manager.getIsLoadBankOK());
		Assert.True(manager.getIsDownLoadBankAssetsOK());
	}
	
	[Fact]
	public void NothingLoadsBeforeFMODStartsAndTheLaunchLoadRunsOnce(){
		// Before FMOD is marked as started, the launch load and LoadBank both do nothing, and the
		// loaded flag stays false.
		manager.setIsInitFMODOK(false);
		audio.LaunchGameLoadBank("EN", "ZH");
		audio.LoadBank("summon");
		Assert.Empty(RuntimeManager.LoadedBanks);
		Assert.False(manager.getIsLoadBankOK());
		
		manager.setIsInitFMODOK(true);
		// With the en file added first, the launch takes EN. The second LaunchGameLoadBank call
		// leaves music at 1 load.
		AddBankFile("en/victoryanimat");
		Started().LaunchGameLoadBank("EN", "ZH");
		Assert.Equal(1, Loads("music"));
		Assert.Equal(1, Loads("en/victoryanimat"));
		Assert.Equal(0, Loads("zh/victoryanimat"));
	}
	
	[Fact]
	public void LoadBankLoadsIntoTheDefaultOrTheActorList(){
		Started().LoadBank("summon");
		// "trap.bank" and "trap" are the same bank. The true argument puts it on the actor list,
		// which is what isUnLoadBankOK(..., true) checks.
		audio.LoadBank("trap.bank", true);
		Assert.Equal(1, Loads("summon"));
		Assert.Equal(1, Loads("trap"));
		Assert.True(audio.isUnLoadBankOK("summon", false));
		Assert.True(audio.isUnLoadBankOK("trap", true));
	}
	
	[Fact]
	public void LoadBankSkipsAMissingFileAndABankAlreadyListed(){
		// victory has no file, so it is skipped. summon is already listed after its first load, so
		// the actor-list load adds nothing and the count stays 1.
		Started().LoadBank("victory");
		audio.LoadBank("summon");
		audio.LoadBank("summon", true);
		Assert.Equal(0, Loads("victory"));
		Assert.Equal(1, Loads("summon"));
	}
	
	[Fact]
	public void LoadHeroBankTakesThePlayersLanguageElseTheDefault(){
		// hero1 has an en file and loads as en/hero1. hero2 has only a zh file and falls back to
		// zh. hero3 has neither and loads nothing.
		Started().LoadHeroBank("hero1", "EN", "ZH");
		audio.LoadHeroBank("hero2", "EN", "ZH");
		audio.LoadHeroBank("hero3", "EN", "ZH");
		Assert.Equal(1, Loads("en/hero1"));
		Assert.Equal(0, Loads("zh/hero1"));
		Assert.Equal(1, Loads("zh/hero2"));
		Assert.DoesNotContain(RuntimeManager.LoadedBanks.Keys, bank => bank.Contains("hero3"));
		Assert.True(audio.isUnLoadBankOK("zh/hero2", true));
	}
	
	[Fact]
	public void UnLoadBankUnloadsOneBankOrAllOfOneKind(){
		Started().LoadBank("summon");
		audio.LoadBank("ui");
		audio.LoadHeroBank("hero1", "EN", "ZH");
		audio.LoadHeroBank("hero2", "EN", "ZH");
		// The second argument means all banks and the third means the actor list: this call drops
		// only zh/hero2. The two calls below with an empty name clear the actor list, then the
		// default list.
		audio.UnLoadBank("zh/hero2", false, true);
		Assert.Equal(0, Loads("zh/hero2"));
		Assert.Equal(1, Loads("en/hero1"));
		
		audio.UnLoadBank(string.Empty, true, true);
		audio.UnLoadBank(string.Empty, true);
		Assert.Equal(0, Loads("en/hero1"));
		Assert.Equal(0, Loads("summon"));
		// ui was loaded at launch too, and launch banks go only with ClearAllBank.
		Assert.Equal(1, Loads("ui"));
	}
	
	[Fact]
	public void UnLoadBankOfOneKindLeavesTheOtherKindAndTheLaunchBanks(){
		Started().LoadBank("summon");
		audio.LoadBank("trap", true);
		// Unloading from the wrong list does nothing: summon sits on the default list and trap on
		// the actor list. music, a launch bank, survives unloading from either list.
		audio.UnLoadBank("summon", false, true);
		audio.UnLoadBank("trap", false);
		audio.UnLoadBank("music", false);
		audio.UnLoadBank("music", false, true);
		Assert.Equal(1, Loads("summon"));
		Assert.Equal(1, Loads("trap"));
		Assert.Equal(1, Loads("music"));
	}
	
	[Fact]
	public void PlayBankStartsTheEventWithTheParameterInItsName(){
		// The @@name@@value suffix is cut from the path and set as a parameter, and the bank named
		// by the second path segment, summon, is loaded.
		EventInstance click = Started().PlayBank("event:/summon/click@@volume@@0.5", false);
		Assert.Equal("event:/summon/click", click.Path);
		Assert.Equal(PLAYBACK_STATE.PLAYING, click.State);
		Assert.Equal(0.5f, click.Parameters["volume"]);
		Assert.Equal(1, Loads("summon"));
	}
	
	[Fact]
	public void PlayBankRules(){
		// PlayBank gives null before the launch load, and also for an empty name.
		Assert.Null(audio.PlayBank("event:/ui/click", false));
		Started();
		Assert.Null(audio.PlayBank(string.Empty, false));
		
		// A value passed as the third argument overrides the one in the name: 0.8 rather than 0.5.
		EventInstance click = audio.PlayBank("event:/ui/click@@volume@@0.5", false, 0.8f);
		Assert.Equal(0.8f, click.Parameters["volume"]);
		EventInstance music = audio.PlayBank("event:/music/theme", false);
		// Playing a cached path again returns the same instance, takes the new parameter value 0.3
		// and keeps it playing.
		Assert.Same(click, audio.PlayBank("event:/ui/click@@volume@@0.3", true));
		Assert.Equal(0.3f, click.Parameters["volume"]);
		Assert.Equal(PLAYBACK_STATE.PLAYING, click.State);
		// A cached instance that was stopped is started again by PlayBank.
		click.stop(STOP_MODE.ALLOWFADEOUT);
		Assert.Equal(PLAYBACK_STATE.PLAYING, audio.PlayBank("event:/ui/click", false).State);
		Assert.Equal(1, Loads("ui"));
		// The music instance, played before the call with true, ends up stopped and released, and
		// playing it again gives a new instance rather than the cached one.
		Assert.Equal(PLAYBACK_STATE.STOPPED, music.State);
		Assert.False(music.isValid());
		Assert.NotSame(music, audio.PlayBank("event:/music/theme", false));
	}
	
	[Fact]
	public void GetBankEventInstanceGivesTheCachedInstanceElseANewOne(){
		EventInstance click = Started().PlayBank("event:/ui/click", false);
		// The suffix is ignored when looking up the cache. An uncached path gives a new instance
		// that is stopped, and its bank gets loaded.
		Assert.Same(click, audio.GetBankEventInstance("event:/ui/click@@volume@@0.5"));
		EventInstance summon = audio.GetBankEventInstance("event:/summon/roar");
		Assert.Equal("event:/summon/roar", summon.Path);
		Assert.Equal(PLAYBACK_STATE.STOPPED, summon.State);
		Assert.Equal(1, Loads("summon"));
		
		// The language variant also returns a cached instance. For hero2 only the zh file exists,
		// so zh/hero2 is loaded.
		Assert.Same(click, audio.GetBankEventInstanceMultilLanuage("event:/ui/click", "EN", "ZH"));
		Assert.Equal("event:/hero2/line", audio.GetBankEventInstanceMultilLanuage("event:/hero2/line", "EN", "ZH").Path);
		Assert.Equal(1, Loads("zh/hero2"));
	}
	
	[Fact]
	public void PlayOneShotLoadsTheEventsBankAndPlaysItOnce(){
		Started().PlayOneShot("event:/summon/roar", new Vector3(1, 2, 3));
		EventInstance roar = RuntimeManager.Instances.Single();
		Assert.Equal(("event:/summon/roar", PLAYBACK_STATE.PLAYING, false), (roar.Path, roar.State, roar.isValid()));
		Assert.Equal(new Vector3(1, 2, 3), roar.Attributes.position);
		Assert.Equal(1, Loads("summon"));
		
		audio.PlayOneShotMultilLanuage("event:/hero1/line", new Vector3(), "EN", "ZH");
		Assert.Equal("event:/hero1/line", RuntimeManager.Instances.Last().Path);
		Assert.Equal(1, Loads("en/hero1"));
		
		// Console output is captured to count the warnings. An empty name and a null name each
		// create no instance and each write one line containing "EventName".
		TextWriter output = Console.Out;
		StringWriter console = new StringWriter();
		Console.SetOut(console);
		audio.PlayOneShot(string.Empty, new Vector3());
		audio.PlayOneShotMultilLanuage(null, new Vector3(), "EN", "ZH");
		Console.SetOut(output);
		Assert.Equal(2, RuntimeManager.Instances.Count);
		Assert.Equal(2, console.ToString().Split("EventName").Length - 1);
	}
	
	[Fact]
	public void LoadBankByEventNameTakesTheSecondSegmentAndSkipsFootstepsAndPlainNames(){
		// The bank is the second path segment, so "summon" from "event:/summon/roar/loud". A
		// footsteps event loads nothing more, leaving the launch's single load, and a name with no
		// slashes loads nothing.
		Started().LoadBankByEventName("event:/summon/roar/loud");
		audio.LoadBankByEventName("event:/footsteps/trap");
		audio.LoadBankByEventName("trap");
		Assert.Equal(1, Loads("summon"));
		Assert.Equal(0, Loads("trap"));
		Assert.Equal(1, Loads("footsteps"));
	}
	
	[Fact]
	public void StopBankStopsOneEventOrAll(){
		EventInstance click = Started().PlayBank("event:/ui/click", false);
		EventInstance theme = audio.PlayBank("event:/music/theme", false);
		audio.StopBank("event:/ui/click");
		// A stopped event is also released and dropped from the cache, so playing it again makes a
		// new instance.
		Assert.Equal((PLAYBACK_STATE.STOPPED, false), (click.State, click.isValid()));
		Assert.Equal(PLAYBACK_STATE.PLAYING, theme.State);
		Assert.NotSame(click, audio.PlayBank("event:/ui/click", false));
		
		// A null name with true stops and releases every cached event.
		audio.StopBank(null, true);
		Assert.Equal((PLAYBACK_STATE.STOPPED, false), (theme.State, theme.isValid()));
		Assert.NotSame(theme, audio.GetBankEventInstance("event:/music/theme"));
	}
	
	[Fact]
	public void BusControlsActOnTheMasterAndMusicBuses(){
		// No launch is needed for the bus calls. Levels are clamped to 0..1: 1.3 reads back 1 and
		// -0.2 reads back 0.
		audio.SetFaderLevel(0.4f);
		Assert.Equal(0.4f, audio.GetFaderLevel());
		audio.SetFaderLevel(1.3f);
		Assert.Equal(1f, audio.GetFaderLevel());
		audio.SetFaderLevel(-0.2f);
		Assert.Equal(0f, audio.GetFaderLevel());
		
		audio.SetMute(true);
		audio.setPaused(true);
		audio.StopMusic(true);
		// Mute and pause act on the master bus "bus:/", and StopMusic mutes "bus:/music".
		Bus master = RuntimeManager.GetBus("bus:/");
		Assert.Equal((true, true), (master.Mute, master.Paused));
		Assert.True(RuntimeManager.GetBus("bus:/music").Mute);
	}
	
	[Fact]
	public void ClearMultilLanguageBankAndClearAllBank(){
		EventInstance click = Started().PlayBank("event:/ui/click", false);
		audio.LoadBank("summon");
		audio.LoadHeroBank("hero1", "EN", "ZH");
		// Only the language banks go: en/hero1 is unloaded, while summon on the default list
		// stays.
		audio.ClearMultilLanguageBank("EN", "ZH");
		Assert.Equal(0, Loads("en/hero1"));
		Assert.Equal(1, Loads("summon"));
		
		// ClearAllBank also unloads the launch banks, stops and releases cached events and leaves
		// the master bus muted.
		audio.ClearAllBank();
		Assert.Equal(0, Loads("summon"));
		Assert.Equal(0, Loads("music"));
		Assert.Equal(0, Loads("ui"));
		Assert.Equal((PLAYBACK_STATE.STOPPED, false), (click.State, click.isValid()));
		Assert.True(RuntimeManager.GetBus("bus:/").Mute);
	}
	
	[Fact]
	public void FMODManagerMapsBankNamesToFileNamesAndLoadPaths(){
		manager.clearBankFileName();
		// Lookups are keyed by "Banks/MasterBank", with the "audio/" prefix and the ".7z"
		// extension dropped. GetBankLoadPath also accepts the key with ".bank" added. An unknown
		// name, or any name after clearBankFileName, gives an empty string.
		manager.SetBankFileName("audio/Banks/MasterBank.7z", 1);
		manager.SetBankFileName("audio/Banks/MasterBank.7z", 2);
		manager.SetBankLoadPath("audio/Banks/MasterBank.7z", "Windows/Banks/MasterBank_ver2.bank");
		Assert.Equal("Banks/MasterBank_ver2.bank", manager.GetBankFileName("Banks/MasterBank"));
		Assert.Equal("Windows/Banks/MasterBank_ver2.bank", manager.GetBankLoadPath("Banks/MasterBank.bank"));
		Assert.Equal(string.Empty, manager.GetBankFileName("Banks/Unknown"));
		
		manager.clearBankFileName();
		Assert.Equal(string.Empty, manager.GetBankFileName("Banks/MasterBank"));
	}
	
	[Fact]
	public void IsBankExistChecksTheBankFile(){
		// The check looks for the file under BanksFolder; hero2 was only made in zh/.
		Assert.True(manager.IsBankExist("zh/hero1.bank"));
		Assert.False(manager.IsBankExist("en/hero2.bank"));
	}
	
	[Fact]
	public void OneshotListReleasesStoppedInstancesAndUpdatesTheRest(){
		OneshotList oneshots = new OneshotList();
		EventInstance stopped = new EventInstance("event:/ui/tick");
		EventInstance playing = new EventInstance("event:/ui/tock");
		playing.start();
		oneshots.Add(stopped);
		oneshots.Add(playing);
		// Update releases the stopped instance, so SetParameterValue then skips it, while the
		// playing one takes the new position and parameter.
		oneshots.Update(new FMOD.ATTRIBUTES_3D { position = new Vector3(4, 5, 6) });
		oneshots.SetParameterValue("pitch", 2f);
		Assert.False(stopped.isValid());
		Assert.False(stopped.Parameters.ContainsKey("pitch"));
		Assert.Equal(new Vector3(4, 5, 6), playing.Attributes.position);
		Assert.Equal(2f, playing.Parameters["pitch"]);
		
		// StopAll stops and releases the playing instance, so the later pitch of 3 never reaches
		// it and it keeps 2.
		oneshots.StopAll(STOP_MODE.ALLOWFADEOUT);
		Assert.Equal((PLAYBACK_STATE.STOPPED, false), (playing.State, playing.isValid()));
		oneshots.SetParameterValue("pitch", 3f);
		Assert.Equal(2f, playing.Parameters["pitch"]);
	}
}
