/*
 * Draws many copies of one prefab's mesh with GPU instancing at random fixed positions. Start
 * takes the mesh and shared material from a prefab, turns on instancing and fills batches of 1023
 * matrices, the most one DrawMeshInstanced call accepts; Update submits every batch each frame.
 */
using UnityEngine;

namespace GameCore
{
    public class BatchDrawer : MonoBehaviour
    {
        public int count;
        public Mesh mesh;
        public Material material;
        public Vector3 maxPos;

        Matrix4x4[][] _matrices;

        void Start()
        {
            var model = Res.GetPrefab("Model/2");

            mesh = model.GetComponentInChildren<MeshFilter>().sharedMesh;
            material = model.GetComponentInChildren<MeshRenderer>().sharedMaterial;
            // This changes the shared material asset, so every renderer using it is affected.
            material.enableInstancing = true;

            maxPos = Vector3.one * 10;

            count = 1000;

            // Batches are count / 1023 + 1, e.g. 1000 gives one batch; each batch is filled
            // completely, so the number drawn is a multiple of 1023.
            _matrices = new Matrix4x4[count / 1023 + 1][];
            for (int j = 0; j < count / 1023 + 1; j++)
            {
                _matrices[j] = new Matrix4x4[1023];
                for (int i = 0; i < 1023; i++)
                {
                    var position = new Vector3(Random.Range(-maxPos.x, maxPos.x), Random.Range(-maxPos.y, maxPos.y), Random.Range(-maxPos.z, maxPos.z));
                    _matrices[j][i] = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
                }
            }
        }

        void Update()
        {
            var length = _matrices.Length;
            for (int i = 0; i < length; i++)
            {
                Graphics.DrawMeshInstanced(mesh, 0, material, _matrices[i]);
            }
        }

    }
}
