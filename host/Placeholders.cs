using UnityEngine;

/// <summary>
/// The blank prefabs and models that the code loads by path, built in code with only the objects
/// (names, components) that the code looks up, kept under an inactive holder and registered with
/// the engine's Resources.
/// </summary>
public static class Placeholders
{
    public static Transform holder;

    /// <summary>
    /// Once a run: like assets, the placeholders outlive a reset of the scene.
    /// </summary>
    public static void Register()
    {
        if (holder != null)
        {
            return;
        }
        holder = new GameObject("Placeholders").transform;
        holder.gameObject.hideFlags = HideFlags.DontSave;
        holder.gameObject.SetActive(false);
        var legs = Legs();
        var body = Body();
        var head = Head();
        foreach (var character in new[] { "Pip", "Dot", "Moss", "Moneybags", "Onesie" })
        {
            foreach (var gender in new[] { "", "_Female" })
            {
                EngineHost.RegisterResource("Characters/" + character + "/Legs" + gender, legs);
                EngineHost.RegisterResource("Characters/" + character + "/Body" + gender, body);
                EngineHost.RegisterResource("Characters/" + character + "/Head" + gender, head);
            }
        }
        EngineHost.RegisterResource("Chunks/Street", Chunk());
        EngineHost.RegisterResource("Upsell/OnesiePack", Onesie());
        foreach (var effect in new[] { "Explosion", "CoffeeCollect", "CrackStepRing" })
        {
            EngineHost.RegisterResource("Effects/" + effect, Scene.Obj(effect, holder));
        }
    }

    static GameObject Part(string name, Transform parent, Vector3 pos, Vector3 size, Vector3 center)
    {
        var go = Scene.Obj(name, parent);
        go.transform.localPosition = pos;
        var mesh = new Mesh();
        mesh.bounds = new Bounds(center, size);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        return go;
    }

    static GameObject Legs()
    {
        var root = Part("LegsModel", holder, new Vector3(0, 1f, 0), new Vector3(0.3f, 0.2f, 0.2f), Vector3.zero);
        Scene.Obj("JointSocket", root.transform).transform.localPosition = new Vector3(0, 0.15f, 0);
        foreach (var side in new[] { "L", "R" })
        {
            float x = side == "L" ? -0.12f : 0.12f;
            var thigh = Part("Thigh" + side, root.transform, new Vector3(x, -0.05f, 0), new Vector3(0.1f, 0.45f, 0.1f), new Vector3(0, -0.22f, 0));
            var shin = Part("Shin" + side, thigh.transform, new Vector3(0, -0.45f, 0), new Vector3(0.1f, 0.42f, 0.1f), new Vector3(0, -0.21f, 0));
            var foot = Part("Foot" + side, shin.transform, new Vector3(0, -0.42f, 0), new Vector3(0.1f, 0.25f, 0.08f), new Vector3(0, -0.05f, -0.04f));
            foot.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        }
        return root;
    }

    static GameObject Body()
    {
        var root = Part("BodyModel", holder, new Vector3(0, 1.15f, 0), new Vector3(0.3f, 0.3f, 0.2f), new Vector3(0, 0.15f, 0));
        var shoulders = Part("Shoulders", root.transform, new Vector3(0, 0.35f, 0), new Vector3(0.4f, 0.1f, 0.2f), Vector3.zero);
        Scene.Obj("JointSocket", shoulders.transform).transform.localPosition = new Vector3(0, 0.1f, 0);
        foreach (var side in new[] { "L", "R" })
        {
            float x = side == "L" ? -0.22f : 0.22f;
            var arm = Part("Arm" + side, shoulders.transform, new Vector3(x, 0, 0), new Vector3(0.08f, 0.3f, 0.08f), new Vector3(0, -0.15f, 0));
            Part("Forearm" + side, arm.transform, new Vector3(0, -0.3f, 0), new Vector3(0.08f, 0.3f, 0.08f), new Vector3(0, -0.15f, 0));
        }
        return root;
    }

    static GameObject Head()
    {
        return Part("HeadModel", holder, new Vector3(0, 1.6f, 0), new Vector3(0.25f, 0.3f, 0.25f), new Vector3(0, 0.15f, 0));
    }

    // A 20 m street: the pavement placer lays the cracks from its start, a box collider under the
    // road becomes one of BoxManager's boxes, and a tagged asset loader at its end places the
    // checkpoint, a pooled dynamic asset that is switched on where it stands (its label reads its
    // distance then), so chunk 0's is the "Start" flag at 20 m.
    static GameObject Chunk()
    {
        var root = Scene.Obj("Street", holder);
        Scene.Add<PavementPlacer>("Pavement", root.transform);
        var road = Scene.Add<BoxCollider>("Road", root.transform);
        road.center = new Vector3(-3f, -1f, 0f);
        road.size = new Vector3(6f, 1f, 20f);
        var loader = Scene.Add<TaggedAssetLoader>("CheckpointLoader", root.transform);
        loader.transform.localPosition = new Vector3(0f, 0f, PersistentLevelChunkPlacer.LengthPerChunk);
        loader.tags = Scene.Tag(3);
        EngineHost.RegisterResource("Checkpoints/Checkpoint", Checkpoint());
        return root;
    }

    static GameObject Checkpoint()
    {
        var checkpoint = Scene.Add<Checkpoint>("Checkpoint", holder);
        var rotate = checkpoint.rotateTransform = Scene.Obj("Rotate", checkpoint.transform).transform;
        checkpoint.flag = Scene.Obj("Flag", rotate);
        checkpoint.flagGold = Scene.Obj("FlagGold", rotate);
        checkpoint.effects = Scene.Obj("Effects", rotate);
        checkpoint.effectsGold = Scene.Obj("EffectsGold", rotate);
        checkpoint.levelFont = Scene.Text("Level", rotate, null);
        checkpoint.checkPointFont = Scene.Text("CheckpointText", rotate, Strings.Checkpoint);
        checkpoint.triggerSound = new AudioClip();
        checkpoint.triggerSoundGold = new AudioClip();
        return checkpoint.gameObject;
    }

    // The onesie pack offer: a button in the world that opens a zoomed-in menu with buy and back.
    static GameObject Onesie()
    {
        var upsell = Scene.Add<OnesieUpsell>("OnesiePack", holder);
        upsell.gradients = upsell.gameObject.AddComponent<CanvasGroup>();
        upsell.worldButton = Scene.Button("OnesieOffer", upsell.transform, null, () => OnesieUpsell.ActiveInstance.WorldButtonPressed());
        upsell.zoomedInMenu = Scene.Obj("OnesieMenu", upsell.transform).transform;
        upsell.purchaseButton = Scene.Button("OnesieBuy", upsell.zoomedInMenu, null, () => OnesieUpsell.ActiveInstance.StartPurchase());
        Scene.Button("OnesieBack", upsell.zoomedInMenu, null, () => OnesieUpsell.ActiveInstance.BackPressed());
        upsell.spawnCoinsFrom = Scene.Obj("SpawnCoinsFrom", upsell.transform).transform;
        return upsell.gameObject;
    }
}
