/*
 * Builds short-lived impact and muzzle effects entirely from code. Each spawn creates a root
 * object, attaches particle bursts and a point light to it, then schedules the root's destruction.
 * Every burst comes from AddBurst, which sets up one non-looping particle system that emits a
 * single burst and is tinted by a three-key gradient from MakeGradient. All bursts share one
 * material and one soft round texture, which are created on first use and kept in static fields
 * from then on. PlayAt is independent of the particles: it spawns a temporary 3D audio source for
 * one clip and destroys it once playback ends.
 */
using UnityEngine;

// =====================================================================
// MISSILE FX — efectos visuales para los impactos de la misil balística.
// Crea partículas (fuego, chispas, humo) y destellos de luz POR CÓDIGO,
// sin necesitar sistemas de partículas predefinidos en la escena.
// =====================================================================
public static class MissileFX
{
    /// <summary>
    /// Created by CreateSoftTexture the first time GetMaterial needs it, then reused by every later
    /// spawn.
    /// </summary>
    private static Texture2D softTexture;
    /// <summary>
    /// Every particle renderer built here points at this one material, so all effects draw with the
    /// same soft round sprite.
    /// </summary>
    private static Material softMaterial;

    // ---------------------------------------------------------------
    // EXPLOSIÓN (impacto en superficie o al tocar al jugador)
    // ---------------------------------------------------------------
    public static void SpawnExplosion(Vector3 position, float radius)
    {
        // The radius scales the fireball, the smoke and the flash range. The floor keeps near-zero
        // or negative radii from giving unusable sizes; for example, 0.2 becomes 0.5.
        radius = Mathf.Max(0.5f, radius);

        var root = new GameObject("MissileExplosionFX");
        // Building under an inactive root stops the child particle systems, which play on awake,
        // from starting before their settings are applied.
        root.SetActive(false); // se activa al acabar de armar todo
        root.transform.position = position;

        // 1) BOLA DE FUEGO (expansión rápida y se desvanece)
        AddBurst(root.transform,
            name: "Fireball",
            count: 18,
            life: new Vector2(0.35f, 0.7f),
            speed: new Vector2(0.5f, 2.5f),
            size: new Vector2(radius * 0.5f, radius * 0.9f),
            shapeRadius: radius * 0.25f,
            gravityMod: 0f,
            growSize: true,
            c0: new Color(1f, 0.9f, 0.5f, 1.0f),
            c1: new Color(1f, 0.4f, 0.05f, 0.8f),
            c2: new Color(0.15f, 0.1f, 0.1f, 0f));

        // 2) CHISPAS (salen disparadas a alta velocidad con gravedad)
        AddBurst(root.transform,
            name: "Sparks",
            count: 30,
            life: new Vector2(0.4f, 1.0f),
            speed: new Vector2(6.0f, 14.0f),
            size: new Vector2(0.06f, 0.14f),
            shapeRadius: 0.1f,
            gravityMod: 1.2f,
            growSize: false,
            c0: new Color(1f, 0.95f, 0.6f, 1f),
            c1: new Color(1f, 0.55f, 0.1f, 1f),
            c2: new Color(1f, 0.3f, 0.0f, 0f));

        // 3) HUMO (esferas grises que suben lentamente y se expanden)
        AddBurst(root.transform,
            name: "Smoke",
            count: 12,
            life: new Vector2(1.2f, 2.2f),
            speed: new Vector2(0.5f, 1.8f),
            size: new Vector2(radius * 0.6f, radius * 1.1f),
            shapeRadius: radius * 0.3f,
            gravityMod: -0.05f,
            growSize: true,
            c0: new Color(0.35f, 0.35f, 0.35f, 0.6f),
            c1: new Color(0.25f, 0.25f, 0.25f, 0.4f),
            c2: new Color(0.15f, 0.15f, 0.15f, 0f));

        // 4) DESTELLO DE LUZ (breve)
        AddFlash(root.transform, new Color(1f, 0.6f, 0.2f), 6f, radius * 4f, 0.12f);

        // Activating the root fires playOnAwake on every child system at once, so all bursts start
        // on the same frame.
        root.SetActive(true);

        // Four seconds outlasts the longest particle life used here (smoke, up to 2.2 s) together
        // with its fade.
        Object.Destroy(root, 4f);
    }

