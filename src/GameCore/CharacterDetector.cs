using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore {
    /// <summary>
    /// 检测附近可攻击单位, 用于绘制敌人检测区域范围
    /// </summary>
    public class CharacterDetector : MonoBehaviour {
        /// <summary>
        /// Every detector adds itself here in Awake and is removed when destroyed, so this list
        /// only holds live detectors.
        /// </summary>
        public static readonly List<CharacterDetector> all = new List<CharacterDetector>();

        /// <summary>
        /// 屏幕上绘制圆形辅助视野的贴图
        /// </summary>
        FieldOfView m_fov;

        /// <summary>
        /// The FieldOfView component is looked up once and cached, so every property below forwards
        /// to that same component.
        /// </summary>
        FieldOfView fov { get => this.GetCompCached(ref m_fov); }

        /// <summary>
        /// 找到的目标, 是一个列表
        /// </summary>
        public List<Transform> visibleTargets { get; set; } = new List<Transform>();
        /// <summary>
        /// 目标所属模和, 至于判断目标能不能看到自己和自己将要做的事还要分别用这两个函数判断
        /// </summary>
        public LayerMask targetMask;
        /// <summary>
        /// 障碍物模和
        /// </summary>
        LayerMask obstacleMask { get => fov.obstacleMask; set => fov.obstacleMask = value; }

        /// <summary>
        /// 可视化辅助区域范围, 玩家和野怪对应敌人等级都可以绘制
        /// </summary>
        public float radius { get => fov.viewRadius; set => fov.viewRadius = value; }

        /// <summary>
        /// 检测附近单位的时候一次可以检测到目标的数量, 之所以设置得极大, 防止同一个区域里实体因某种原因就是会特别多, 这种情况不应该发生, 策划应该克制一下这种情况
        /// </summary>
        public Collider[] visibleTargetsBuffer = new Collider[128];

        /// <summary>
        /// 材质, 透明材质, 可设置安全区域或危险区域
        /// </summary>
        public Material material {
            get => fov.material;
            set => fov.material = value;
        }

        /// <summary>
        /// 自动更新绘制范围
        /// </summary>
        public bool autoUpdateMesh {
            get => fov.autoUpdateMesh;
            set => fov.autoUpdateMesh = value;
        }

        /// <summary>
        /// 在一个位置更新绘制范围(这个算法不论本对像放在哪里都可以按 pos 作为中心点绘制範圍
        /// </summary>
        /// <param name="pos"></param>
       public void UpdateMesh(Vector3 pos) {
            // The mesh is built around the transform position, so the object is moved to pos just
            // for this one rebuild and then put back, and the detector ends where it started.
            var org = transform.position;
            transform.position = pos;
            fov.UpdateMesh();
            transform.position = org;
        }

        /// <summary>
        /// 是否无视墙壁的阻挡
        /// </summary>
        public bool throughWall {
            // Through-wall is not stored as a flag; it is read back from the obstacle mask, so
            // setting the mask directly also changes this value.
            get => obstacleMask == GameLayers.Nothing;
            set => obstacleMask = value ? GameLayers.Nothing : GameLayers.Obstacle;
        }

        void Awake() {
            all.Add(this);
            // The removal runs on destroy, which keeps the static list from holding destroyed
            // objects.
            this.SetListener<OnDestroyListener>("RemoveFromAllEntities", () => all.Remove(this));
        }

        /// <summary>
        /// 绘制生成范围
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="radius"></param>
        public void Draw(Vector3 pos, float radius) {
            SetVisual(pos, radius);
            // While this drawer is refreshed the detector stays active, and it is switched off
            // once the refreshing stops.
            this.UpdateDrawer("UpdateDraw", () => {
                this.SetActive(true);
            }, () => {
                this.SetActive(false);
            });
        }

        /// <summary>
        /// 设置视觉效果半径
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="radius"></param>
        public void SetVisual(Vector3 pos, float radius) {
            fov.SetVisual(pos, radius);
        }

        /// <summary>
        /// 设置视觉效果半径
        /// </summary>
        /// <param name="radius"></param>
        public void SetRadius(float radius) {
            fov.SetRadius(radius);
        }

        /// <summary>
        /// 更新并返回在视野中的元素, 如果高频率调用会造成性能问题, 最好自己写代码封装这个函数, 自己控制调用频率
        /// </summary>
        /// <returns></returns>
        private List<Transform> UpdateVisibleTargets(Vector3 pos, float radius) {
            SetVisual(pos, radius);
            return GetVisibleTargets();
        }

        /// <summary>
        /// 更新并返回在视野中的元素
        /// </summary>
        /// <returns></returns>
        public List<Transform> GetVisibleTargets() {
            UpdateVisibleTargets();
            return visibleTargets;
        }

        /// <summary>
        /// 更新在视野中的元素
        /// </summary>
        public void UpdateVisibleTargets() {
            visibleTargets.Clear();
            // A zero radius is swapped for 0.001 so the sphere query still runs and at most
            // returns what touches the center.
            var r = radius != 0 ? radius : 0.001f; // 手机版本在这里会报错没有表格的时候 radius 为 0, 导致异常, 所以这里判断一下, 如果为零就取一个非常小的值
            // At most 128 colliders are returned; any extra hits in a crowded area are dropped
            // without warning.
            var count = Physics.OverlapSphereNonAlloc(transform.position, r, visibleTargetsBuffer, targetMask);
            for (int i = 0; i < count; i++) {
                Transform target = visibleTargetsBuffer[i].transform;
                // Being inside the sphere is not enough; a target is kept only if the
                // line-of-sight test below also passes.
                if (!IsVisible(target.position)) continue; // 不是视野中的元素就算检测到了也不加入
                visibleTargets.Add(target);
            }
        }

        /// <summary>
        /// 目标的位置对自己的位置是否可见
        /// </summary>
        /// <param name="targetPos"></param>
        /// <returns></returns>
        public bool IsVisible(Vector3 targetPos) {
            return IsVisible(transform.position, radius, targetPos, throughWall);
        }

        /// <summary>
        /// 目标位置在 selfPos 的 radius 半径范围内, 且 (不穿墙时) 中间没有障碍物阻挡, 则可见
        /// </summary>
        /// <param name="selfPos"></param>
        /// <param name="radius"></param>
        /// <param name="targetPos"></param>
        /// <param name="throughWall"></param>
        /// <returns></returns>
        public static bool IsVisible(Vector3 selfPos, float radius, Vector3 targetPos, bool throughWall = false) {
            var dir = targetPos - selfPos;
            // The 0.1 margin keeps targets just past the edge, for example at a distance of 5.05
            // with a radius of 5.
            if (dir.magnitude > radius + 0.1f) return false;
            // Only the first hit along the segment matters; any obstacle collider between the two
            // points blocks sight.
            if (!throughWall && Util.LinecastCheckObstacle(selfPos, selfPos + dir).collider) return false;
            return true;
        }

        /// <summary>
        /// 预设的两个地图皮肤
        /// </summary>
        public void SetMaterialByPreset(bool isDanger, bool isWarning) {
            string matName = "FOV";
            // The warning flag picks the material family, and isDanger then picks danger or safe
            // within it.
            if (isWarning) {
                matName = isDanger ? "FOV_Warning_Danger" : "FOV_Warning_Safe";
            }
            else {
                matName = isDanger ? "FOV_Danger" : "FOV_Safe";
            }
            material = Res.GetMaterial(matName);
        }

        /// <summary>
        /// 绘制角色预警将要发起的行动影响到的区域, 同时返回检测到的目标
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="radius"></param>
        /// <param name="isDanger">是否使用危险颜色的材质</param>
        /// <returns></returns>
        public static List<Transform> UpdateDraw(Vector3 pos, float radius, bool isDanger) {
            // All static helpers share the one main detector, so material, wall mode and radius
            // carry over from one call to the next.
            var c = main;
            c.SetMaterialByPreset(isDanger, false);
            c.Draw(pos, radius);
            // The targets are gathered around the detector transform, not around pos; pos only
            // moves the drawn area.
            return c.GetVisibleTargets();
        }
        /// <summary>
        /// 绘制角色预警的区域的
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="radius"></param>
        /// <param name="isDanger">安全区域材质, 还是危险区域材质</param>
        /// <param name="throughWall">是否可穿墙</param>
        public static void Draw(Vector3 pos, float radius, bool isDanger, bool throughWall) {
            var c = main;
            c.SetMaterialByPreset(isDanger, false);
            c.throughWall = throughWall;
            c.Draw(pos, radius);
        }

        /// <summary>
        /// 记录主角色, 这个不需要取名字或创建新对像什么的, 只要用它一定是最早创建的那个辅助预警对像
        /// </summary>
        private static CharacterDetector m_main;
        /// <summary>
        /// 记录主角色, 这个不需要取名字或创建新对像什么的, 只要用它一定是最早创建的那个辅助预警对像
        /// </summary>
        public static CharacterDetector main {
            // Unity's overloaded bool check is used here, so a destroyed cached detector counts as
            // missing and is searched for or created again.
            get {
                return m_main ?
                    m_main :
                    (m_main =
                    Util.sceneEnv.FindChild<CharacterDetector>("CharacterDetector") ??
                    Create(Util.sceneEnv));
            }
        }

        /// <summary>
        /// 如果创建新的, 记录一下, 方便下次调用, 会自动挂在 __SceneEnv__ 对象下, 还会自动保存到全局 all 变量中
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static CharacterDetector Create(Component parent) {
            // A new detector is made inactive and only targets the Character layer until Draw
            // turns it on.
            var c = Util.CreateChildEntity<CharacterDetector>(parent);
            c.targetMask = GameLayers.Character;
            c.material = Res.GetMaterial("FOV");
            c.SetActive(false);
            return c;
        }

        /// <summary>
        /// 获取 在 pos 位置 radius 半径范围内 且属于指定队伍或中立的角色
        /// <para>throughWall 是否无视墙壁的阻挡</para>
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="radius"></param>
        /// <param name="teamId"></param>
        /// <param name="throughWall"></param>
        /// <returns></returns>
        public static List<Character> GetTargets(Vector3 pos, float radius, string teamId, bool throughWall) {
            var c = main;
            // The wall mode is set before the query because IsVisible reads it from the shared
            // main detector.
            c.throughWall = throughWall;
            var objs = c.UpdateVisibleTargets(pos, radius);
            // Each collider on the Character layer is expected to carry a Character component,
            // otherwise the team filter reads a null.
            var chas = objs.Select(x => x.GetComponent<Character>());
            if (teamId != null) chas = chas.Where(x => x.teamId == teamId || x.isNeutral); //如果队伍为 null 则查全部, 否则只查指定队伍和中立单位
            // With radius zero or below and more than one hit, only one target is kept, and living
            // characters come before dead ones.
            if (objs.Count > 1 && radius <= 0) chas = chas.OrderBy(x => x.isDied ? 1 : 0).Take(1); // 主动技能配置半径为0的情况
            return chas.ToList();
        }
    }

}
