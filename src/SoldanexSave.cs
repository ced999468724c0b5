/*
 * Saves and loads a SaveDataBase subclass as one BinaryFormatter file wrapped in EncryptionStream.
 * InitSavePath must run first, because the directory and file paths are null until it sets them.
 * Loading uses a binder that admits only types reachable from the save type's fields, then syncs
 * the quality level. BackupSaveData copies the current file next to it with a .bak suffix.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion


public static class SoldanexSave
{
    static string cSaveDir;
    static string cSaveFile;
    const bool cIsLoggingSave = true;

    // Admits only the save data's own type and the types its fields hold, so a replaced file
    // cannot make the formatter build any other type.
    sealed class SaveDataBinder : SerializationBinder
    {
        /// <summary>
        /// Filled by the constructor and afterwards only read by BindToType.
        /// </summary>
        readonly HashSet<Type> mTypes = new HashSet<Type>();

        public SaveDataBinder(Type save_type)
        {
            Add(save_type);
        }

        void Add(Type type)
        {
            // Arrays are reduced to their element type, e.g. int[][] to int, so only element types
            // are recorded.
            while (type.IsArray)
                type = type.GetElementType();
            // Primitives are skipped, and a type already in the set stops the recursion, which
            // also ends cycles between types that refer to each other.
            if (type.IsPrimitive || !mTypes.Add(type))
                return;
            // Generic arguments are admitted as well, such as the T and S of a KeyValue field.
            foreach (var arg in type.GetGenericArguments())
                Add(arg);
            // Walks the base chain with DeclaredOnly so each class's own fields, private ones
            // included, are visited once; NonSerialized fields are skipped because the formatter
            // does not write them.
            for (var t = type; t != null; t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized)
                        Add(field.FieldType);
        }

        public override Type BindToType(string assembly_name, string type_name)
        {
            // Resolves the type named in the stream and throws for any type not collected, which
            // aborts the whole Deserialize call.
            var type = Type.GetType(type_name + ", " + assembly_name);
            if (type != null && mTypes.Contains(type))
                return type;
            throw new SerializationException("save data cannot hold type " + type_name);
        }
    }

    public static void InitSavePath()
    {
        cSaveDir = "save";
        cSaveFile = "save/save.dat";
    }

    public static void SaveSaveData<SaveData>(SaveData save_data) where SaveData : SaveDataBase
    {
        if (save_data == null)
            return;

        // Only IOException is caught; serialization errors, such as one from a non-serializable
        // field, reach the caller.
        try
        {
            // Stamped before writing, so the file records when it was saved.
            save_data.mTimeStamp = DateTime.Now;
            if (!Directory.Exists(cSaveDir))
                Directory.CreateDirectory(cSaveDir);

            using (Stream stream = File.Open(cSaveFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Delete))
            {
                var encrypt_stream = new EncryptionStream(stream);

                var bf = new BinaryFormatter();
                bf.Serialize(encrypt_stream, save_data);

                Debug.LogFormat("save SaveData to :{0}", cSaveFile);
            }
        }
        catch (IOException ex)
        {
            Debug.LogException(ex);
        }
    }

    // save_dataがnullならロード後新しく作る
    public static void LoadSaveData<SaveData>(ref SaveData save_data) where SaveData : SaveDataBase, new()
    {
        // A null argument first gets a fresh, initialized instance, so a missing file still yields
        // a default.
        if (save_data == null)
        {
            save_data = new SaveData();
            save_data.Init();
        }

        if (File.Exists(cSaveFile))
        {
            using (var file = File.Open(cSaveFile, FileMode.Open))
            {
                var encrypt_stream = new EncryptionStream(file);

                // The binder is built from the concrete SaveData type, so fields declared only on
                // a subclass are admitted.
                var bf = new BinaryFormatter { Binder = new SaveDataBinder(typeof(SaveData)) };
                // A loaded file replaces the instance entirely, and Init is not called on the
                // loaded instance.
                save_data = (SaveData)bf.Deserialize(encrypt_stream);

                if (SoldanexDebug.isDevelop)
                {
                    Debug.Log("Load SaveData saved at: " + save_data.mTimeStamp);
                }
            }
        }

        // Runs whether or not a file was read; its result, whether the quality level changed, is
        // dropped here.
        ModifyLoadedSaveIfNeed(ref save_data);
    }

    public static bool ModifyLoadedSaveIfNeed<SaveData>(ref SaveData save_data) where SaveData : SaveDataBase
    {
        if (save_data.TrySyncQualityLevelWithUnityQualitySettings())
            return true;

        return false;
    }

    public static void BackupSaveData<SaveData>(SaveData save_data) where SaveData : SaveDataBase
    {
        // Logs and returns without copying when there is no save file; otherwise any existing .bak
        // is overwritten.
        if (File.Exists(cSaveFile) == false)
        {
            Debug.LogError($"Save is not exist but backup called.");
            return;
        }
        File.Copy(cSaveFile, cSaveFile + ".bak", true);
    }
}