    // ---------------------------------------------------------------
    // MUZZLE FLASH (flash de boca de cañón al disparar)
    // ---------------------------------------------------------------
    public static void SpawnMuzzle(Vector3 position, Vector3 direction)
    {
        var root = new GameObject("MissileMuzzleFX");
        root.SetActive(false);
        root.transform.position = position;

        // LookRotation needs a usable direction, so below a length of about 0.1 the root keeps its
        // identity rotation.
        if (direction.sqrMagnitude > 0.01f)
        {
            root.transform.rotation = Quaternion.LookRotation(direction);
        }

        // Humo de salida
        AddBurst(root.transform,
            name: "Smoke",
            count: 6,
            life: new Vector2(0.6f, 1.1f),
            speed: new Vector2(1.0f, 3.0f),
            size: new Vector2(0.5f, 1.0f),
            shapeRadius: 0.15f,
            gravityMod: -0.03f,
            growSize: true,
            c0: new Color(0.6f, 0.6f, 0.6f, 0.5f),
            c1: new Color(0.4f, 0.4f, 0.4f, 0.3f),
            c2: new Color(0.3f, 0.3f, 0.3f, 0f));

        AddBurst(root.transform,
            name: "Sparks",
            count: 10,
            life: new Vector2(0.2f, 0.4f),
            speed: new Vector2(4f, 9f),
            size: new Vector2(0.04f, 0.08f),
            shapeRadius: 0.05f,
            gravityMod: 0.8f,
            growSize: false,
            c0: new Color(1f, 0.95f, 0.6f, 1f),
            c1: new Color(1f, 0.6f, 0.1f, 1f),
            c2: new Color(1f, 0.3f, 0f, 0f));

        // Unlike the impact flash, this one uses a fixed range instead of one scaled by a radius.
        AddFlash(root.transform, new Color(1f, 0.7f, 0.3f), 3f, 6f, 0.08f);

        root.SetActive(true);
        // Three seconds covers the exhaust smoke, whose lifetime reaches at most 1.1 s.
        Object.Destroy(root, 3f);
    }

    // ---------------------------------------------------------------
    // AUDIO 3D de un solo uso (spawnea un objeto temporal con AudioSource)
    // ---------------------------------------------------------------
    public static void PlayAt(AudioClip clip, Vector3 position, float volume,
                              float minDist = 8f, float maxDist = 120f)
    {
        // With no clip, no object is created at all.
        if (clip == null) return;

        var go = new GameObject("OneShotAudio");
        go.transform.position = position;

        var src = go.AddComponent<AudioSource>();
        AudioManager.RouteToSFX(src);

        src.clip = clip;
        src.volume = volume;
        // The random pitch varies repeated sounds, and it also changes how long playback lasts,
        // which the destroy delay below accounts for.
        src.pitch = Random.Range(0.92f, 1.08f);
        src.spatialBlend = 1f; // 3D
        src.minDistance = minDist;
        src.maxDistance = maxDist;
        // With linear rolloff the sound plays at full volume inside minDist and falls to silence
        // at maxDist.
        src.rolloffMode = AudioRolloffMode.Linear;
        src.Play();

        // Playback takes the clip length divided by the pitch. A 2 s clip at pitch 0.92 runs about
        // 2.17 s, so the object lives about 2.27 s. The 0.1 floor keeps the division bounded.
        Object.Destroy(go, clip.length / Mathf.Max(0.1f, src.pitch) + 0.1f);
    }

