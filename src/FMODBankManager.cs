/*
 * Tracks which FMOD Studio banks are loaded and caches named event instances on top of
 * FMODUnity.RuntimeManager. Bank names are given a ".bank" suffix and recorded in one of three
 * lists: launch banks, ordinary banks and actor banks. Being in any list is what stops a second
 * load. LaunchGameLoadBank must run after FMODManager reports FMOD initialised, and until it sets
 * the load flag every load and play method returns early. Play and get methods take a bank name
 * from the event path, load that bank on demand, then create or reuse an instance keyed by event
 * path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FMODUnity;
using FMOD.Studio;

public class FMODBankManager
{
	private static FMODBankManager instance;
	
	/// <summary>
	/// Live instances keyed by event path with any "@@" parameter suffix removed; PlayBank fills
	/// it, and StopBank, ClearAllBank and PlayBank's stop-all branch stop, release and remove
	/// entries.
	/// </summary>
	private Dictionary<string, EventInstance> myEventInstancesDic;
	
	// Auto Bank列表
	private List<string> myLaunchBankList;
	// 加载的Banklist
	private List<string> myDefaultBankList;
	/// <summary>
	/// Filled by LoadBank with isActorBank set and by LoadHeroBank; emptied by UnLoadBank with
	/// isActorBank and isAll, ClearMultilLanguageBank and ClearAllBank.
	/// </summary>
	private List<string> myActorBankList;
	
	public FMODBankManager ()
	{
		// Listing a bank in the launch list makes isUnLoadBank report it as present and
		// isUnLoadBankOK refuse to unload it, so LoadBank and UnLoadBank leave these names alone;
		// ClearAllBank unloads them.
		myEventInstancesDic = new Dictionary<string, EventInstance>();
		// 启动时需要加载的banklist
		myLaunchBankList = new List<string> {
			"MasterBank.strings.bank", "MasterBank.bank", "music.bank", "ui.bank", "ambience.bank", "footsteps.bank", "hit.bank"
		};
		
		//默认加载,却没有UNLoad的Banklist(victory/summon/selectcharacter...)
		myDefaultBankList = new List<string>();
		//用于装载各种Hero_Animat/Skill的Banklist
		myActorBankList = new List<string>();
	}
	
	public static FMODBankManager GetInstances() {
		if (instance == null) {
			instance = new FMODBankManager();
		}
		return instance;
	}
	
	/// <summary>
	/// Marks bank downloads as done, then runs the launch loads once: only while the load flag is
	/// still false and FMOD init has succeeded. Setting the flag afterwards prevents a repeat and
	/// unblocks every other load and play method, all of which check it.
	/// </summary>
	public void LaunchGameLoadBank(string _language, string _defaultLanguage){
		FMODManager.GetInstances().setIsDownLoadBankAssetsOK(true);
		if(!FMODManager.GetInstances().getIsLoadBankOK()
			&& FMODManager.GetInstances().getIsInitFMODOK())
		{
			// LoadVictoryBank does not go through isUnLoadBank, so it still loads here while the
			// load flag is false.
			LoadVictoryBank(_language, _defaultLanguage);
			FMODUnity.RuntimeManager.LoadBank("music.bank", false);
			FMODUnity.RuntimeManager.LoadBank("ui.bank", false);
			FMODUnity.RuntimeManager.LoadBank("ambience.bank", false);
			FMODUnity.RuntimeManager.LoadBank("footsteps.bank", false);
			FMODUnity.RuntimeManager.LoadBank("hit", false);
			FMODManager.GetInstances().setIsLoadBankOK(true);
		}
	}
	
	// 胜利时要加载语言相关的Voice文件(有可能胜利时需要加载对应的SkinBank，如果是带有热度的Skin?)
	public void LoadVictoryBank(string _language, string _defaultLanguage){
		// For example language "EN" and default "zh" give "en/victoryanimat.bank" and
		// "zh/victoryanimat.bank"; the first is loaded if its file exists, otherwise the second,
		// and only the chosen name enters the launch list, where ClearMultilLanguageBank looks for
		// it.
		string _victoryBankName = _language.ToLower()+"/victoryanimat.bank";
		string _defaultVictoryBankName = _defaultLanguage.ToLower()+"/victoryanimat.bank";
		
		if(FMODManager.GetInstances().IsBankExist(_victoryBankName)){
			FMODUnity.RuntimeManager.LoadBank(_victoryBankName, false);
			myLaunchBankList.Add(_victoryBankName);
		}else{
			FMODUnity.RuntimeManager.LoadBank(_defaultVictoryBankName, false);
			myLaunchBankList.Add(_defaultVictoryBankName);
		}
	}
	
	//加载Hero/Skin相关语音时调用，注意正确性
	public void LoadBank(string _bankName, bool isActorBank = false){
		// Before the launch loads set the load flag this returns, so nothing is loaded or
		// recorded; the same happens for a name already in any list, with or without the ".bank"
		// suffix.
		if (isUnLoadBank (_bankName)) {
			return;		
		}
		
		if(!_bankName.EndsWith(".bank")){
			_bankName = _bankName+".bank";
		}
		
		//如果不存在，就不加载，不然直接Load会Load出FMOD_ERROR
		if(!FMODManager.GetInstances().IsBankExist(_bankName)){
			return;
		}
		
		if(isActorBank){
			if(isUnLoadBank(_bankName)){
				return;
			}
			
			FMODUnity.RuntimeManager.LoadBank(_bankName, false);
			// Recording the name makes later isUnLoadBank calls skip it and lets UnLoadBank with
			// isActorBank find it.
			myActorBankList.Add(_bankName);
		}else{
			if (isUnLoadBank (_bankName)) {
				return;
			}
			
			FMODUnity.RuntimeManager.LoadBank (_bankName, false);
			// Ordinary banks go to the default list, which UnLoadBank without isActorBank and
			// ClearAllBank release.
			myDefaultBankList.Add(_bankName);
		}
	}
	
	public void LoadHeroBank(string _bankName, string _languageSign, string _defaultLanguage){
		// The bank is looked up under a language folder: bank "hero01" with sign "EN" gives
		// "en/hero01.bank"; if that file is missing, default "zh" gives "zh/hero01.bank", and if
		// that is missing too nothing is loaded.
		string _heroBankName = _languageSign.ToLower()+"/"+_bankName;
		if(isUnLoadBank(_heroBankName)) {return;}
		
		if(!_heroBankName.EndsWith(".bank")){
			_heroBankName += ".bank";
		}
		
		if(!FMODManager.GetInstances().IsBankExist(_heroBankName)){
			_heroBankName = _defaultLanguage.ToLower()+"/"+_bankName;
			if(isUnLoadBank(_heroBankName)) {return;}
			if(!_heroBankName.EndsWith(".bank")){
				_heroBankName += ".bank";
			}
			
			if(!FMODManager.GetInstances().IsBankExist(_heroBankName)){
				return;
			}
		}
		// Hero banks are recorded as actor banks, so ClearMultilLanguageBank and UnLoadBank with
		// isActorBank release them.
		if(!isUnLoadBank(_heroBankName)){
			FMODUnity.RuntimeManager.LoadBank(_heroBankName, false);
			myActorBankList.Add(_heroBankName);
		}
	}
	
	//注意正确性，isAll表示是否Unload选择英雄对应action的bank
	public void UnLoadBank(string _bankName, bool isAll, bool isActorBank = false){
		if(!_bankName.EndsWith(".bank")){
			_bankName += ".bank";
		}
		
		if(isActorBank){//Hero_Animat 对话与trap内容bank的释放
			// With isAll the whole actor list is walked and then cleared; entries that
			// isUnLoadBankOK refuses stay loaded but leave this list, and they remain held in the
			// launch or default list that caused the refusal.
			if(isAll){
				foreach(string bankName in myActorBankList){
					if(isUnLoadBankOK(bankName, isActorBank)){
						FMODUnity.RuntimeManager.UnloadBank(bankName);
					}
				}				
				myActorBankList.Clear();
			}else{
				// A single bank is unloaded and dropped only when isUnLoadBankOK accepts it;
				// otherwise nothing changes.
				if(isUnLoadBankOK(_bankName, isActorBank)){
					FMODUnity.RuntimeManager.UnloadBank(_bankName);
					myActorBankList.Remove(_bankName);
				}
			}
			
		}else{
			// The same applies to the default list: refused entries are those also held as actor
			// or launch banks, and those lists keep them.
			if(isAll){
				foreach(string bankName in myDefaultBankList){
					if(isUnLoadBankOK(bankName, isActorBank)){
						FMODUnity.RuntimeManager.UnloadBank(bankName);
					}
				}
				
				myDefaultBankList.Clear();
			}else{
				if(isUnLoadBankOK(_bankName, isActorBank)){
					FMODUnity.RuntimeManager.UnloadBank(_bankName);
					myDefaultBankList.Remove(_bankName);
				}
			}
			
		}
	}
	
	/*
	 * _bankName 如果不带.bank,就拼上.bank
	 * 查看List中是否存在此bank，如果存在此bank，返回的是不需要Load
	 * */
	public bool isUnLoadBank(string _bankName){
		//如果开始Preload不成功，后面也不存在LoadBank
		if(!FMODManager.GetInstances().getIsLoadBankOK()){
			return true;
		}
		
		// Names are compared with the suffix added, so "ui" and "ui.bank" match the same entry;
		// List.Contains compares case-sensitively.
		if(!_bankName.EndsWith(".bank")){
			_bankName += ".bank";
		}
		
		if(myLaunchBankList.Contains(_bankName)){
			return true;
		}
		
		if(myActorBankList.Contains(_bankName)){
			return true;
		}
		
		if(myDefaultBankList.Contains(_bankName)){
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns true only when the name is in the caller's own list and in no other. With
	/// isActorBank it must be in the actor list but not the launch or default list; without it, in
	/// the default list but not the actor or launch list. For example "ui" becomes "ui.bank", which
	/// is a launch bank, so the result is false either way.
	/// </summary>
	public bool isUnLoadBankOK(string _bankName, bool isActorBank){
		bool isUnLoad = false;
		
		if(!_bankName.EndsWith(".bank")){
			_bankName += ".bank";
		}
		
		//不相等的情况下,actorbank unload launch/default list
		if(isActorBank){
			if(myLaunchBankList.Contains(_bankName) || myDefaultBankList.Contains(_bankName)){
				return false;
			}
		}else{
			//不相等的情况下,default unload actor list
			if(myActorBankList.Contains(_bankName)){
				return false;
			}
		}
		
		if(myActorBankList.Contains(_bankName)){
			isUnLoad = true;
		}
		
		if(myDefaultBankList.Contains(_bankName)){
			isUnLoad = true;
		}
		
		if(myLaunchBankList.Contains(_bankName)){
			return false;
		}
		
		return isUnLoad;
	}
	
	/// <summary>
	/// Returns null for an empty name or before the launch loads. Otherwise it makes sure the
	/// event's bank is loaded, then starts and caches a new instance or reuses the cached one for
	/// the same event path.
	/// </summary>
	public EventInstance PlayBank(string _eventName, bool _isStopAllBank, float _ParameterValue = -1f){
			if (_eventName == null || _eventName.Length < 1)
			{
				return null;
			}
			
			if(!FMODManager.GetInstances().getIsLoadBankOK()){
				return null;
			}
			
			//加载bank FMOD_Error报错问题
			LoadBankByEventName(_eventName);
			
			EventInstance _eventInstance = null;
		
			// A name may carry one parameter as "path@@name@@value":
			// "event:/ui/click@@Volume@@0.5" gives path "event:/ui/click", parameter "Volume" and
			// 0.5. Any other part count leaves an empty parameter name and value 0, and a
			// non-numeric value makes float.Parse throw.
			string[] split = Regex.Split(_eventName, "@@", RegexOptions.IgnoreCase);
		
			string eventName = split[0];
			string _parameterName = string.Empty;
			float _parameterValue = 0f;
			if(split.Length == 3){
				_parameterName = split[1];
				_parameterValue = float.Parse(split[2]);
			}
			
			//FMod发送消息时给出的参数，优先级比EventName中参数大
			if(_ParameterValue != -1f){
				_parameterValue = _ParameterValue;
			}
		
			//是否关掉之前的Event
			if(_isStopAllBank){
				// The instance for this same event is set aside before the stop-and-release pass
				// and put back afterwards. It survives and is reused below, while every other
				// cached instance is stopped with fade-out and released.
				EventInstance restoreEvent = null;
				if(myEventInstancesDic.ContainsKey(eventName)){
					restoreEvent = myEventInstancesDic[eventName];
					myEventInstancesDic.Remove(eventName);
				}
				
				foreach(EventInstance _es in myEventInstancesDic.Values){
					if(_es != null){
						_es.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
						_es.release();	
					}
				}
				myEventInstancesDic.Clear();
				
				if(restoreEvent != null){
					myEventInstancesDic.Add(eventName, restoreEvent);
				}
			}
		
			if(myEventInstancesDic.ContainsKey(eventName) 
				&& myEventInstancesDic[eventName] != null)
			{
				_eventInstance = myEventInstancesDic[eventName];
			
				// A cached instance is restarted only when it has stopped; a playing instance
				// keeps playing and only gets the new parameter.
				PLAYBACK_STATE _state;
				_eventInstance.getPlaybackState(out _state);
				if(_state == PLAYBACK_STATE.STOPPED){
					_eventInstance.start();
				}
			
				_eventInstance.setParameterValue(_parameterName, _parameterValue);
			}else{
				// A new instance is started and cached; the cache key has no parameter suffix, so
				// later calls with other parameter values reuse this one instance.
				_eventInstance = FMODUnity.RuntimeManager.CreateInstance(eventName);
				_eventInstance.start();
				_eventInstance.setParameterValue(_parameterName, _parameterValue);
				
				myEventInstancesDic.Add(eventName, _eventInstance);
			}
			
			return _eventInstance;
	}
	
	//取得FMODUnity.RuntimeManager.CreateInstance出来的Event
	public EventInstance GetBankEventInstance(string _eventName){
			if (_eventName == null || _eventName.Length < 1)
			{
				return null;
			}
			
			if(!FMODManager.GetInstances().getIsLoadBankOK()){
				return null;
			}
			
			//加载bank FMOD_Error报错问题
			LoadBankByEventName(_eventName);
			
			EventInstance _eventInstance = null;
		
			string[] split = Regex.Split(_eventName, "@@", RegexOptions.IgnoreCase);
		
			string eventName = split[0];
			string _parameterName = string.Empty;
			float _parameterValue = 0f;
			if(split.Length == 3){
				_parameterName = split[1];
				_parameterValue = float.Parse(split[2]);
			}
			
			//已经启用的Event
			if(myEventInstancesDic.ContainsKey(eventName) 
				&& myEventInstancesDic[eventName] != null)
			{
				_eventInstance = myEventInstancesDic[eventName];
			}
			else{
				// An instance created here is neither started nor cached, so StopBank and
				// ClearAllBank do not reach it and starting and releasing it is left to the
				// caller.
				_eventInstance = FMODUnity.RuntimeManager.CreateInstance(eventName);
			}
			
			return _eventInstance;
	}
	
	/// <summary>
	/// Same lookup as GetBankEventInstance, but the bank is found under the language folder with a
	/// default-language fallback, as in LoadHeroBank.
	/// </summary>
	public EventInstance GetBankEventInstanceMultilLanuage(string _eventName, string _language, string _defaultLanguage){
			if (_eventName == null || _eventName.Length < 1)
			{
				return null;
			}
			
			if(!FMODManager.GetInstances().getIsLoadBankOK()){
				return null;
			}
			
			//加载bank FMOD_Error报错问题
			LoadBankByEventNameMultilLanguage(_eventName, _language, _defaultLanguage);
			
			EventInstance _eventInstance = null;
		
			string[] split = Regex.Split(_eventName, "@@", RegexOptions.IgnoreCase);
		
			string eventName = split[0];
			string _parameterName = string.Empty;
			float _parameterValue = 0f;
			if(split.Length == 3){
				_parameterName = split[1];
				_parameterValue = float.Parse(split[2]);
			}
			
			//已经启用的Event
			if(myEventInstancesDic.ContainsKey(eventName) 
				&& myEventInstancesDic[eventName] != null)
			{
				_eventInstance = myEventInstancesDic[eventName];
			}
			else{
				_eventInstance = FMODUnity.RuntimeManager.CreateInstance(eventName);
			}
			
			return _eventInstance;
	}

	/// <summary>
	/// Loads the event's bank first, then fires an untracked one-shot at the given world position;
	/// nothing enters the instance cache. Before the launch loads the bank load is skipped, but the
	/// one-shot call is still made.
	/// </summary>
	public void PlayOneShot(string _eventName, Vector3 position){
		if(!string.IsNullOrEmpty(_eventName)){
			//加载bank FMOD_Error报错问题
			LoadBankByEventName(_eventName);
			
			FMODUnity.RuntimeManager.PlayOneShot(_eventName, position);
		}else{
			CatDebugger.LogWarning("调用PlayeOneShot播放音效,但是EventName是空的!");
		}
	}
	
	public void PlayOneShotMultilLanuage(string _eventName, Vector3 position, string _language, string _defaultLanguage){
		if(!string.IsNullOrEmpty(_eventName)){
			LoadBankByEventNameMultilLanguage(_eventName, _language, _defaultLanguage);

			FMODUnity.RuntimeManager.PlayOneShot(_eventName, position);
		}else{
			CatDebugger.LogWarning("调用PlayeOneShot播放音效,但是EventName是空的!");
		}
	}
	
	/// <summary>
	/// With isStopAllBank every cached instance is stopped with fade-out and released, and the
	/// cache is emptied. Otherwise only the named entry is affected, so callers must pass the bare
	/// event path, because cache keys carry no "@@" suffix.
	/// </summary>
	public void StopBank(string eventName, bool isStopAllBank = false){
		if(isStopAllBank){
			foreach(EventInstance _es in myEventInstancesDic.Values){
				if(_es != null){
					_es.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
					_es.release();	
				}
			}
			myEventInstancesDic.Clear();
		}else{
			if(myEventInstancesDic.ContainsKey(eventName) 
				&& myEventInstancesDic[eventName] != null)
			{
				EventInstance _es = myEventInstancesDic[eventName];
				_es.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				_es.release();
				myEventInstancesDic.Remove(eventName);
			}else{
				EventInstance _es = FMODUnity.RuntimeManager.CreateInstance(eventName);
				_es.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				_es.release();
			}
		}
	}

	/// FMOD只可以Play已经Load过相应的Bank,So提前加载相应的FMODEvent对应的Bank
// BankEventName的起始地方一定是Language.ToLower() + "/"，也是Bank的命名规则
	//见到此逻辑，先看调用地方,是否已经Load里面的Bank
	public void LoadBankByEventName(string _eventname){
		// Names without a slash, or containing "footsteps" anywhere, load nothing; footsteps.bank
		// is among the launch loads.
		if(_eventname == null || _eventname.Length < 1 
			|| _eventname.IndexOf("/") == -1 
			|| _eventname.IndexOf("footsteps") != -1)
		{
			return;
		}
		
     	string[] _namestring= _eventname.Split(new char[] {'/'});
    	if (_namestring.Length < 2)
        {
			return;
        }
		
		// The second slash-separated segment is the bank. "event:/hero01/attack" splits into
		// "event:", "hero01" and "attack", and loads "hero01.bank" into the default list.
		// "event:/ui/click" gives "ui", already a launch bank, so it is skipped.
		string  _bankname = _namestring[1];
		if(!isUnLoadBank(_bankname)){
			LoadBank(_bankname);	
		}			
	}
	
	public void LoadBankByEventNameMultilLanguage(string _eventname, string _language, string _defaultLanguage){
		if(_eventname == null || _eventname.Length < 1 
			|| _eventname.IndexOf("/") == -1 
			|| _eventname.IndexOf("footsteps") != -1)
		{
			return;
		}
		
     	string[] _namestring= _eventname.Split(new char[] {'/'});
    	if (_namestring.Length < 2)
        {
			return;
        }
		
		// Same derivation, but the segment goes to LoadHeroBank: "event:/hero01/line" with "EN"
		// loads "en/hero01.bank" as an actor bank, or the default-language file if that one is
		// missing.
		string  _bankname = _namestring[1];
		if(!isUnLoadBank(_bankname)){
			LoadHeroBank(_bankname, _language, _defaultLanguage);
		}
	}
	
	//设置总音量,0-1
	public void SetFaderLevel(float value){
		// Clamped to 0..1 on the master bus "bus:/": 1.5 becomes 1 and -0.2 becomes 0.
		if(value > 1){
			value = 1;
		}else if(value < 0){
			value = 0;
		}
		
		FMOD.Studio.Bus _masterBus = FMODUnity.RuntimeManager.GetBus("bus:/");
		if(_masterBus != null){
			_masterBus.setFaderLevel(value);
		}
	}
	
	//取得总音量(0-1)
	public float GetFaderLevel(){
		// Stays 0 when the master bus lookup returns null.
		float _level = 0f;
		FMOD.Studio.Bus _masterBus = FMODUnity.RuntimeManager.GetBus("bus:/");
		if(_masterBus != null){
			_masterBus.getFaderLevel(out _level);
		}
		return _level;
	}
	
	//静音控制
	public void SetMute(bool isMute){
		FMOD.Studio.Bus _masterBus = FMODUnity.RuntimeManager.GetBus("bus:/");
		if(_masterBus != null){
			_masterBus.setMute(isMute);
		}
	}
	
	public void setPaused(bool isPaused){
		FMOD.Studio.Bus _masterBus = FMODUnity.RuntimeManager.GetBus("bus:/");
		if(_masterBus != null){
			_masterBus.setPaused(isPaused);
		}
	}
	
	/// <summary>
	/// Acts only on the music bus, and the argument is applied directly as its mute state.
	/// </summary>
	public void StopMusic(bool isMute){
		Bus musicBus = FMODUnity.RuntimeManager.GetBus("bus:/music");
		musicBus.setMute(isMute);
	}
	
	//在发送消息时，区分能正确区分语言并Load出来的Bank
	public void ClearMultilLanguageBank(string _language, string _defaultLanguage){
		// Every actor bank is unloaded without the ownership check that UnLoadBank applies, then
		// the list is cleared.
		if(myActorBankList != null){
			foreach(string _bankName in myActorBankList){
				FMODUnity.RuntimeManager.UnloadBank(_bankName);
			}
			myActorBankList.Clear();
		}
		
		string victoryBankName = _language.ToLower()+"/victoryanimat.bank";
		string victoryDefaultBankName = _defaultLanguage.ToLower()+"/victoryanimat.bank";
		
		// Only one victory bank is removed, matching LoadVictoryBank, which records exactly one of
		// the two names; the language-specific name is tried first.
		if(myLaunchBankList.Contains(victoryBankName)){
			FMODUnity.RuntimeManager.UnloadBank(victoryBankName);
			myLaunchBankList.Remove(victoryBankName);
		}else if(myLaunchBankList.Contains(victoryDefaultBankName)){
			FMODUnity.RuntimeManager.UnloadBank(victoryDefaultBankName);
			myLaunchBankList.Remove(victoryDefaultBankName);
		}
	}
	
	public void ClearAllBank(){
		// The master bus is muted before anything is unloaded and stays muted until SetMute(false)
		// is called.
		SetMute(true);
		if(myActorBankList != null){
			foreach(string _bankName in myActorBankList){
				FMODUnity.RuntimeManager.UnloadBank(_bankName);
			}
			myActorBankList.Clear();
		}
		
		if(myDefaultBankList != null){
			foreach(string _bankName in myDefaultBankList){
				FMODUnity.RuntimeManager.UnloadBank(_bankName);
			}
			myDefaultBankList.Clear();
		}
		
		// Emptying the launch list means isUnLoadBank no longer blocks those names. FMODManager's
		// load flag stays set, so LaunchGameLoadBank will not rerun its loads.
		if(myLaunchBankList != null){
			foreach(string _bankName in myLaunchBankList){
				FMODUnity.RuntimeManager.UnloadBank(_bankName);
			}
			myLaunchBankList.Clear();
		}
		
		if(myEventInstancesDic != null){
			foreach(EventInstance _es in myEventInstancesDic.Values){
				_es.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				_es.release();
			}
			myEventInstancesDic.Clear();
		}
	}
}
