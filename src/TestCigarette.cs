/*
 * Keeps one cigarette prop on a character's right hand, gives it world-space smoke from its tip
 * and moves it between the hand and the mouth. Toggle and ShowRemote create the prop lazily
 * through PrepareProp, LoadModel (mesh from an embedded binary resource) and Attach, which saves
 * the rest pose in handPosition and handRotation. UpdateSmoke and UpdateSmoking are per-frame: the
 * first starts and stops the emitter from the prop's visibility, the second eases the prop along
 * the towardMouth and progress state. ToggleSmoking flips that state and caches the head bones
 * when it starts from rest, and ResetSmoking restores the rest pose and clears them. BindSmoke has
 * to run before smoke first plays, since ApplySmokeSettings dereferences its entries.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace SmokingMod;

internal sealed class TestCigarette
{
    private GameObject? prop;
    private Mesh? cigaretteMesh;
    private Material[]? cigaretteMaterials;
    private ConfigEntry<string>? smokeColor;
    private ConfigEntry<float>? smokeSize;
    private ConfigEntry<float>? smokeLifetime;
    private ConfigEntry<float>? smokeRate;
    private ConfigEntry<float>? smokeRiseSpeed;
    /// <summary>
    /// The prop the current emitter was built for; a different prop makes UpdateSmoke build a new
    /// emitter.
    /// </summary>
    private GameObject? smokeOwner;
    private ParticleSystem? smoke;
    private Material? smokeMaterial;
    private Texture2D? smokeTexture;
    /// <summary>
    /// True once Play has been called on the current emitter, so UpdateSmoke plays and stops it
    /// only once per show or hide.
    /// </summary>
    private bool emitting;
    /// <summary>
    /// Rest pose in hand-local space written by Attach; it is the start of every hand-to-mouth
    /// blend and the pose ResetSmoking snaps back to.
    /// </summary>
    private Vector3 handPosition;
    private Quaternion handRotation;
    private Transform? head;
    private Transform? mouth;
    private Renderer? headRenderer;
    /// <summary>
    /// Either 1 or -1; head.forward times this points out of the character's face.
    /// </summary>
    private float faceSign;
    /// <summary>
    /// The prop is at rest in the hand when towardMouth is false and progress is 0; progress runs
    /// from 0 (hand) to 1 (mouth) and towardMouth picks which end it moves to.
    /// </summary>
    private bool towardMouth;
    private float progress;
    internal bool IsVisible => prop != null && prop.activeInHierarchy;
    internal bool IsTowardMouth => towardMouth;

    internal void Toggle(ManualLogSource logger)
    {
        // With no right hand, a visible prop is reset and hidden; the smoke then stops in
        // UpdateSmoke on the next frame.
        Transform? hand = SmokingModRightHandCheck.Find(logger, "F7", out _);
        if (hand == null)
        {
            if (prop != null && prop.activeSelf)
            {
                ResetSmoking(logger);
                prop.SetActive(false);
                logger.LogInfo("F7: Test cigarette hidden because the right hand is unavailable.");
            }
            return;
        }
        if (prop == null && !PrepareProp(hand, Camera.main, logger))
            return;
        // A freshly prepared prop is already parented to this hand, so this only fires when an
        // existing prop hangs under another transform; it gets a new pose from the current camera.
        if (prop.transform.parent != hand)
        {
            ResetSmoking(logger);
            Attach(hand, Camera.main);
        }
        // Resetting before hiding puts the prop back in its rest pose, so it shows there next
        // time.
        if (prop.activeSelf)
            ResetSmoking(logger);
        prop.SetActive(!prop.activeSelf);
    }

    /// <summary>
    /// Builds the prop without a camera, so Attach uses its fixed hand-space direction; an existing
    /// prop is shown where it is without being reattached. Returns false only when the model cannot
    /// be loaded.
    /// </summary>
    internal bool ShowRemote(Transform hand, ManualLogSource logger)
    {
        if (prop == null && !PrepareProp(hand, null, logger))
            return false;
        prop!.SetActive(true);
        return true;
    }

    internal void Dispose()
    {
        // The emitter is a child of the prop, so it is destroyed together with the shared smoke
        // material and texture before the prop.
        DisposeSmoke();
        UnityEngine.Object.Destroy(prop);
        UnityEngine.Object.Destroy(cigaretteMesh);
        if (cigaretteMaterials != null)
            foreach (Material material in cigaretteMaterials)
                UnityEngine.Object.Destroy(material);
    }

    private bool PrepareProp(Transform hand, Camera? camera, ManualLogSource logger)
    {
        if (!LoadModel(logger)) return false;
        prop = new GameObject("SmokingMod_Cigarette");
        // The prop is created inactive; Toggle's final SetActive flip is what first shows it, and
        // ShowRemote shows it directly.
        prop.SetActive(false);
        prop.AddComponent<MeshFilter>().sharedMesh = cigaretteMesh;
        prop.AddComponent<MeshRenderer>().sharedMaterials = cigaretteMaterials;
        Attach(hand, camera);
        return true;
    }

    /// <summary>
    /// Tries URP Unlit, then Lit; both are given the colour through _BaseColor. The resource holds
    /// an int32 vertex count and an int32 material count, then three floats per vertex, then per
    /// submesh four RGBA floats, an int32 index count and that many int32 indices. A count of 2
    /// gives two submeshes, and submesh i is drawn with materials[i].
    /// </summary>
    private bool LoadModel(ManualLogSource logger)
    {
        Shader? shader = Shader.Find("Universal Render Pipeline/Unlit");
        if (shader == null || !shader.isSupported)
            shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null || !shader.isSupported)
        {
            logger.LogWarning("F7: URP material is unavailable.");
            return false;
        }

        using Stream? stream = typeof(TestCigarette).Assembly.GetManifestResourceStream("SmokingMod.CigaretteMesh.bin");
        if (stream == null)
        {
            logger.LogWarning("F7: Embedded cigarette model is missing.");
            return false;
        }
        using BinaryReader reader = new(stream);
        int vertexCount = reader.ReadInt32();
        int materialCount = reader.ReadInt32();
        Vector3[] vertices = new Vector3[vertexCount];
        for (int i = 0; i < vertexCount; ++i)
            vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        Mesh mesh = new() { name = "SmokingMod_CigaretteMesh", vertices = vertices };
        mesh.subMeshCount = materialCount;
        Material[] materials = new Material[materialCount];
        for (int submesh = 0; submesh < materialCount; ++submesh)
        {
            Color color = new(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            int[] triangles = new int[reader.ReadInt32()];
            for (int i = 0; i < triangles.Length; ++i)
                triangles[i] = reader.ReadInt32();
            // Bounds are skipped per submesh and computed once after all triangles are set;
            // normals are computed from the triangles because the file stores none.
            mesh.SetTriangles(triangles, submesh, false);

            Material material = new(shader);
            material.SetColor("_BaseColor", color);
            materials[submesh] = material;
        }
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        cigaretteMesh = mesh;
        cigaretteMaterials = materials;
        logger.LogInfo($"F7: Loaded cigarette model ({cigaretteMesh.vertexCount} vertices, {cigaretteMesh.subMeshCount} materials).");
        return true;
    }

    /// <summary>
    /// Puts the prop in the hand so that its +Y axis (the lit tip) points along localDirection.
    /// With no camera and no parent bone, the direction (0.25, 1, 0) normalizes to (0.2425, 0.9701,
    /// 0), and the position is (0.3, 0, 0.3) + 0.5076 × that = (0.4231, 0.4924, 0.3).
    /// </summary>
    private void Attach(Transform hand, Camera? camera)
    {
        Transform propTransform = prop!.transform;
        propTransform.SetParent(hand, false);
        Vector3 anchorCorrection = new(0.3f, 0f, 0.3f);
        Vector3 localDirection = new Vector3(0.25f, 1f, 0f).normalized;
        if (camera != null)
        {
            // Use the camera's frame instead of the hand bone's arbitrary frame.
            localDirection = hand.InverseTransformDirection(camera.transform.up + 0.28f * camera.transform.right).normalized;
            // InverseTransformVector turns a world offset into hand-local units, so the 0.072
            // shift stays 0.072 in world space even when the hand bone is scaled.
            anchorCorrection += hand.InverseTransformVector(0.072f * camera.transform.right);
        }
        if (hand.parent != null)
        {
            // Direction from the parent bone toward the hand; the prop is pushed 0.0725 further
            // that way.
            Vector3 worldDown = (hand.position - hand.parent.position).normalized;
            anchorCorrection += hand.InverseTransformVector(0.0725f * worldDown);
        }
        handPosition = anchorCorrection + localDirection * 0.5076f;
        propTransform.localPosition = handPosition;
        handRotation = Quaternion.FromToRotation(Vector3.up, localDirection);
        propTransform.localRotation = handRotation;
        // The scale is stretched along Y, the axis FromToRotation turned onto localDirection, so
        // the cigarette lengthens along its pointing direction.
        propTransform.localScale = new Vector3(0.1575f, 0.705f, 0.1575f);
    }

    /// <summary>
    /// AcceptableValueRange keeps the numeric entries inside their ranges. The colour string has no
    /// validator, so ApplySmokeSettings deals with strings it cannot parse.
    /// </summary>
    internal void BindSmoke(ConfigFile config)
    {
        smokeColor = config.Bind("Smoke", "Color", "#F5F5F580",
            "Smoke color as #RRGGBBAA.");
        smokeSize = config.Bind("Smoke", "StartSize", 0.035f,
            new ConfigDescription("Initial particle diameter in world units.", new AcceptableValueRange<float>(0.005f, 0.3f)));
        smokeLifetime = config.Bind("Smoke", "Lifetime", 2.2f,
            new ConfigDescription("Particle lifetime in seconds.", new AcceptableValueRange<float>(0.1f, 8f)));
        smokeRate = config.Bind("Smoke", "Rate", 14f,
            new ConfigDescription("Particles per second (0 disables emission).", new AcceptableValueRange<float>(0f, 60f)));
        smokeRiseSpeed = config.Bind("Smoke", "RiseSpeed", 0.2f,
            new ConfigDescription("Upward speed in world units per second.", new AcceptableValueRange<float>(0f, 1.5f)));
    }

    /// <summary>
    /// While the prop is hidden, the emitter is stopped and cleared once and kept. Once the prop is
    /// visible, settings are read only when play starts, so changed config entries apply the next
    /// time the prop is shown.
    /// </summary>
    internal void UpdateSmoke(ManualLogSource logger)
    {
        if (prop == null || !prop.activeInHierarchy)
        {
            if (emitting)
            {
                if (smoke != null) smoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                emitting = false;
                logger.LogInfo("Smoke: stopped and cleared.");
            }
            return;
        }
        if (smokeOwner != prop)
        {
            // smokeOwner is set before creation, so when CreateSmoke returns null it is not tried
            // again for the same prop.
            smokeOwner = prop;
            emitting = false;
            smoke = CreateSmoke(logger);
        }
        if (smoke == null || emitting) return;
        ApplySmokeSettings(logger);
        smoke.Play();
        emitting = true;
        logger.LogInfo($"Smoke: playing at the lit tip, rate={smokeRate!.Value:F1}/s.");
    }

    private ParticleSystem? CreateSmoke(ManualLogSource logger)
    {
        // The material and texture are built once and shared by every emitter made later.
        if (smokeMaterial == null)
        {
            Shader? shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (shader == null || !shader.isSupported)
            {
                logger.LogWarning("Smoke: URP Particles/Unlit is unavailable; cigarette controls remain active.");
                return null;
            }
            smokeTexture = CreateSmokeTexture();
            smokeMaterial = new Material(shader) { name = "SmokingMod_SmokeMaterial" };
            smokeMaterial.SetTexture("_BaseMap", smokeTexture);
            smokeMaterial.SetColor("_BaseColor", Color.white);
            // Surface 1 with blend 0 selects transparent alpha blending, and the blend factors,
            // ZWrite, keyword, tag and queue below set the matching render state.
            smokeMaterial.SetFloat("_Surface", 1f);
            smokeMaterial.SetFloat("_Blend", 0f); // Alpha blend.
            smokeMaterial.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            smokeMaterial.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            smokeMaterial.SetFloat("_SrcBlendAlpha", (float)UnityEngine.Rendering.BlendMode.One);
            smokeMaterial.SetFloat("_DstBlendAlpha", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            smokeMaterial.SetFloat("_ZWrite", 0f);
            smokeMaterial.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            smokeMaterial.DisableKeyword("_ALPHATEST_ON");
            smokeMaterial.SetOverrideTag("RenderType", "Transparent");
            smokeMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        GameObject emitter = new("SmokingMod_LitTipSmoke");
        // Stays inactive while its components are set up, then is switched on at the end.
        emitter.SetActive(false);
        emitter.layer = prop!.layer;
        emitter.transform.SetParent(prop.transform, false);
        Bounds bounds = cigaretteMesh!.bounds;
        // The lit tip is the model's +Y end.
        emitter.transform.localPosition = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);

        ParticleSystem particles = emitter.AddComponent<ParticleSystem>();
        var main = particles.main;
        main.playOnAwake = false;
        main.loop = true;
        // In world space, particles already released stay where they are as the hand moves. Local
        // scaling mode ignores the prop's stretched parent scale.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.scalingMode = ParticleSystemScalingMode.Local;
        // With zero start speed and no shape, particles spawn on the tip point and move only by
        // the velocity set in ApplySmokeSettings.
        main.startSpeed = 0f;
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        // Even the highest settings, 60 per second living 8 seconds, need only 480 live particles.
        main.maxParticles = 512;

        var shape = particles.shape;
        shape.enabled = false;

        // Grow from the tiny source while fading out.
        var size = particles.sizeOverLifetime;
        size.enabled = true;
        // Size multiplier eases from 1 to 3.2, so a 0.035 particle ends about 0.112 wide.
        size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 3.2f));

        var color = particles.colorOverLifetime;
        color.enabled = true;
        Gradient gradient = new();
        // Alpha multiplies the start colour: 0.4 at birth, full at 16% of life, half at 52% and
        // zero at death.
        gradient.SetKeys(
        [
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        ],
        [
            new GradientAlphaKey(0.4f, 0f),
            new GradientAlphaKey(1f, 0.16f),
            new GradientAlphaKey(0.5f, 0.52f),
            new GradientAlphaKey(0f, 1f)
        ]);
        color.color = gradient;

        // Adding a ParticleSystem also adds this renderer, so GetComponent finds it.
        var renderer = emitter.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = smokeMaterial;
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        emitter.SetActive(true);
        logger.LogInfo($"Smoke: emitter created at lit-tip local Y={bounds.max.y:F4}, shader={smokeMaterial.shader.name}.");
        return particles;
    }

    private void ApplySmokeSettings(ManualLogSource logger)
    {
        if (!ColorUtility.TryParseHtmlString(smokeColor!.Value, out Color color))
        {
            // Same value as the default entry, 245/245/245 at alpha 128.
            color = new Color32(245, 245, 245, 128);
            logger.LogWarning("Smoke: invalid color; using #F5F5F580.");
        }
        var main = smoke!.main;
        main.startColor = color;
        // Each particle is randomized between 75% and 100% of the size and 85% to 100% of the
        // lifetime: the defaults give 0.02625–0.035 wide and 1.87–2.2 seconds.
        main.startSize = new ParticleSystem.MinMaxCurve(smokeSize!.Value * 0.75f, smokeSize.Value);
        main.startLifetime = new ParticleSystem.MinMaxCurve(smokeLifetime!.Value * 0.85f, smokeLifetime.Value);
        var emission = smoke.emission;
        emission.rateOverTime = smokeRate!.Value;

        var velocity = smoke.velocityOverLifetime;
        velocity.enabled = true;
        velocity.space = ParticleSystemSimulationSpace.World;
        velocity.x = new ParticleSystem.MinMaxCurve(-0.025f, 0.025f);
        // Rise speed varies between 80% and 100% of the setting (0.16–0.2 by default), with up to
        // 0.025 of sideways drift in x and z.
        velocity.y = new ParticleSystem.MinMaxCurve(smokeRiseSpeed!.Value * 0.8f, smokeRiseSpeed.Value);
        velocity.z = new ParticleSystem.MinMaxCurve(-0.025f, 0.025f);
    }

    private static Texture2D CreateSmokeTexture()
    {
        const int size = 64;
        Texture2D texture = new(size, size, TextureFormat.RGBA32, false)
        {
            name = "SmokingMod_SmokeSoftStamp",
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };
        Color32[] pixels = new Color32[size * size];
        for (int y = 0; y < size; ++y)
        {
            for (int x = 0; x < size; ++x)
            {
                // Pixel centres are mapped to the range -1 to 1; alpha falls smoothly with
                // distance from the centre and is zero on and outside the unit circle, so the
                // corners are clear. Pixel (31, 31) sits 0.022 from the centre and gets alpha 254.
                float u = (x + 0.5f) * 2f / size - 1f;
                float v = (y + 0.5f) * 2f / size - 1f;
                float nominalAlpha = Mathf.Clamp01(1f - Mathf.Sqrt(u * u + v * v));
                pixels[y * size + x] = new Color32(255, 255, 255,
                    (byte)(255f * Mathf.SmoothStep(0f, 1f, nominalAlpha)));
            }
        }
        texture.SetPixels32(pixels);
        // No mipmaps, and makeNoLongerReadable true drops the CPU copy of the pixels after upload.
        texture.Apply(false, true);
        return texture;
    }

    internal void DisposeSmoke()
    {
        if (smoke != null)
            UnityEngine.Object.Destroy(smoke.gameObject);
        if (smokeMaterial != null)
            UnityEngine.Object.Destroy(smokeMaterial);
        if (smokeTexture != null)
            UnityEngine.Object.Destroy(smokeTexture);
    }

    internal void ToggleSmoking(Character? player, ManualLogSource logger)
    {
        if (prop == null || !prop.activeInHierarchy)
        {
            logger.LogInfo("F8: Cigarette is hidden; smoking unavailable.");
            return;
        }
        // Bones are looked up only when starting from rest; reversing in mid-motion keeps the
        // cached ones.
        if (!towardMouth && progress == 0f)
        {
            // Walks up from the hand to an ancestor named Torso and takes its direct child Head.
            for (Transform? bone = prop.transform.parent; bone != null; bone = bone.parent)
            {
                if (bone.name != "Torso") continue;
                head = bone.Find("Head");
                break;
            }
            if (head == null)
            {
                logger.LogWarning("F8: Head not found near Hand_R.");
                return;
            }
            mouth = head.Find("Face/Mouth Card");
            Transform? headMesh = head.Find("HeadMesh");
            headRenderer = headMesh != null ? headMesh.GetComponent<Renderer>() : null;
            // With no player, the head's own forward is the reference, so faceSign is 1.
            Vector3 playerForward = player != null ? player.transform.forward : head.forward;
            // The head's forward axis may point opposite the character's front.
            faceSign = Vector3.Dot(head.forward, playerForward) < 0f ? -1f : 1f;
            if (mouth == null)
                logger.LogWarning("F8: Mouth Card not found; using Head with the configured offset.");
        }
        towardMouth = !towardMouth;
        logger.LogInfo(towardMouth ? "F8: Moving to the mouth." : "F8: Returning to the hand.");
    }

    internal void UpdateSmoking(Vector3 offset, float seconds, ManualLogSource logger)
    {
        if (prop == null || !prop.activeInHierarchy)
        {
            ResetSmoking(logger);
            return;
        }
        // At rest nothing moves, and a finished return stops here from the next frame on.
        if (!towardMouth && progress == 0f) return;
        Transform propTransform = prop.transform;
        Transform? hand = propTransform.parent;
        if (head == null || hand == null)
        {
            logger.LogWarning("F8: Smoking target disappeared.");
            ResetSmoking(logger);
            return;
        }
        float previousProgress = progress;
        // Durations under 0.05 seconds, infinite or NaN fall back to 0.45 seconds; at 60 fps that
        // is about 0.037 of progress per frame, about 27 frames for the whole move.
        float duration = seconds >= 0.05f && !float.IsInfinity(seconds) ? seconds : 0.45f;
        progress = Mathf.MoveTowards(progress, towardMouth ? 1f : 0f, Time.deltaTime / duration);
        Vector3 headForward = head.forward * faceSign;
        // Mouth (or head) position, lowered by 0.4 along the head's local up; TransformVector
        // scales this with the head.
        Vector3 origin = (mouth != null ? mouth.position : head.position) - head.TransformVector(new Vector3(0f, 0.4f, 0f));
        if (headRenderer != null)
        {
            Bounds headBounds = headRenderer.localBounds;
            Transform headMesh = headRenderer.transform;
            // Distance from origin to the head mesh's centre along the facing direction; with the
            // projected half-extent and a 0.012 margin it moves origin just clear of the face, and
            // Max never pulls it backward.
            float center = Vector3.Dot(headMesh.TransformPoint(headBounds.center) - origin, headForward);
            // Projection of the head mesh's axis-aligned box onto the normal.
            float radius = Mathf.Abs(Vector3.Dot(headMesh.TransformVector(Vector3.right * headBounds.extents.x), headForward))
                         + Mathf.Abs(Vector3.Dot(headMesh.TransformVector(Vector3.up * headBounds.extents.y), headForward))
                         + Mathf.Abs(Vector3.Dot(headMesh.TransformVector(Vector3.forward * headBounds.extents.z), headForward));
            origin += headForward * Mathf.Max(0f, center + radius + 0.012f);
        }
        else
        {
            origin += headForward * 0.09f;
        }
        // The offset is given in head-local space, so it turns and scales with the head.
        origin += head.TransformVector(offset);
        Vector3 aim = (headForward - head.up * 0.1f).normalized;
        Vector3 endLocalForward = hand.InverseTransformDirection(aim);
        // Turns the rest tip direction onto aim while keeping the roll of the rest pose.
        Quaternion endLocalRotation = Quaternion.FromToRotation(handRotation * Vector3.up, endLocalForward) * handRotation;
        float eased = Mathf.SmoothStep(0f, 1f, progress);
        // The pivot sits the prop's Y scale (0.705 hand-local units) along the aimed tip axis from
        // origin.
        Vector3 endLocalPosition = hand.InverseTransformPoint(origin) + endLocalRotation * Vector3.up * propTransform.localScale.y;
        // The target is recomputed every frame, so the prop keeps up with the head while moving;
        // SmoothStep eases both ends of the blend.
        propTransform.localPosition = Vector3.Lerp(handPosition, endLocalPosition, eased);
        propTransform.localRotation = Quaternion.Slerp(handRotation, endLocalRotation, eased);
        // MoveTowards lands exactly on 0 or 1, so each arrival is logged once.
        if (previousProgress < 1f && progress == 1f)
            logger.LogInfo("F8: Cigarette reached the mouth.");
        else if (previousProgress > 0f && progress == 0f)
            logger.LogInfo("F8: Cigarette back in the hand.");
    }

    /// <summary>
    /// Runs every frame while the prop is hidden; the pose snap and log happen only when the prop
    /// was away from rest, and clearing the bones makes the next F8 look them up again.
    /// </summary>
    private void ResetSmoking(ManualLogSource logger)
    {
        if (towardMouth || progress > 0f)
        {
            if (prop != null)
            {
                prop.transform.localPosition = handPosition;
                prop.transform.localRotation = handRotation;
            }
            logger.LogInfo("Smoking canceled; cigarette reset to the hand.");
        }
        towardMouth = false;
        progress = 0f;
        head = mouth = null;
        headRenderer = null;
    }
}
