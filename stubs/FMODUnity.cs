// Stand-in for FMOD's Unity integration (RuntimeManager, RuntimeUtils): banks, instances and buses kept as plain public state.
using System.Collections.Generic;
using System.IO;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeUtils
    {
        // The folder that holds the .bank files; the example and the tests point it at a folder they make.
        public static string BanksFolder = "Banks";

        public static string GetBankPath(string bankName)
        {
            return Path.Combine(BanksFolder, RuntimeManager.BankFileName(bankName));
        }
    }

    public static class RuntimeManager
    {
        // Each loaded bank by its file name, with the loads not yet unloaded.
        public static Dictionary<string, int> LoadedBanks = new Dictionary<string, int>();
        public static List<EventInstance> Instances = new List<EventInstance>();
        public static Dictionary<string, Bus> Buses = new Dictionary<string, Bus>();

        // A bank name with or without ".bank" is the same bank.
        internal static string BankFileName(string bankName)
        {
            return bankName.EndsWith(".bank") ? bankName : bankName + ".bank";
        }

        public static void LoadBank(string bankName, bool loadSamples)
        {
            bankName = BankFileName(bankName);
            LoadedBanks.TryGetValue(bankName, out int loads);
            LoadedBanks[bankName] = loads + 1;
        }

        public static void UnloadBank(string bankName)
        {
            bankName = BankFileName(bankName);
            if (LoadedBanks.TryGetValue(bankName, out int loads) && loads > 1)
            {
                LoadedBanks[bankName] = loads - 1;
            }
            else
            {
                LoadedBanks.Remove(bankName);
            }
        }

        public static EventInstance CreateInstance(string path)
        {
            EventInstance instance = new EventInstance(path);
            Instances.Add(instance);
            return instance;
        }

        public static void PlayOneShot(string path, Vector3 position)
        {
            EventInstance instance = CreateInstance(path);
            instance.set3DAttributes(new FMOD.ATTRIBUTES_3D { position = position });
            instance.start();
            instance.release();
        }

        public static Bus GetBus(string path)
        {
            if (!Buses.TryGetValue(path, out Bus bus))
            {
                bus = new Bus();
                Buses.Add(path, bus);
            }
            return bus;
        }
    }
}