    // ---------------------------------------------------------------
    // Helpers de construcción
    // ---------------------------------------------------------------
    private static void AddBurst(Transform parent, string name, int count,
                                 Vector2 life, Vector2 speed, Vector2 size,
                                 float shapeRadius, float gravityMod, bool growSize,
                                 Color c0, Color c1, Color c2)
    {
        // Each burst gets its own child object, so systems with different settings share one root
        // and are destroyed along with it.
        var particleRoot = new GameObject(name);
        // Passing false keeps the child's local position at zero, which places it exactly at the
        // root.
        particleRoot.transform.SetParent(parent, false);

        var ps = particleRoot.AddComponent<ParticleSystem>();

        var main = ps.main;
        main.duration = 1f;
        main.loop = false;
        main.playOnAwake = true;
        main.startLifetime = new ParticleSystem.MinMaxCurve(life.x, life.y);
        main.startSpeed = new ParticleSystem.MinMaxCurve(speed.x, speed.y);
        main.startSize = new ParticleSystem.MinMaxCurve(size.x, size.y);
        // A white start color leaves all tinting to the color-over-lifetime gradient.
        main.startColor = Color.white;
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        main.gravityModifier = gravityMod;
        main.simulationSpace = ParticleSystemSimulationSpace.World; // no siguen al objeto padre

        var emission = ps.emission;
        // There is no continuous emission; the only particles are the single burst of count
        // particles at time zero.
        emission.rateOverTime = 0;
        emission.SetBurst(0, new ParticleSystem.Burst(0f, (short)count));

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        // Particles spawn inside a sphere of shapeRadius and travel outward from it.
        shape.radius = shapeRadius;

        // Color a lo largo de la vida
        var colorOverLifetime = ps.colorOverLifetime;
        colorOverLifetime.enabled = true;
        var gradient = MakeGradient(c0, c1, c2);
        colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);

        // Tamaño a lo largo de la vida
        var sizeOverLifetime = ps.sizeOverLifetime;
        sizeOverLifetime.enabled = growSize;
        if (growSize)
        {
            // The size multiplier eases from 0.4 to 1 over each particle's life, so a particle
            // with start size 2 appears at 0.8 and grows to 2.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1f, AnimationCurve.EaseInOut(0f, 0.4f, 1f, 1.0f));
        }

        // Rendering
        var renderer = particleRoot.GetComponent<ParticleSystemRenderer>();
        // Using sharedMaterial makes every renderer reference the one cached material instead of
        // each holding its own copy.
        renderer.sharedMaterial = GetMaterial();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
    }

    private static void AddFlash(Transform parent, Color color, float intensity, float range, float duration)
    {
        var lightObj = new GameObject("Flash");
        lightObj.transform.SetParent(parent, false);

        var light = lightObj.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = color;
        light.intensity = intensity;
        light.range = range;
        light.shadows = LightShadows.None;

        // This destroys only the light after its short duration; the root and its particles remain
        // until the root's own timer runs out.
        Object.Destroy(lightObj, duration);
    }

    private static Gradient MakeGradient(Color c0, Color c1, Color c2)
    {
        var gradient = new Gradient();
        // Color keys and alpha keys sit at the same times (0, 0.4 and 1), and each alpha comes
        // from its color's own a. For the fireball, alpha goes from 1 to 0.8 by 40% of its life,
        // then to 0.
        gradient.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(c0, 0f),
                new GradientColorKey(c1, 0.4f),
                new GradientColorKey(c2, 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(c0.a, 0f),
                new GradientAlphaKey(c1.a, 0.4f),
                new GradientAlphaKey(c2.a, 1f)
            });
        return gradient;
    }

    private static Material GetMaterial()
    {
        // The material is built once; every later call returns the cached instance.
        if (softMaterial != null) return softMaterial;

        if (softTexture == null)
        {
            softTexture = CreateSoftTexture(64);
        }

        // The shaders are tried in order and the first one found is used. A warning is logged when
        // none of them exists.
        var shader = Shader.Find("Sprites/Default");
        if (shader == null) shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        if (shader == null) shader = Shader.Find("Particles/Standard Unlit");
        if (shader == null)
        {
            Debug.LogWarning("[MissileFX] No se encontró un shader para partículas.");
        }

        softMaterial = new Material(shader)
        {
            name = "MissileFX_Soft",
            mainTexture = softTexture
        };
        return softMaterial;
    }

    private static Texture2D CreateSoftTexture(int size)
    {
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Pixel centers are mapped to the range -1..1, so the distance is 0 at the middle
                // of the texture and 1 at the midpoints of its edges.
                float u = ((x + 0.5f) / size) * 2f - 1f;
                float v = ((y + 0.5f) / size) * 2f - 1f;
                float dist = Mathf.Clamp01(1f - Mathf.Sqrt(u * u + v * v));
                // Squaring the value gives a soft falloff. At half radius the alpha is 0.25, and
                // at radius 1 or beyond, including the corners, it is 0.
                float alpha = dist * dist;
                // RGB stays white so the particle's color comes entirely from its gradient.
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }
        // Apply uploads the pixels written by SetPixel so the texture can be used for rendering.
        tex.Apply();
        return tex;
    }
}
