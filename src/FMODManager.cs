/*
 * Holds process-wide FMOD status flags and per-bank lookup tables used while loading banks. The
 * three flags are static and read through the singleton. FMODBankManager checks the init and load
 * flags before loading or playing, and it sets the download flag. Bank paths are normalised by
 * turning ".7z" into ".bank" and removing "audio/", so one key serves SetBankFileName,
 * SetBankLoadPath and their getters. IsBankExist checks the file behind FMODUnity's bank path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using FMODUnity;
using FMOD.Studio;

public class FMODManager
{
	private static bool isDownLoadBankAssetsOK = false;
	// FMOD是否初始化成功
	private static bool isInitFMODOK = false;
	// 启动时是否被加载
	private static bool isLoadBankOK = false;
	
	private static FMODManager instance;
	
	//Name映射,用于在调用FMOD代码时处理
	//key = Banks/MasterBank 
	//value = string_ver1.bank
	private Dictionary<string, string> bankFileNameDic = new Dictionary<string , string>();
	//Path映射,用于在调用FMOD代码时处理
	//key = Banks/MasterBank 
	//value = Windows/Banks/string_ver1.bank
	private Dictionary<string, string> bankFilePathDic = new Dictionary<string , string>();
	
	//用于Debug
	private List<string> errorTips = new List<string>();
	
	public FMODManager ()
	{
	}
	
	//单态
	public static FMODManager GetInstances() {
		if (instance == null) {
			instance = new FMODManager();
		}
		return instance;
	}
	
	/// <summary>
	/// Clears only the file-name table; load paths set by SetBankLoadPath remain.
	/// </summary>
	public void clearBankFileName(){
		bankFileNameDic.Clear();
	}
	
	/// <summary>
	/// Example: "audio/ui.7z" with version 3 gives key "ui.bank" and value "ui_ver3.bank". The
	/// version goes before the last dot, and a path with no dot makes Substring throw. A repeated
	/// key overwrites the earlier value.
	/// </summary>
	public void SetBankFileName(string _bankPath, int _bankVersion){
		string _bankName = _bankPath.Replace(".7z", ".bank");
		_bankName = _bankName.Replace("audio/", string.Empty);
		string _bankSuffix = _bankName.Substring(_bankName.LastIndexOf("."));
		string _newBankName = _bankName.Substring(0, _bankName.LastIndexOf(".")) + "_ver"+_bankVersion+_bankSuffix;
		
		if(bankFileNameDic.ContainsKey(_bankName)){
			bankFileNameDic[_bankName] = _newBankName;
		}else{
			bankFileNameDic.Add(_bankName, _newBankName);
		}
	}
	
	/// <summary>
	/// Unknown names give an empty string, not null.
	/// </summary>
	public string GetBankFileName(string _bankName){
		if(!_bankName.EndsWith(".bank")){
			_bankName += ".bank";
		}
		
		string _bankFileName = string.Empty;
		if(bankFileNameDic != null && bankFileNameDic.Count > 0 
			&& bankFileNameDic.ContainsKey(_bankName))
		{
			_bankFileName = bankFileNameDic[_bankName];
		}
		
		return _bankFileName;
	}
	
	public void SetBankLoadPath(string _bankPath, string _loadPath){
		string _bankName = _bankPath.Replace(".7z", ".bank");
		_bankName = _bankName.Replace("audio/", string.Empty);
		
		if(bankFilePathDic.ContainsKey(_bankName)){
			bankFilePathDic[_bankName] = _loadPath;
		}else{
			bankFilePathDic.Add(_bankName, _loadPath);
		}
	}
	
	public string GetBankLoadPath(string _bankName){
		if(!_bankName.EndsWith(".bank")){
			_bankName += ".bank";
		}
		
		string _bankPath = string.Empty;
		if(bankFilePathDic != null && bankFilePathDic.Count > 0 
			&& bankFilePathDic.ContainsKey(_bankName))
		{
			_bankPath = bankFilePathDic[_bankName];
		}
		
		return _bankPath;
	}
	
	public bool IsBankExist(string _bankName){
		bool isBankExist = false;
		string _path = RuntimeUtils.GetBankPath(_bankName);
		if (_path.StartsWith("file://")){
			_path = _path.Substring("file://".Length);
		}
		
		if(System.IO.File.Exists(_path)){
			isBankExist = true;
		}else{
			if(errorTips.Contains(_bankName)) {
				//do nothing
			}else{
				errorTips.Add(_bankName);
				Debug.Log("--------- bank is not exist:"+_bankName);
			}
		}
		
		return isBankExist;
	}
	
	public void setIsLoadBankOK(bool isOK){
		isLoadBankOK = isOK;
	}
	
	public bool getIsLoadBankOK(){
		return isLoadBankOK;
	}
	
	public void setIsInitFMODOK(bool isOK){
		isInitFMODOK = isOK;
	}
	
	public bool getIsInitFMODOK(){
		return isInitFMODOK;
	}
	
	public void setIsDownLoadBankAssetsOK(bool isOK){
		isDownLoadBankAssetsOK = isOK;
	}
	
	public bool getIsDownLoadBankAssetsOK(){
		return isDownLoadBankAssetsOK;
	}
}
