/*
 * Attaches an RWEXPSaveData object to every MiscWorldSaveData and stores it as one prefixed,
 * dot-separated entry in unrecognizedSaveStrings, so the game writes and reads it with its own
 * misc world data. The ToString hook refreshes that entry before the original serializer runs, and
 * the FromString hook parses it after the original has filled the list. The player code writes to
 * the same object through the public table.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static On.MiscWorldSaveData;

namespace RWEXP;

public class SaveDataHooks
{
    private const string DataPrefix = "RWEXPSaveData_";
    /// <summary>
    /// Weak keys tie each data object to the lifetime of its MiscWorldSaveData.
    /// </summary>
    public static ConditionalWeakTable<MiscWorldSaveData, RWEXPSaveData> SaveData = new();
    
    public class RWEXPSaveData
    {
        public int EXP = 0;
        public int MAXEXP = 7;
        public int LEVEL = 1;
        public int SKILLPOINTS = 0;
        public List<string> ABILITES = new List<string>();
        
        public void FromString(string text)
        {
            // Strips the prefix, then splits on dots. For example,
            // "RWEXPSaveData_5.8.2.7.Dash.Bloodthirst I" gives EXP 5, MAXEXP 8, LEVEL 2,
            // SKILLPOINTS 7 and the abilities Dash and Bloodthirst I.
            text = text.Substring(DataPrefix.Length);
            string[] token = text.Split('.');
            for (int i = 0; i < token.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        // Each value is parsed as a float and truncated to an int.
                        EXP = (int)float.Parse(token[i]);
                        break;
                    case 1:
                        MAXEXP = (int)float.Parse(token[i]);
                        break;
                    case 2:
                        LEVEL = (int)float.Parse(token[i]);
                        break;
                    case 3:
                        // Only the skill points fall back to 0 when the token can't be parsed.
                        SKILLPOINTS = float.TryParse(token[i], out var skillPoints) ? (int)skillPoints : 0;
                        break;
                    case 4:
                        // Case 4 reads every remaining token as an ability name, so later values
                        // of i match no case and do nothing. Duplicates are dropped.
                        var j = 4;
                        while (j < token.Length)
                        {
                            if (!ABILITES.Contains(token[j]))
                            {  
                                ABILITES.Add(token[j]);
                                Debug.Log("Added Ability");
                            }
                            j++;
                        }
                        
                        break;
                }
            }   
        }

        public override string ToString()
        {
            // Writes the fields in the same order FromString reads them, with abilities appended
            // only when there are any.
            var r = DataPrefix;
                r += EXP.ToString();
                r += ".";
                r += MAXEXP.ToString();
                r += ".";
                r += LEVEL.ToString();
                r += ".";
                r += SKILLPOINTS.ToString();
            if (ABILITES.Count > 0)
            {
                foreach (string token in ABILITES)
                {
                    r += ".";
                    r += token;
                }
            }
            return r;
        }
    }
    
    public static void Init()
    {
        ctor += MiscWorldSaveData_ctor;
        FromString += MiscWorldSaveData_FromString;
        // Written out in full because an unqualified ToString inside this class would resolve to
        // the inherited object.ToString.
        On.MiscWorldSaveData.ToString += MiscWorldSaveData_ToString;
    }

    private static void MiscWorldSaveData_ctor(orig_ctor orig, MiscWorldSaveData self, SlugcatStats.Name saveStateNumber)
    {
        orig(self, saveStateNumber);
        // Every newly built MiscWorldSaveData gets default data, so the TryGetValue lookups
        // elsewhere succeed for these instances.
        SaveData.Add(self, new RWEXPSaveData());
    }

    private static string MiscWorldSaveData_ToString(orig_ToString orig, MiscWorldSaveData self)
    {
        if (SaveData.TryGetValue(self, out var data))
        {
            int index = -1;
            // The loop keeps the last matching index, so if several prefixed entries exist, only
            // the last one is replaced.
            for (int i = 0; i < self.unrecognizedSaveStrings.Count; i++)
            {
                if (self.unrecognizedSaveStrings[i].StartsWith(DataPrefix))
                {
                    index = i;
                }
            }

            if (index > -1)
            {
                self.unrecognizedSaveStrings[index] = data.ToString();
            }
            else
            {
                // With no existing entry, one is appended. Either way this happens before orig, so
                // the current values are serialized.
                self.unrecognizedSaveStrings.Add(data.ToString());
            }
            
        }

        return orig(self);
    }

    private static void MiscWorldSaveData_FromString(orig_FromString orig, MiscWorldSaveData self, string s)
    {
        // Runs after the original so that unrecognizedSaveStrings is already filled from the save
        // text.
        orig(self, s);
        if (!SaveData.TryGetValue(self, out var data)) return;
        
        int index = -1;
        for (int i = 0; i < self.unrecognizedSaveStrings.Count; i++)
        {
            if (self.unrecognizedSaveStrings[i].StartsWith(DataPrefix))
            {
                index = i;
            }
        }

        if (index > -1)
        {
            // With no prefixed entry, the data keeps its defaults, the values a new game starts
            // with.
            data.FromString(self.unrecognizedSaveStrings[index]);
        }
    }
}
