/*
 * Shared pickup behaviour: each item bobs and spins on its own. When a collider tagged Player
 * enters its trigger, the subclass's ApplyEffect decides whether the pickup counts. Only a true
 * result marks the item, plays its sound and effect, and destroys the object. A false result
 * leaves it in the scene so it can be picked up later.
 */
using UnityEngine;

/// <summary>
/// Base abstracta para todos los coleccionables del juego.
/// Se encarga de:
///  - Detectar la colisión con el jugador.
///  - Animar la flotación y rotación del objeto.
///  - Reproducir los sonidos y partículas de recogida.
/// Cada tipo de coleccionable hereda de esta clase e implementa "ApplyEffect()".
/// </summary>
public abstract class CollectibleBase : MonoBehaviour
{
    [Header("Animación flotante")]
    [SerializeField] protected float floatAmplitude = 0.3f;
    [SerializeField] protected float floatSpeed = 1.5f;
    [SerializeField] protected float rotationSpeed = 60f;

    [Header("Sonido de recogida")]
    [SerializeField] protected AudioClip collectSound;
    [SerializeField, Range(0f, 1f)] protected float soundVolume = 1f;

    [Header("Partículas de recogida")]
    [SerializeField] protected GameObject collectEffectPrefab;

    private Vector3 startPosition;
    private bool collected = false;

    // -------------------------------------------------------
    //  Los hijos implementan cómo aplican el efecto al jugador
    // -------------------------------------------------------
    protected abstract bool ApplyEffect(GameObject player);

    protected virtual void Start()
    {
        // The bob is measured from this spot, so the item's placement at start is its resting
        // height.
        startPosition = transform.position;
    }

    protected virtual void Update()
    {
        AnimateFloat();
        AnimateRotate();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Destroy only takes effect at the end of the frame, so this flag stops a second trigger
        // contact in the same frame from applying the effect twice.
        if (collected) return;
        if (!other.CompareTag("Player")) return;

        // Llamar al efecto específico del coleccionable
        bool applied = ApplyEffect(other.gameObject);

        if (applied)
        {
            collected = true;
            PlayCollectFeedback();
            Destroy(gameObject);
        }
    }

    // -------------------------------------------------------
    //                   ANIMACIONES VISUALES
    // -------------------------------------------------------
    private void AnimateFloat()
    {
        float offsetY = Mathf.Sin(Time.time * floatSpeed) * floatAmplitude;
        // The position is rebuilt from startPosition every frame, so any other movement of the
        // object is overwritten. With defaults, y swings ±0.3 around the start with a period of
        // about 4.2 seconds.
        transform.position = new Vector3(startPosition.x, startPosition.y + offsetY, startPosition.z);
    }

    private void AnimateRotate()
    {
        transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
    }

    // -------------------------------------------------------
    //                      FEEDBACK
    // -------------------------------------------------------
    private void PlayCollectFeedback()
    {
        if (collectSound != null)
            AudioManager.Instance?.PlaySFX(collectSound, soundVolume);

        if (collectEffectPrefab != null)
            Instantiate(collectEffectPrefab, transform.position, Quaternion.identity);
    }
}
