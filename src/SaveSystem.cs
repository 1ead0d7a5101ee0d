/*
 * Stores level progress as JSON in the player's writable data folder. On first load, the bundled
 * template from StreamingAssets is copied there before reading. If the file can't be parsed into a
 * levels array, the template is copied over it and read again. Saving overwrites the whole file
 * with the given data.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class LevelProgressData
{
    /// <summary>
    /// JsonUtility matches this field by name, so the JSON must be an object with a "levels" array
    /// at the top level.
    /// </summary>
    public int[] levels;
}

public static class SaveSystem
{
    private static string SavePath => Path.Combine(Application.persistentDataPath, "levels.json");
    private static string TemplatePath => Path.Combine(Application.streamingAssetsPath, "levels.json");

    public static LevelProgressData LoadLevelProgress()
    {
        EnsureSaveFileExists();
        // Sin plantilla que copiar no hay archivo: null cuenta como progreso no cargado.
        if (!File.Exists(SavePath)) return null;

        string json = File.ReadAllText(SavePath);
        LevelProgressData data;
        try
        {
            data = JsonUtility.FromJson<LevelProgressData>(json);
        }
        catch (System.ArgumentException)
        {
            // Texto que no es JSON válido (p. ej. cortado al escribirse): cuenta como archivo corrupto.
            data = null;
        }

        // Si el archivo está corrupto o falta la clave esperada, restaurar desde plantilla
        if (data == null || data.levels == null)
        {
            Debug.LogError("[SaveSystem] El archivo de progreso está corrupto. Restableciendo desde plantilla.");
            RestoreFromTemplate();
            // Without a template the damaged save stays, and null tells the callers nothing loaded.
            if (!File.Exists(TemplatePath)) return null;
            // Re-reads the freshly copied template; by this point the damaged save has already
            // been overwritten.
            data = JsonUtility.FromJson<LevelProgressData>(File.ReadAllText(SavePath));
        }

        return data;
    }

    public static void SaveLevelProgress(LevelProgressData data)
    {
        // The second argument true pretty-prints the JSON, so the file stays readable by hand.
        string json = JsonUtility.ToJson(data, true);
        File.WriteAllText(SavePath, json);
        Debug.Log("[SaveSystem] Progreso guardado en: " + SavePath);
    }

    /// <summary>
    /// Comprueba si el archivo de guardado existe.
    /// Si no existe (primera ejecución o datos borrados), copia la plantilla inicial.
    /// </summary>
    private static void EnsureSaveFileExists()
    {
        if (File.Exists(SavePath))
        {
            return;
        }

        Debug.Log("[SaveSystem] Archivo de guardado no encontrado. Copiando plantilla inicial...");
        RestoreFromTemplate();
    }

    /// <summary>
    /// Copia la plantilla de StreamingAssets a persistentDataPath,
    /// sobrescribiendo el archivo de guardado actual.
    /// </summary>
    private static void RestoreFromTemplate()
    {
        if (!File.Exists(TemplatePath))
        {
            Debug.LogError($"[SaveSystem] Plantilla no encontrada en: {TemplatePath}");
            return;
        }

        // overwrite: true lets this both create the first save and replace a damaged one.
        File.Copy(TemplatePath, SavePath, overwrite: true);
        Debug.Log("[SaveSystem] Plantilla copiada a: " + SavePath);
    }
}
