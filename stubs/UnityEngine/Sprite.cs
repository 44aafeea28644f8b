// Stand-in for the Unity engine: Sprite and SpriteMeshType; a sprite is a texture rect with a pivot and a scale.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        /// <summary>Blank placeholder: a 32x32 texture, pivot in the centre, 100 pixels per unit.</summary>
        internal Sprite() : this(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(16, 16), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = pivot;
            this.pixelsPerUnit = pixelsPerUnit;
        }

        /// <summary>pivot is given as a fraction of the rect; Sprite.pivot keeps it in pixels, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);

        public Texture2D texture { get; }
        public Rect rect { get; }
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }

        /// <summary>In local units, the pivot at the origin.</summary>
        public Bounds bounds => new Bounds(
            new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
    }
}
