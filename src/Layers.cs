using UnityEngine;
using System.Reflection;

// All layers should be created here (or exist in the project already before this script is executed)
// When adding layers check that they exist in Edit -> Project Settings -> Tags & Layers
// and that they have been added in exactly the right order as the list below.
public static class Layers
{

    // Note: if you add a new layer you need to:
    //   1) add it to this Layers.cs file (and you'll see it below where they exist as statics below!)
    //   2) add it to our project under Edit -> Project Settings -> Tags & Layers
    static Layers()
    {
        // Every public static field must be of type Layer, since each one is assigned a new Layer
        // by name.
        FieldInfo[] layers = typeof(Layers).GetFields(BindingFlags.Static | BindingFlags.Public);
        foreach (FieldInfo layer in layers)
        {
            layer.SetValue(null, new Layer(layer.Name));
        }
    }

    /// <summary>
    /// Layers counted as world collision: World, Cuttable, Ground and Car.
    /// </summary>
    public static bool IsWorldCollisionLayer(int layer)
    {
        return (layer == World.Index ||
                layer == Cuttable.Index ||
                layer == Ground.Index ||
                layer == Car.Index);
    }

    public static Layer World;
    public static Layer Ground;
    public static Layer Player;
    public static Layer PlayerBystander;
    public static Layer PlayerCorpse;
    public static Layer Default;
    public static Layer Cuttable;
    public static Layer Car;
    public static Layer Car_Wheel;
    public static Layer UI;
    public static Layer UI_World3D;
    public static Layer UI_ScreenSpace3D;

    public class Layer
    {
        public int Index;
        public string Name;
        public int Mask;

        /// <summary>
        /// The layer name must match the field name exactly as set in Tags &amp; Layers; a missing
        /// name yields Index -1 and Mask 0.
        /// </summary>
        public Layer(string name)
        {
            Name = name;
            Mask = LayerMask.GetMask(name);
            Index = LayerMask.NameToLayer(name);
        }

        // Usefull for setting the layer on a new hierchy of objects
        public void ApplyToObject(GameObject go, bool allChildren = true)
        {
            if (go != null)
            {
                go.layer = Index;
                // Recursion passes no allChildren argument, so it defaults to true and the whole
                // subtree below is relabelled.
                for (int i = 0; allChildren && i < go.transform.childCount; ++i)
                {
                    ApplyToObject(go.transform.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Lets a Layer be passed wherever a layer index int is expected; a null Layer would throw
        /// here.
        /// </summary>
        public static implicit operator int(Layer layer)
        {
            return layer.Index;
        }
    }
}
