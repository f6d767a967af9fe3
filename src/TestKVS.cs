/*
 * Editor context-menu tools. One writes the key-value storage's exported bytes to a file in the
 * persistent data folder. The other reads that file back into storage and reloads the profile so
 * that in-memory data matches.
 */
using System;
using UnityEngine;
using MelriLor.Core.Storage;

public class TestKVS : MonoBehaviour
{

    public bool ByteArrayToFile(string fileName, byte[] byteArray)
    {
        try
        {
            // FileMode.Create replaces any existing export at the same path.
            using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create,  System.IO.FileAccess.Write))
            {
                fs.Write(byteArray, 0, byteArray.Length);
                return true;
            }
        }
        catch (Exception ex)
        {

            // Any failure to open or write the file is reported here. The method then returns
            // false instead of throwing.
            Console.WriteLine("Exception caught in process: {0}",
                ex);
            return false;
        }

    }

    [ContextMenu("EXPORT KVS")]
    public void EXPORT()
    {
        byte[] data = KeyValueStorage.Instance.Export();

        // The success flag returned by ByteArrayToFile is ignored here.
        ByteArrayToFile(Application.persistentDataPath + "/ExportKVS.storage", data);
    }

    [ContextMenu("IMPORT KVS")]
    public void IMPORT()
    {
        string exportPath = Application.persistentDataPath + "/ExportKVS.storage";
        // If no export file exists, nothing is imported and the profile is not reloaded.
        if (System.IO.File.Exists(exportPath))
        {
            byte[] data = System.IO.File.ReadAllBytes(exportPath);

            KeyValueStorage.Instance.Import(data);
            SingletonInstance<Profile>.Instance.Load();
        }
    }
}
