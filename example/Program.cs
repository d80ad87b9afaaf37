// Does the game's part: makes placeholder bank files, starts the audio layer and calls each job once.
using System;
using System.IO;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

// Each bank gets an empty placeholder file, since the tests expect a bank whose file is missing to
// be skipped.
string banksFolder = Path.Combine(Path.GetTempPath(), "fmod-example-banks");
// Language banks sit in zh/ and en/ subfolders. Only zh/victoryanimat exists, so the launch load
// takes the ZH default, while hero1 has both files.
foreach(string bank in new[] { "music", "ui", "ambience", "footsteps", "hit", "zh/victoryanimat", "en/hero1", "zh/hero1" }){
	string file = Path.Combine(banksFolder, bank + ".bank");
	Directory.CreateDirectory(Path.GetDirectoryName(file));
	File.WriteAllBytes(file, new byte[0]);
}
RuntimeUtils.BanksFolder = banksFolder;
// Each entry reads as file name and load count, such as "music.bank x1" after the launch.
string Loaded() => string.Join(", ", RuntimeManager.LoadedBanks.Select(b => b.Key + " x" + b.Value));
string At(Vector3 v) => v.x + "," + v.y + "," + v.z;
string Describe(EventInstance e) => e.Path + " " + e.State + ", valid " + e.isValid() + ", parameters " + string.Join(", ", e.Parameters.Select(p => "'" + p.Key + "'=" + p.Value));

FMODBankManager audio = FMODBankManager.GetInstances();
// Nothing loads until this flag is true, as the tests show.
FMODManager.GetInstances().setIsInitFMODOK(true);
audio.LaunchGameLoadBank("EN", "ZH");
Console.WriteLine("LaunchGameLoadBank(EN, ZH): " + Loaded());

audio.LoadBank("ui");
Console.WriteLine("LoadBank(ui): " + Loaded());
// hero1 has an en file, so the player's language EN wins and zh/hero1 stays unloaded.
audio.LoadHeroBank("hero1", "EN", "ZH");
Console.WriteLine("LoadHeroBank(hero1, EN, ZH): " + Loaded());

// The @@volume@@0.5 suffix is cut off the path and set as parameter volume = 0.5 on an instance
// cached under that path.
EventInstance click = audio.PlayBank("event:/ui/click@@volume@@0.5", false);
Console.WriteLine("PlayBank: " + Describe(click));
Console.WriteLine("GetBankEventInstance gives the cached one: " + (audio.GetBankEventInstance("event:/ui/click") == click));

audio.PlayOneShot("event:/hit/punch", new Vector3(1, 2, 3));
EventInstance punch = RuntimeManager.Instances.Last();
Console.WriteLine("PlayOneShot: " + Describe(punch) + ", at " + At(punch.Attributes.position) + "; " + Loaded());
// An empty name makes no instance and logs a warning, so the count is unchanged.
audio.PlayOneShot("", new Vector3(1, 2, 3));
Console.WriteLine("PlayOneShot(\"\"): instances created " + RuntimeManager.Instances.Count);

audio.StopBank("event:/ui/click");
Console.WriteLine("StopBank: " + Describe(click));
// Levels are clamped to 0..1, so 1.3 reads back as 1.
audio.SetFaderLevel(1.3f);
Console.WriteLine("SetFaderLevel(1.3) then GetFaderLevel: " + audio.GetFaderLevel());
audio.SetMute(true);
Console.WriteLine("SetMute(true): master bus mute " + RuntimeManager.GetBus("bus:/").Mute);
audio.StopMusic(true);
Console.WriteLine("StopMusic(true): music bus mute " + RuntimeManager.GetBus("bus:/music").Mute);

// An empty name with both flags unloads every bank on the actor list; the launch banks stay.
audio.UnLoadBank(string.Empty, true, true);
Console.WriteLine("UnLoadBank of all actor banks: " + Loaded());
audio.ClearMultilLanguageBank("EN", "ZH");
Console.WriteLine("ClearMultilLanguageBank(EN, ZH): " + Loaded());
audio.ClearAllBank();
Console.WriteLine("ClearAllBank: " + Loaded());

FMODManager.GetInstances().SetBankFileName("audio/Banks/MasterBank.7z", 1);
Console.WriteLine("SetBankFileName(audio/Banks/MasterBank.7z, 1): " + FMODManager.GetInstances().GetBankFileName("Banks/MasterBank"));

OneshotList oneshots = new OneshotList();
EventInstance stopped = RuntimeManager.CreateInstance("event:/ui/tick");
EventInstance playing = RuntimeManager.CreateInstance("event:/ui/tock");
playing.start();
oneshots.Add(stopped);
oneshots.Add(playing);
oneshots.Update(new FMOD.ATTRIBUTES_3D { position = new Vector3(4, 5, 6) });
Console.WriteLine("OneshotList.Update: stopped one released " + stopped.Released + ", playing one at " + At(playing.Attributes.position));
