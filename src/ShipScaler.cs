/*
 * Toggles the submarine between its starting scale and a reduced one, spreading the change over
 * physics steps. Update reads the toggle input with a cooldown and calls SetSize. SetSize switches
 * CurrentSize and the target at once, fires the events and plays a sound. FixedUpdate then moves
 * smallness toward that target and rewrites the local scale. Growing first tests, collider by
 * collider, whether the large shape would overlap anything, and may lift the Rigidbody to find
 * room; if nothing fits, the size stays Small, while shrinking is never checked.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Mecánica de encogimiento del submarino.
/// Pulsar [Space] / Gamepad North alterna entre tamaño grande y pequeño.
///   - En pequeño el sub es algo más lento (smallSpeedMultiplier).
///   - Crecer solo es posible si hay hueco: si no cabe donde está, se
///     intenta subir el sub hasta maxLiftOnGrow; si tampoco cabe, el
///     intento se bloquea y se queda pequeño.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class ShipScaler : MonoBehaviour
{
    public enum ShipSize { Large, Small }

    /// <summary>
    /// Fraction of the large scale at full smallness: with 0.35, a scale of (1,1,1) ends at
    /// (0.35,0.35,0.35).
    /// </summary>
    [SerializeField] private float smallScaleFactor = 0.35f;
    /// <summary>
    /// Seconds for a full change from one size to the other, advanced in physics steps.
    /// </summary>
    [SerializeField] private float transitionDuration = 0.18f;
    [SerializeField] private float toggleCooldown = 0.3f;
    // Multiplicador de velocidad al pasar a tamaño pequeño.
    [SerializeField] private float smallSpeedMultiplier = 0.8f;
    // Chequeo de hueco al intentar crecer: capas que bloquean al sub en
    // tamaño grande, tolerancia de la caja de chequeo y subida máxima
    // permitida para hacer sitio.
    [SerializeField] private LayerMask obstacleLayers = ~0;
    /// <summary>
    /// Each test box is shrunk to this fraction of its half-extents, so at 0.95 a ship that merely
    /// touches a wall is not counted as blocked.
    /// </summary>
    [SerializeField] private float clearanceTolerance = 0.95f;
    [SerializeField] private float maxLiftOnGrow = 1.5f;
    [SerializeField] private float sfxVolume = 0.7f;

    [SerializeField] private AudioClip shrinkClip;
    [SerializeField] private AudioClip growClip;
    [SerializeField] private AudioClip blockedClip;

    private Rigidbody rb;
    private PlayerHealth playerHealth;
    private AudioSource sfxSource;
    private Collider[] ownColliders;
    /// <summary>
    /// Starts far in the past so the first press is never held back by the cooldown.
    /// </summary>
    private float lastToggleTime = -10f;
    /// <summary>
    /// Captured once in Awake, so the object must start at its large size; every later scale is
    /// derived from it.
    /// </summary>
    private Vector3 largeScale;
    private float smallness;        // 0 = grande, 1 = pequeño
    /// <summary>
    /// Value that smallness moves toward; only SetSize changes it, and only to 0 or 1.
    /// </summary>
    private float targetSmallness;

    /// <summary>
    /// Estado del tamaño del sub.
    /// </summary>
    public ShipSize CurrentSize { get; private set; } = ShipSize.Large;
    public bool IsSmall => CurrentSize == ShipSize.Small;

    /// <summary>
    /// Multiplicador de velocidad: 1.0 en grande, smallSpeedMultiplier
    /// según va encogiendo el sub.
    /// </summary>
    public float SpeedMultiplier => Mathf.Lerp(1f, smallSpeedMultiplier, smallness);

    /// <summary>
    /// Se lanza en cada cambio de tamaño real (no si el intento se bloqueó
    /// por falta de hueco).
    /// </summary>
    public event System.Action<ShipSize> OnSizeChanged;

    /// <summary>
    /// Intento de crecer bloqueado por falta de hueco. El sub se queda
    /// pequeño y se reproduce el sonido de bloqueo.
    /// </summary>
    public event System.Action OnGrowBlocked;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        playerHealth = GetComponent<PlayerHealth>();
        ownColliders = GetComponentsInChildren<Collider>(true);
        largeScale = transform.localScale;

        // The audio source is created at runtime, and spatialBlend 0 plays it as non-positional 2D
        // sound.
        sfxSource = gameObject.AddComponent<AudioSource>();
        AudioManager.RouteToSFX(sfxSource);
        sfxSource.playOnAwake = false;
        sfxSource.spatialBlend = 0f;

        // Las partículas se escalan con toda la jerarquía, para que las
        // estelas acompañen al tamaño del sub.
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            var main = ps.main;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        }
    }

    private void Update()
    {
        // A dead ship ignores the toggle input.
        if (playerHealth != null && playerHealth.IsDead) return;
        // Pausado no se cambia de tamaño.
        if (ScreenManager.Instance != null && ScreenManager.Instance.IsPaused) return;
        // The cooldown counts from the last accepted press, including presses whose grow attempt
        // was blocked; calls to SetSize from other code skip it.
        if (TogglePressed() && Time.time >= lastToggleTime + toggleCooldown)
        {
            lastToggleTime = Time.time;
            Toggle();
        }
    }

    private void FixedUpdate()
    {
        if (Mathf.Approximately(smallness, targetSmallness)) return;
        // Step per physics tick: with fixedDeltaTime 0.02 and transitionDuration 0.18 it is about
        // 0.111, so a full change takes nine ticks; the 0.01 floor avoids division by zero.
        float step = Time.fixedDeltaTime / Mathf.Max(0.01f, transitionDuration);
        smallness = Mathf.MoveTowards(smallness, targetSmallness, step);
        // Scale follows the smoothstep of smallness, not smallness itself: at smallness 0.5 the
        // factor is Lerp(1, 0.35, 0.5) = 0.675.
        transform.localScale = largeScale * CurrentFactor();
    }

    public void Toggle()
    {
        SetSize(IsSmall ? ShipSize.Large : ShipSize.Small);
    }

    /// <summary>Fuerza un tamaño concreto. Ver Toggle.</summary>
    public bool SetSize(ShipSize size)
    {
        // Asking for the size already set succeeds without sound or event.
        if (size == CurrentSize) return true;

        // Only growing is checked; on failure CurrentSize and targetSmallness stay as they were,
        // so a ship still mid-shrink keeps shrinking.
        if (size == ShipSize.Large && !TryMakeRoomToGrow())
        {
            PlayClip(blockedClip);
            OnGrowBlocked?.Invoke();
            return false;
        }

        CurrentSize = size;
        // The visible change is not instant: FixedUpdate animates toward this value, while
        // CurrentSize and the event switch now.
        targetSmallness = size == ShipSize.Small ? 1f : 0f;
        PlayClip(size == ShipSize.Small ? shrinkClip : growClip);
        OnSizeChanged?.Invoke(size);
        return true;
    }

    /// <summary>
    /// Comprueba que hay sitio para crecer. Primero prueba donde está; si
    /// no, sube el submarino lo mínimo que haga falta (según el mayor
    /// extents vertical de sus colliders) y sigue probando en pasos hasta
    /// maxLiftOnGrow.
    /// </summary>
    private bool TryMakeRoomToGrow()
    {
        // A zero offset tests the large shape at the current position.
        if (!IsBlockedAtLarge(Vector3.zero)) return true;

        // Proyectamos el extents vertical de cada collider al tamaño grande
        // dividiendo por el factor de escala actual.
        float factor = Mathf.Max(0.0001f, CurrentFactor());
        float maxExtentY = 0f;
        foreach (Collider col in ownColliders)
        {
            if (!IsSolid(col)) continue;
            // Half-height each collider would gain by growing, taken from its current bounds:
            // extents 0.35 at factor 0.35 gives 0.35 × (2.857 − 1) ≈ 0.65.
            maxExtentY = Mathf.Max(maxExtentY, col.bounds.extents.y * (1f / factor - 1f));
        }

        // The first lift adds a small margin and is capped: from the example, 0.65 + 0.05 = 0.70,
        // so with the default cap the loop tries 0.70, 0.90, 1.10, 1.30 and 1.50; if the cap is
        // hit, only one height is tried.
        float neededLift = Mathf.Min(maxExtentY + 0.05f, maxLiftOnGrow);
        // The 0.001 slack lets the last step reach maxLiftOnGrow despite rounding in the repeated
        // additions.
        for (float lift = neededLift; lift <= maxLiftOnGrow + 0.001f; lift += 0.2f)
        {
            if (!IsBlockedAtLarge(Vector3.up * lift))
            {
                // Moves the body straight to the first free height found, before the grow
                // animation begins.
                rb.position += Vector3.up * lift;
                return true;
            }
        }
        return false;
    }

    private bool IsBlockedAtLarge(Vector3 offset)
    {
        // The shape is rebuilt from the current, possibly mid-transition, factor; the 0.0001 floor
        // keeps 1/factor finite.
        float factor = Mathf.Max(0.0001f, CurrentFactor());
        float invFactor = 1f / factor;
        Vector3 origin = transform.position;

        foreach (Collider col in ownColliders)
        {
            if (!IsSolid(col)) continue;

            // Se simula cada collider a tamaño grande: con sus bounds
            // locales y orientación si es posible, y si no con el AABB de
            // mundo; centro y extents se inflan por 1/factor respecto al
            // origen del sub.
            Vector3 center;
            Vector3 worldHalfExtents;
            Quaternion orientation;
            if (TryGetLocalBounds(col, out Bounds local))
            {
                Transform t = col.transform;
                Vector3 worldCenter = t.TransformPoint(local.center);
                // Centres are pushed away from the ship's origin by 1/factor: a centre 0.2 above
                // the origin at factor 0.35 is tested about 0.57 above it.
                center = origin + (worldCenter - origin) * invFactor;
                // Combined world scale the collider would have at full size; absolute values keep
                // the half-extents positive under mirrored scales.
                Vector3 grownScale = t.lossyScale * invFactor;
                worldHalfExtents = Vector3.Scale(
                    local.extents,
                    new Vector3(Mathf.Abs(grownScale.x), Mathf.Abs(grownScale.y), Mathf.Abs(grownScale.z)));
                orientation = t.rotation;
            }
            else
            {
                // Colliders without readable local bounds, such as capsules, are tested as their
                // world axis-aligned box scaled the same way, without rotation.
                Bounds worldBounds = col.bounds;
                center = origin + (worldBounds.center - origin) * invFactor;
                worldHalfExtents = worldBounds.extents * invFactor;
                orientation = Quaternion.identity;
            }

            // Triggers are ignored and only obstacleLayers count; the offset is the lift being
            // tried.
            Collider[] hits = Physics.OverlapBox(
                center + offset,
                worldHalfExtents * clearanceTolerance,
                orientation,
                obstacleLayers,
                QueryTriggerInteraction.Ignore);
            foreach (Collider hit in hits)
            {
                // A single hit outside the ship itself marks the position as blocked.
                if (!IsOwnCollider(hit)) return true;
            }
        }
        return false;
    }

    private static bool TryGetLocalBounds(Collider col, out Bounds bounds)
    {
        // Mesh bounds are in the mesh's local space, matching the collider transform used to place
        // the box.
        if (col is MeshCollider meshCol && meshCol.sharedMesh != null)
        {
            bounds = meshCol.sharedMesh.bounds;
            return true;
        }
        if (col is BoxCollider boxCol)
        {
            bounds = new Bounds(boxCol.center, boxCol.size);
            return true;
        }
        if (col is SphereCollider sphereCol)
        {
            // A sphere is tested as its enclosing cube, so a hit near a corner counts even where
            // the sphere itself would not reach.
            bounds = new Bounds(sphereCol.center, Vector3.one * sphereCol.radius * 2f);
            return true;
        }
        bounds = default;
        return false;
    }

    // Solo cuentan los colliders activos que no son trigger.
    private static bool IsSolid(Collider col) =>
        col != null && col.enabled && !col.isTrigger;

    private bool IsOwnCollider(Collider col)
    {
        foreach (Collider c in ownColliders)
        {
            if (c == col) return true;
        }
        // Colliders missing from the cached array still count as the ship's own when they share
        // its Rigidbody.
        return col.attachedRigidbody == rb;
    }

    // Suavizado cúbico (smoothstep) del factor de escala.
    private float CurrentFactor() =>
        Mathf.Lerp(1f, smallScaleFactor, smallness * smallness * (3f - 2f * smallness));

    private void PlayClip(AudioClip clip)
    {
        if (clip == null || sfxSource == null) return;
        sfxSource.PlayOneShot(clip, sfxVolume);
    }

    /// <summary>
    /// Reads Space on the keyboard or the north face button on the current gamepad, each true only
    /// on the frame it goes down.
    /// </summary>
    private static bool TogglePressed()
    {
        bool keyboard = Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame;
        bool pad = Gamepad.current != null && Gamepad.current.buttonNorth.wasPressedThisFrame;
        return keyboard || pad;
    }
}
