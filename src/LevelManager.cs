/*
 * On Start, reads the saved level progress and passes each entry to the level button at the same
 * index. Because of this, levelButtons must be ordered to match the saved array.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    public LevelButton[] levelButtons; // Llena esto en el Inspector con todos los botones de nivel.


    private void Start()
    {
        LoadLevels();
    }

    private void LoadLevels()
    {
        // Cargamos el progreso de niveles (LevelProgressData) desde el SaveSystem
        LevelProgressData progress = SaveSystem.LoadLevelProgress();

        // Verificación de seguridad
        if (progress == null || progress.levels == null)
        {
            Debug.LogError("[LevelManager] No se pudo cargar el progreso de niveles.");
            return;
        }

        // Ahora iteramos por cada botón y le asignamos su estado desde progress.levels[i]
        for (int i = 0; i < levelButtons.Length; i++)
        {
            // Buttons past the end of the saved array are left untouched and keep their scene
            // visuals. Saved entries beyond the button count are ignored.
            if (i < progress.levels.Length)
            {
                // Por ejemplo: 0 => Blocked, 1 => Uncompleted, 2 => Completed
                levelButtons[i].SetState(progress.levels[i]);
            }
        }
    }
}
