/*
 * Builds a flat fan mesh on the XZ plane around the object, made of 60 rays spaced 6 degrees
 * apart, each cut at the first obstacle hit. The mesh object is created once and refilled on every
 * rebuild. SetVisual and SetRadius rebuild it at once, and LateUpdate rebuilds it only when
 * autoUpdateMesh is set.
 */
using UnityEngine;

namespace GameCore {
    /// <summary>
    /// 视野范围的网格: 以本对像位置为中心, viewRadius 为半径的一圈射线, 每条射线在第一个障碍物处截断, 用 material 绘制
    /// </summary>
    public class FieldOfView : MonoBehaviour {
        /// <summary>
        /// 视野半径
        /// </summary>
        public float viewRadius = 1;
        /// <summary>
        /// 阻挡视线的层
        /// </summary>
        public LayerMask obstacleMask;
        public Material material;
        /// <summary>
        /// 每帧自动更新网格
        /// </summary>
        public bool autoUpdateMesh;

        const int rayCount = 60;

        Mesh mesh;

        void LateUpdate() {
            if (autoUpdateMesh) UpdateMesh();
        }

        /// <summary>
        /// 移动到 pos 并设置半径, 之后的检测都以 pos 为中心
        /// </summary>
        public void SetVisual(Vector3 pos, float radius) {
            transform.position = pos;
            SetRadius(radius);
        }

        public void SetRadius(float radius) {
            viewRadius = radius;
            UpdateMesh();
        }

        /// <summary>
        /// 重建网格: 中心点加每条射线的终点, 相邻两条射线和中心组成一个三角形
        /// </summary>
        public void UpdateMesh() {
            // The same mesh is reused, so repeated rebuilds make no new meshes.
            if (mesh == null) mesh = new Mesh();
            var vertices = new Vector3[rayCount + 1];
            var triangles = new int[rayCount * 3];
            for (int i = 0; i < rayCount; i++) {
                // Rotates forward about Y; for example, i = 15 gives 90 degrees, which points
                // along +X.
                var dir = Quaternion.Euler(0, 360f * i / rayCount, 0) * Vector3.forward;
                var dist = Physics.Raycast(transform.position, dir, out RaycastHit hit, viewRadius, obstacleMask) ? hit.distance : viewRadius;
                // Vertex 0 stays at the local origin, and the ray end is turned into a local
                // direction so the mesh follows the object's rotation.
                vertices[i + 1] = transform.InverseTransformDirection(dir * dist);
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                // Wraps around, so the last triangle (i = 59) joins vertex 60 back to vertex 1 and
                // closes the fan.
                triangles[i * 3 + 2] = (i + 1) % rayCount + 1;
            }
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            this.GetOrAddComponent<MeshFilter>().sharedMesh = mesh;
            this.GetOrAddComponent<MeshRenderer>().sharedMaterial = material;
        }
    }
}
